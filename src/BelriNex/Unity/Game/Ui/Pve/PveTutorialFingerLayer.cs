/*
 * Tutorial hint that draws a path on the PvE map from the ship's position to a target cell and
 * slides a finger along it cell by cell. ShowPath finds the path, hands it to PathView and starts
 * a loop driven by the finger's animation callbacks. Appear shows the finger on the start cell,
 * OnFingerAppeared switches to Move, and Update steps along segments to the last cell. Disapper
 * then hides the finger, and OnFingerDissapeared either starts over or ends with Reset. PathView
 * must be set before ShowPath.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using System.Collections.Generic;
	using global::Common.Geometry;
	using Model.Pve;
	using UnityEngine;
	using global::Unity.GameEngine;

	public class PveTutorialFingerLayer : UiLayerBase
	{
		#region Fields

		public float MaxSpeed = 2.5f;
		public float MinSpeed = 0.5f;
		public GameObject Finger;

		private enum FingerState
		{
			Appear,
			Move,
			Disapper,
			Invisible
		}
		private int _index;
		private int _startIndex;
		private float _percent;
		private readonly IList<Vector> _drawPath = new List<Vector>();
		private Vector3 _posFrom;
		private Vector3 _posTo;
        private Camera _cam;
		private float _speed;
        private PveFingerAnimationController _fingerController;
        private FingerState _currentState;

		#endregion

		#region Properties

		public Vector PathTo { get; private set; }

		/// <summary>
		/// When true, the loop restarts even after the player draws a new path or when the start
		/// cell is already the last one.
		/// </summary>
		public bool Strong { get; private set; }

		#endregion

		#region Functions

		public void Awake()
		{
            // Finger must carry a PveFingerAnimationController; its appear and disappear callbacks
            // drive the state loop.
            _fingerController = Finger.GetComponent<PveFingerAnimationController>();
            _fingerController.Init(OnFingerAppeared, OnFingerDissapeared);
		}

        public PveMap Map
		{
			get { return Share.User.Pve.Map; }
		}

        public PvePathView PathView { get; set; }

		public void ShowPath(Vector pathTo, bool strong)
		{
			PathTo = pathTo;
			Strong = strong;
            Reset();

			Vector from = Map.Path.Position;

			// FindPath fills _drawPath in place; a failure or an empty result is logged (as an
			// error in debug builds) and hides the hint.
			bool res = Map.FindPath(_drawPath, from, pathTo);
			if (!res || _drawPath.Count == 0)
			{
				if (Share.IsDebug)
				{
					Debug.LogError("FindPath error from=" + from + " to=" + pathTo);
				}
				else
				{
					Debug.LogWarning("FindPath error from=" + from + " to=" + pathTo);
				}
				Active = false;
                SetFingerState(FingerState.Invisible);
				return;
			}			

			PathView.SetTutorialPath(_drawPath, strong);
            // Speed grows with path length up to three cells: with the defaults, 1 cell gives 0.5,
            // 2 cells give 1.5, and 3 or more give 2.5 segments per second.
            _speed = MinSpeed + (MaxSpeed - MinSpeed) * ((Mathf.Min(_drawPath.Count, 3) - 1) / 2f);

            UpdateStartIndex();

			Active = true;
            SetFingerState(FingerState.Appear);
			NextStep();
		}

		public void Reset()
		{
			_percent = 1;
            _startIndex = 0;
			_drawPath.Clear();
            Finger.SetActive(false);
            Active = false;
		}

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);

            if (!value)
            {
                SetFingerState(FingerState.Invisible);
            }
		}

        /// <summary>
        /// True when the path on screen ends in the same cell as the hint path, or when there is no
        /// hint path; false while nothing is drawn.
        /// </summary>
        public bool IsCorrectPath()
        {
            var viewPath = PathView.Path;
            if (viewPath == null || viewPath.Count == 0)
                return false;

            if (_drawPath.Count == 0)
                return true;

            return viewPath[viewPath.Count - 1] == _drawPath[_drawPath.Count - 1];
        }

		public void Update()
		{
            if (_currentState == FingerState.Move)
            {
                // _percent is measured in segments, so at speed 2.5 one cell takes 0.4 s;
                // overshoot past 1 carries into the next segment, so 1.3 starts it at 0.3.
                _percent += Time.deltaTime * _speed;
                if (_percent >= 1)
                {
                    NextStep((_percent - 1) % 1);
                }
            }
            UpdateFingerPos();
            
		}

        private void NextStep(float startPercent = 0f)
        {
            if (_drawPath.Count < 2)
            {
                SetFingerState(FingerState.Invisible);
                return;
            }

            // Appear parks the finger on the start cell; the _index-- in OnFingerAppeared is
            // undone by the increment below, so the first move runs from start to start+1.
            if (_currentState == FingerState.Appear)
            {
                _index = _startIndex;
            }
            else if (_currentState == FingerState.Move)
            {
                // Past the last segment the finger switches to Disapper and stays on the final
                // cell; with 3 cells, index 2 triggers this.
                _index++;
                if (_index + 1 >= _drawPath.Count)
                {
                    SetFingerState(FingerState.Disapper);
                }
            }
            
			_posFrom = ViewPve.CellCenter2View(_drawPath[_index]);
            if (_currentState == FingerState.Disapper || _currentState == FingerState.Appear)
            {
                _posTo = _posFrom;
            }
            else
            {
                _posTo = ViewPve.CellCenter2View(_drawPath[_index + 1]);
            }
            _percent = startPercent;
            UpdateFingerPos();
            PathView.SetTutorialEndIndex(_currentState == FingerState.Appear ? 0 : _index + 1);
        }

        private void UpdateFingerPos()
        {
            if (_cam == null)
            {
                _cam = Camera.main;
            }

			var pos = Vector3.Lerp(_posFrom, _posTo, _percent);
			var pos2 = _cam.WorldToScreenPoint(pos);
			// A point behind the camera (z not positive) leaves the finger where it was; z is
			// zeroed for the screen-space transform.
			if (pos2.z > 0)
			{
				pos2.z = 0;
				Finger.transform.position = pos2;
			}
        }

        private void UpdateStartIndex()
        {
            // The loop starts at the cursor's cell when that cell lies on the path, otherwise at
            // the first cell; this reruns on every Appear, so each repeat follows the cursor.
            _startIndex = _drawPath.IndexOf(PathView.CursorPosition);
            if (_startIndex < 0)
                _startIndex = 0;
        }

        private void OnFingerAppeared()
        {
            if (!Active)  // Перестал быть активным после появления пальца (произошло событие OnPathViewed)
                return;

            _index--;
            SetFingerState(FingerState.Move);
            NextStep();
        }

        private void OnFingerDissapeared()
        {
            if (!Strong)
            {
                if (PathView.HasNewPath || _startIndex + 1 >= _drawPath.Count)
                {
                    Reset();
                    return;
                }
            }

            if (!Active)  // Перестал быть активным после исчезновения пальца (произошло событие OnPathViewed)
                return;

            SetFingerState(FingerState.Appear);
            NextStep();
        }

        private void SetFingerState(FingerState state)
        {
            _currentState = state;
            
            switch (state)
            {
                case FingerState.Appear:
                    if (_drawPath.Count < 2)
                    {
                        SetFingerState(FingerState.Invisible);
                    }
                    else
                    {
                        UpdateStartIndex();
                        _fingerController.Show();
                    }
                    break;
                case FingerState.Move:
                    break;
                case FingerState.Disapper:
                    _fingerController.Hide();
                    break;
                case FingerState.Invisible:
                    Finger.SetActive(false);
                    PathView.ResetTutorialPath();
                    break;
            }

        }
		#endregion
	}
}
