/*
 * Map icon button that forwards clicks to the callback given to Init and shows or hides a tutorial
 * arrow and exclamation markers, calling SetActive only when the state changes.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveIcon : MonoBehaviour
	{
		public GameObject TutorialArrow;
		public GameObject[] Exclamation;

		private Action _onClick;

		public bool ShowTutorialArrow
		{
			// Reads false when no arrow is assigned, and setting it then does nothing.
			get { return TutorialArrow != null && TutorialArrow.activeSelf; }
			set
			{
				if (TutorialArrow != null && TutorialArrow.activeSelf != value)
					TutorialArrow.SetActive(value);
			}
		}

		public void Init(Action onClick)
		{
			_onClick = onClick;
		}

		public void UpdateExclamation(bool exclamation)
		{
			if (Exclamation != null)
				foreach (var exclamationObject in Exclamation)
				{
					if (exclamationObject.activeSelf != exclamation)
						exclamationObject.SetActive(exclamation);
				}
		}

		public void OnClickButton()
		{
			if (_onClick != null)
				_onClick();
		}
	}
}
