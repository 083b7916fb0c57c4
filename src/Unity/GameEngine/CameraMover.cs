/*
 * Abstract touch input state that drives the camera through a CameraMoverInfo. Each OnTouch
 * updates the tracked fingers, fires ClickAction on a click and lets the subclass choose a
 * movement state by hash. It then wraps that state's Update in Prepare and Commit so the state's
 * moves are applied together. Update hands input to a timeout state when a single finger stays in
 * the click zone past the timeout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Unity.GameEngine
{
	public abstract class CameraMover : IInputState
	{
		public static bool UglyCheckTutorialRotation;
		public static bool UglyCheckTutorialVerticalRotation;

		public const float CameraRotateXStart = 55;
		public const float CameraRotateXMinDefault = 20;
		public const float CameraRotateXMinPve = 40;
		public const float CameraRotateXMax = 85;
		public const float CameraRotateYStart = 44.9f;
		public static float CameraRotateXMin = CameraRotateXMinDefault;

		public const float CameraHeightStartDefault = 22;
		public static float CameraHeightStart = CameraHeightStartDefault;

		public const float	HomeCameraHeightStartMin=15;
		public const float	HomeCameraHeightStartMax=22;

		protected readonly CameraMoverInfo Info;

		private ICameraMoverState _state;
		private int _lastHash;

		public bool LockDirection
		{
			set
			{
				Info.LockRotate = value;
				Info.LockTilt = value;
			}
		}

		public bool LockRotate
		{
			get { return Info.LockRotate; }
			set { Info.LockRotate = value; }
		}

		public bool LockTilt
		{
			get { return Info.LockTilt; }
			set { Info.LockTilt = value; }
		}

		public bool LockScale
		{
			get { return Info.LockScale; }
			set { Info.LockScale = value; }
		}

		public Vector3 LookPos
		{
			get { return Info.ScreenCenterOnPlane; }
		}

		public Action<Vector2> ClickAction
		{
			get;
			set;
		}

		protected CameraMover(ICameraController cameraController)
		{
			Info = new CameraMoverInfo(cameraController);
		}

		/// <summary>
		/// A change of hash releases the current state and builds a new one. A hash of 0 on the
		/// first touch matches the initial value, so no state is created and OnTouch returns false.
		/// </summary>
		protected abstract int StateHash();
		protected abstract ICameraMoverState CreateState(int hash);

		/// <summary>
		/// timeout is an absolute Time.unscaledTime value, compared in Update.
		/// </summary>
		internal void SetTimeout(SceneBase scene, IInputState timeoutState, float timeout)
		{
			this._scene = scene;
			this._timeoutState = timeoutState;
			this._timeout = timeout;
		}

		public virtual void	Reset()
		{
			_state = null;
			_lastHash = 0;
			ClickAction = null;
			this._scene = null;
			this._timeoutState = null;
			this._initTouches = null;
			this.Info.Reset();
		}

		public static bool DebugInputs = false;
		public static int DebugUpdates = 0;
		public static Vector2 LastTouchPosition;
		public static Vector3 LastCameraPosition;
		public static float OnTouchTime = 0f;
		public static StringBuilder LogBuilder = new StringBuilder();

		public virtual bool OnTouch(IList<Touch> touches)
		{
			// Keeps the first touch list since Reset so it can be handed to the timeout state.
			if (_initTouches == null) _initTouches = touches;

			// Обновляем данные по пальцам и камере
			Vector2? click;
			var unTouch = Info.UpdateFingers(touches, out click);
			if (click.HasValue && ClickAction != null)
				ClickAction(click.Value);
			// Touch release is reported only when the last finger lifts while a moving state is
			// active.
			if (unTouch && _state != null && _state.MovingState)
				Info.OnTouchRelease();

			RefreshState();

			if (_state == null)
				return false;

			Info.Prepare();
			_state.Update();
			Info.Commit();

			return true;
		}

		public void RotateTo(Quaternion rotation)
		{
			Info.RotateTo(rotation);
		}

		private IInputState _timeoutState;
		private float _timeout;
		private SceneBase _scene;
		private IList<Touch> _initTouches;

		public virtual void Update()
		{
			// Switches once the absolute timeout has passed while exactly one finger is still
			// within the click area.
			if (_timeoutState != null && Info.InClickZone && _timeout > 0 && _timeout <= Time.unscaledTime)
			{
				_scene.SetInputState(_timeoutState);
				_timeoutState.OnTouch(_initTouches);
			}
		}

		private void RefreshState()
		{
			var curHash = StateHash();
			if (curHash != _lastHash)
			{
				if (_state != null)
					_state.Release();

				// Screen and plane start positions are re-based so the new state measures from the
				// current finger positions.
				Info.UpdateInitialPos(true);
				_state = CreateState(curHash);
				_lastHash = curHash;
			}
		}
	}
}
