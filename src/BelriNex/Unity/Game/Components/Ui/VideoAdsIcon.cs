/*
 * Keeps the click callback for an icon button; OnButtonClick runs it when one is set.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class VideoAdsIcon : MonoBehaviour
	{
		private Action _onClick;

		public void SetButtonAction(Action onClick)
		{
			_onClick = onClick;
		}
		public void OnButtonClick()
		{
			if (_onClick != null)
				_onClick();
		}
	}
}
