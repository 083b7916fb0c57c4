/*
 * Cycles a tutorial overlay between a horizontal rotate hint (state 1) and a vertical one (state
 * 2) by fading a CanvasGroup out, swapping which primer and help text are active while it is
 * invisible, and fading back in. Every state change goes through ShowState, which starts Hide;
 * Hide ends by starting Show, or by raising OnClose for state -1. Show stamps _stateStartTime,
 * which Update uses to advance after AnimationTime seconds. _stateSwitchTime holds a pending
 * delayed change that Update applies later.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class TutorialRotatePrimers : MonoBehaviour
    {
        // ReSharper disable InconsistentNaming
        public float AnimationTime = 8f;
        public float AlphaSpeed = 1f;

        public GameObject HorizontalRotatePrimer;
        public GameObject VerticalRotatePrimer;
        public CanvasGroup Group;

        public GameObject HorizontalHelpText;
        public GameObject VerticalHelpText;

        public bool Loop;
        public bool OneTime;

        private float _stateStartTime;
        private float _stateSwitchTime;

        private int _state = -1;

        private bool _waitForClose;

        private bool _hiding;
        private bool _showing;

        private const float Delay = 1f;

        // ReSharper restore InconsistentNaming
        public bool CanChange
        {
            // False while a fade runs or a delayed switch is pending.
            get { return !(_hiding || _showing || _stateSwitchTime > 0f); }
        }

        public event Action OnStateAnimationEnd;
        public event Action OnClose;

        public bool Horizontal
        {
            get { return _state == 1; }
        }

        public bool Vertical
        {
            get { return _state == 2; }
        }

        public void Start()
        {
            // Starting transparent lets the first Hide finish at once and go straight to swapping
            // objects and fading in.
            Group.alpha = 0f;
        }

        public void OnEnable()
        {
            // Coroutines stop when the object is disabled but the flags stay set, so the
            // interrupted fade is restarted from the current alpha.
            StopAllCoroutines();

            if (_showing)
            {
                StartCoroutine(Show());
            }
            else if (_hiding)
            {
                StartCoroutine(Hide());
            }
        }

        public void Update()
        {
            if (_stateStartTime > 0f)
            {
                if (Time.time - _stateStartTime > AnimationTime)
                {
                    _stateStartTime = 0f;

                    if (Loop)
                    {
                        // With OneTime the cycle ends after the vertical hint by closing instead
                        // of going back to horizontal.
                        if (OneTime && _state == 2)
                        {
                            ShowState(-1);
                        }
                        else
                        {
                            // Alternates the two hints: state 1 gives 1 % 2 + 1 = 2, state 2 gives
                            // 0 + 1 = 1.
                            ShowState((_state % 2) + 1);
                        }
                    }
                    else if (OnStateAnimationEnd != null)
                    {
                        OnStateAnimationEnd();
                    }
                }
            }
            else if (_stateSwitchTime > 0f)
            {
                // The stamp already includes Delay, so this fires once Time.time passes it by
                // another Delay, about two seconds after the request.
                if (Time.time - _stateSwitchTime > Delay)
                {
                    _stateSwitchTime = 0f;
                    ShowState(_state);
                }
            }
        }

        public void ShowHorizontal()
        {
            ShowState(1);
        }

        public void ShowVertical(bool withDelay = true)
        {
            if (withDelay)
            {
                // Clearing the start time keeps Update in its switch-delay branch, since that
                // branch only runs when _stateStartTime is zero.
                _stateStartTime = 0f;
                _state = 2;
                _stateSwitchTime = Time.time + Delay;
            }
            else
            {
                ShowState(2);
            }
        }

        private void ShowState(int state)
        {
            _state = state;
            _stateStartTime = 0f;

            if (_state == -1)
            {
                // Tells Hide to raise OnClose instead of fading back in.
                _waitForClose = true;
            }

            StopAllCoroutines();
            StartCoroutine(Hide());
        }

        public void Close(bool withDelay = true)
        {
            if (withDelay)
            {
                _stateStartTime = 0f;
                _state = -1;
                _stateSwitchTime = Time.time + Delay;
            }
            else
            {
                ShowState(-1);
            }
        }

        private IEnumerator Show()
        {
            _showing = true;

            while (Group.alpha < 1f)
            {
                Group.alpha += AlphaSpeed*Time.deltaTime;
                yield return null;
            }

            _showing = false;
            _stateStartTime = Time.time;
        }

        private IEnumerator Hide()
        {
            _hiding = true;

            while (Group.alpha > 0)
            {
                Group.alpha -= AlphaSpeed*Time.deltaTime;
                yield return null;
            }

            _hiding = false;

            // For state -1 every primer and help text is deactivated.
            HorizontalRotatePrimer.SetActive(_state == 1);
            HorizontalHelpText.SetActive(_state == 1);

            VerticalRotatePrimer.SetActive(_state == 2);
            VerticalHelpText.SetActive(_state == 2);

            if (_waitForClose)
            {
                _waitForClose = false;

                StopAllCoroutines();
                if (OnClose != null)
                {
                    OnClose();
                }
            }
            else
            {
                StartCoroutine(Show());
            }
        }
    }
}
