/*
 * Each time the object is enabled, writes a fresh Random.value (0 to 1) into the Animator float
 * named FloatOffsetName, fetching the Animator only on the first enable.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	[RequireComponent(typeof(Animator))]
	public class AnimatorRandomOffetSimple : MonoBehaviour
	{
		public string FloatOffsetName;

		private Animator _animator;

		public void OnEnable()
		{
			if (_animator == null)
			{
				_animator = GetComponent<Animator>();
			}
			SetRandomOffset();
		}

		private void SetRandomOffset()
		{
			if (_animator != null)
			{
				_animator.SetFloat(FloatOffsetName, Random.value);
			}
		}
	}
}
