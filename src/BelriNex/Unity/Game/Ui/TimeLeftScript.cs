/*
 * Countdown label with a fluent setup. InitTime must come first, because it finds the child texts
 * and resets all options. GoDown, RedSeconds and LastSecondsBig are then chained onto it. Either
 * Update, in auto mode, or UpdateTime feeds DoUpdate, which refreshes the text when the second
 * changes. DoUpdate can show a large number for the final seconds, blinks the text red under a
 * threshold, and fires the zero action once.
 */
using System;
using Unity.Localization;
using Unity.Utils;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game.Ui {
	public class TimeLeftScript : MonoBehaviour {
		private TextMeshProUGUI _text;
		private TextMeshProUGUI _big;

		private Color _normColor;
		
		private bool _autoDec;
		private DateTime _downStart;
		private TimeSpan _leftOnStart;

		private TimeSpan _lastRed;
		private int _lastSecondsBig;
		private UnityAction _actionOnZero;

		private int _lastSec = -1;
		private int _lastTotalSeconds;
		private string _lastStr;

		private void FindComponents() {
			// Lookups happen once, and the initial text colour is kept as the colour to restore
			// after red blinks.
			if (_text == null) {
				_big = Utils.FindRecursive(gameObject, "BigCounterText").GetComponent<TextMeshProUGUI>();
				_text = Utils.FindRecursive(gameObject, "TimeText").GetComponent<TextMeshProUGUI>();
				_normColor = _text.color;
			}
		}
		
		public TimeLeftScript InitTime(TimeSpan time) {
			SetText(time);
			// InitTime clears every option, so GoDown and the other setters must be called after
			// it.
			_big.enabled = false;
			_autoDec = false;
			_leftOnStart = time;
			_actionOnZero = null;
			_lastSecondsBig = 0;
			_lastRed = TimeSpan.Zero;
			_text.color = _normColor;
			return this;
		}
		
		public TimeLeftScript GoDown() {
			_autoDec = true;
			// Snapshots the game clock. Update then shows _leftOnStart minus elapsed time; for
			// example, 90s with 30s elapsed shows 60s.
			_downStart = Share.City.Now;
			return this;
		}
		
		public TimeLeftScript RedSeconds(int redSeconds) {
			_lastRed = TimeSpan.FromSeconds(redSeconds);
			return this;
		}
		
		public TimeLeftScript LastSecondsBig(int seconds) {
			_lastSecondsBig = seconds;
			return this;
		}
		
		public void UpdateTime(TimeSpan time) {
			DoUpdate(time);
		}

		public void ActionOnZero(UnityAction action) {
			_actionOnZero = action;
		}

		public void Update() {
			if (_autoDec) {
				DoUpdate(_leftOnStart - (Share.City.Now - _downStart));
			}
		}

		private void DoUpdate(TimeSpan left) {
			if (_text == null) {
				Debug.LogWarning("do update without init");
				return;
			}
			bool zero = false;
			if (left >= TimeSpan.Zero) {
				// Whole seconds remaining; e.g. 1:02:05 gives 3725 seconds.
				int sec = (int) left.TotalSeconds;
				if (sec != _lastSec) {
					// Big digits show only for 1 to LastSecondsBig seconds. With the default of 0,
					// they never show.
					if (sec <= _lastSecondsBig) {
						if (sec > 0) {
							BigNumber(sec);
						} else {
							_big.enabled = false;
						}
					} else {
						_big.enabled = false;
					}
					zero = sec == 0;
					SetText(left);
				}
				// With no RedSeconds call the threshold is zero, and left is never below zero
				// here, so there is no blinking.
				if (left < _lastRed) {
					int ms = (int) left.TotalMilliseconds;
					// Alternates every half second; for example, 1200 ms gives 2, which is even,
					// so the normal colour shows, and 1700 ms gives 3, so the text is red.
					bool even = ms/500 % 2 == 0;
					if (even) {
						_text.color = _normColor;
					} else {
						_text.color = Color.red;
					}
				}
			} else {
				// A negative time left also counts as reaching zero.
				zero = true;
			}
			if (zero && _actionOnZero != null) {
				_actionOnZero();
				// Cleared after firing, so the action runs once per ActionOnZero call.
				_actionOnZero = null;
			}
		}

		private void BigNumber(int sec) {
			RectTransform rt = Utils.RectTransform(_big.gameObject);
			// Anchors the big number at bottom centre in a fixed 300x300 box.
			rt.SetPivotAndAnchors(new Vector2(0.5f, 0.0f));
			rt.SetPositionOfPivot(Vector2.zero);
			rt.SetSize(new Vector2(300, 300));
			_big.text = sec.ToString();
			if (_big.enabled == false) {
				_big.enabled = true;
			}
		}
		
		private void SetText(TimeSpan time) {
			FindComponents();
			// Stores only the Seconds component, while DoUpdate compares it with total
			// seconds, so the two match only in the first minute.
			_lastSec = time.Seconds;
			var totalSec = (int)time.TotalSeconds;
			if (totalSec != _lastTotalSeconds) {
				_lastTotalSeconds = totalSec;
				// get string once per second
				_lastStr = time.ToUiStringMinSec();
			}
			_text.text = _lastStr;
		}
	}
}
