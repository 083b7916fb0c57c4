/*
 * Drives a finger hint Animator with Appear and Disappear triggers. It forwards the animation-end
 * events to the callbacks given to Init.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using UnityEngine;
	using System;

	public class PveFingerAnimationController : MonoBehaviour
	{
		public Animator FingerAnimator;

		private const string TriggerAppear = "Appear";

		private const string TriggerDisappear = "Disappear";

		private Action _onEndShow;

		private Action _onEndHide;

		public void Init(Action onEndShow, Action onEndHide)
		{
			// Replaces any inspector-assigned animator with the Animator on this object.
			FingerAnimator = GetComponent<Animator>();
			_onEndShow = onEndShow;
			_onEndHide = onEndHide;
		}

		public void Show()
		{
			gameObject.SetActive(true);
			FingerAnimator.SetTrigger(TriggerAppear);
		}

		public void Hide()
		{
			if (gameObject.activeSelf)
			{
				FingerAnimator.SetTrigger(TriggerDisappear);
			}
			else
			{
				OnAnimationHideEnd();
			}
		}
		
		public void OnAnimationShowEnd()
		{
			if (_onEndShow != null)
			{
				_onEndShow();
			}
		}

		public void OnAnimationHideEnd()
		{
			if (_onEndHide != null)
			{
				_onEndHide();
			}
		}
	}
}
