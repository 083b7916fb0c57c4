/*
 * Shows how long ago a given time was, as localized text on the sibling TextMeshPro component. The
 * text refreshes at most once per elapsed minute and stays blank for the first minute.
 */
using System;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui {
	public class TimeAgoScript : MonoBehaviour {
		private static readonly TimeSpan _step = new TimeSpan(0, 0, 1, 0);
		
		DateTime _startTime;
		TimeSpan _currentSpan;

		public void SetTime(DateTime startTime) {
			_startTime = startTime;
			UpdateText(true);
		}

		public void Update() {
			UpdateText();
		}

		void UpdateText(bool updateAnyway = false) {
			TimeSpan sp = Share.City.Now - _startTime;
			// The first refresh is forced because _currentSpan starts at zero.
			if (updateAnyway || sp - _currentSpan >= _step) {
				// Drops the seconds; for example, 2h 5m 40s becomes 2:05:00, so the next refresh
				// happens once the span reaches 2:06:00.
				_currentSpan = new TimeSpan(sp.Days, sp.Hours, sp.Minutes, 0);

                if (_currentSpan < _step)
                    GetComponent<TMPro.TextMeshProUGUI>().text = string.Empty;
                else
                    GetComponent<TMPro.TextMeshProUGUI>().text = _currentSpan.ToUIString_Ago();
			}
		}
	}
}
