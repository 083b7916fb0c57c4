/*
 * Unity UI button that, while held, calls onHold repeatedly with a rising counter and the step
 * size since the last call, then calls onRelease with the final counter when the press ends. A
 * press starts in OnPointerDown and Update raises the counter over time. The press ends when the
 * pointer drifts beyond TouchOffset, PressAndHold is off or the button stops being interactable,
 * and pointer up, exit and disable also end it. Sound comes from an IAudioButton component
 * switched to manual mode.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Unity.Utils {
    public class PressAndHoldButton : Button {
        public bool PressAndHold = true;
        public TimeSpan Pause = TimeSpan.Zero;
		bool _pressed;
		int _counter;
		DateTime _start;
		Action<int, int> _onHold;
		Action<int> _onRelease;
		public bool ZeroRelease;
		Vector2 _touchPos;
		float _touchOffset;
		IAudioButton _audio;
		public bool SoundsDisabled;
		bool _skipSound;

		protected override void Start() {
			_audio = GetComponent<IAudioButton>();
			if (_audio != null) _audio.Manual(true);
		}

		public void Events(Action<int, int> onHold, Action<int> onRelease, TimeSpan pause = default, bool zeroRelease = false) {
			Pause = pause;
			ZeroRelease = zeroRelease;
			_onHold = onHold;
			_onRelease = onRelease;
		}

		public void ForceRelease() {
			_pressed = false;
		}

		public bool Pressed() {
			return _pressed;
		}

		public override void OnPointerDown(PointerEventData eventData) {
			base.OnPointerDown(eventData);
			if (PressAndHold && IsInteractable()) {
				_pressed = true;
				// Without a Pause, the first step fires immediately on press. With a Pause, the
				// counter waits at 0.
				_counter = Pause == TimeSpan.Zero ? 1 : 0;
				_start = DateTime.UtcNow;
				_touchPos = eventData.position;
				if (_onHold != null && _counter > 0) {
					if (_audio != null) _audio.Play(this, !SoundsDisabled);
					_skipSound = false;
					_onHold.Invoke(_counter, _counter);
				}
			}
		}

		protected override void OnDisable() {
			base.OnDisable();
			// onRelease fires only if at least one step was counted.
			if (_pressed) {
				_pressed = false;
				if (_onRelease != null && _counter > 0) {
					_onRelease.Invoke(_counter);
				}
			}
		}

		public override void OnPointerUp(PointerEventData eventData) {
			base.OnPointerUp(eventData);
			if (_pressed) {
				_pressed = false;
				// A quick tap released before any step fired still counts as one step, unless
				// ZeroRelease is set, the pointer was dragged or it moved beyond TouchOffset.
				if (_counter == 0 && !ZeroRelease && !eventData.dragging) {
					if ((_touchPos - eventData.position).sqrMagnitude <= TouchOffset * TouchOffset) {
						_counter = 1;
						if (_onHold != null) {
							_onHold.Invoke(_counter, _counter);
						}
					}
				}
				if (_onRelease != null && _counter > 0) {
					_onRelease.Invoke(_counter);
				}
			}
		}

		public override void OnPointerExit(PointerEventData eventData) {
			base.OnPointerExit(eventData);
			if (_pressed) {
				_pressed = false;
				if (_onRelease != null && _counter > 0) {
					_onRelease.Invoke(_counter);
				}
			}
		}

		float TouchOffset {
			get {
				if (_touchOffset == 0) {
					// One third of the dpi value, with 96 used when the screen reports none. For
					// example, 96 dpi gives 32 pixels. The result is cached after the first call,
					// and distances are compared squared.
					_touchOffset = (Screen.dpi <= 0 ? 96 : Screen.dpi) / 3;
				}
				return _touchOffset;
			}
		}

		public void Update() {
			if (_pressed) {
				var dist = float.MaxValue;
				// Uses the first touch if there is one, else the held mouse. With neither, dist
				// stays at its maximum and the press ends.
				if (Input.touchCount > 0) {
					var touch = Input.GetTouch(0);
					dist = (touch.position - _touchPos).sqrMagnitude;
				} else if (Input.GetMouseButton(0)) {
					dist = (new Vector2(Input.mousePosition.x, Input.mousePosition.y) - _touchPos).sqrMagnitude;
				}
				if (dist > TouchOffset * TouchOffset || !PressAndHold || !IsInteractable()) {
					_pressed = false;
					if (_onRelease != null && _counter > 0) {
						_onRelease.Invoke(_counter);
					}
					return;
				}
				var newCounter = 0;
				var ts = (DateTime.UtcNow - _start);
				if (Pause == TimeSpan.Zero) {
					// Example: 1.2 s after the press, (0.8/0.08)^1.15 is about 14.1, so the
					// counter becomes 15.
					newCounter = 1 + (int)Math.Pow((ts.TotalSeconds - 0.4) / 0.08, 1.15);
				} else {
					if (ts > Pause) {
						// Steps are counted from the end of the pause, so 0.8 s past it gives 14.
						newCounter = (int)Math.Pow((ts - Pause).TotalSeconds / 0.08, 1.15);
					}
				}
				if (newCounter > _counter) {
					var inc = newCounter - _counter;
					// A jump of more than 20 steps in one update ends the press instead of firing
					// them.
					if (inc > 20) {
						// skip very large delta
						_pressed = false;
						if (_onRelease != null) {
							_onRelease.Invoke(_counter);
						}
						return;
					}
					_counter = newCounter;
					if (_onHold != null) {
						if (_audio != null && !SoundsDisabled && !_skipSound) {
							_audio.Play(this, true);
						}
						// Toggling each step makes the sound play only on every other step.
						_skipSound = !_skipSound;
						_onHold.Invoke(_counter, inc);
					}
				}
			}
		}
	}
}
