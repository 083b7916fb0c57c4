/*
 * Sets the Animator's offset and speed-scale floats once at Start, then disables itself. Either
 * float is skipped when its name is empty.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	[RequireComponent(typeof(Animator))]
	public class AnimatorRandomOffset : MonoBehaviour
	{
		public string FloatOffsetName;

		public string FloatSpeedScaleName;

		private static float _pseudoRandom;

		public void Start()
		{
			Animator component = GetComponent<Animator>();
			if (!string.IsNullOrEmpty(FloatOffsetName))
			{
				if (_pseudoRandom == 0f)
				{
					_pseudoRandom = Random.value;
				}
				else
				{
					// Each later instance steps the shared value by 0.727 and wraps it, e.g. 0.3 →
					// 0.027 → 0.754. A result of exactly 0 makes the next caller re-randomize.
					_pseudoRandom = (_pseudoRandom + 0.727f) % 1f;
				}
				component.SetFloat(FloatOffsetName, _pseudoRandom);
			}
			if (!string.IsNullOrEmpty(FloatSpeedScaleName))
			{
				component.SetFloat(FloatSpeedScaleName, Random.Range(0.8f, 1.2f));
			}
			base.enabled = false;
		}
	}
}
