/*
 * Stores a callback passed to Set and runs it, if there is one, each time AnimationEnd is called.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class UnitSpawnPrimerScript : MonoBehaviour
	{
		private Action _onAnimationEnd;
		public void Set(Action onAnimationEnd)
		{
			_onAnimationEnd = onAnimationEnd;
		}
		public void AnimationEnd()
		{
			if (_onAnimationEnd != null)
				_onAnimationEnd();
		}
	}
}
