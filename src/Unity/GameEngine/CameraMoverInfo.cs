/*
 * Tracks the fingers on screen and turns gestures into calls on an ICameraController.
 * UpdateFingers keeps one entry per finger, with its start and current positions both on screen
 * and on a horizontal plane. Movement states call MoveByDelta, Rotate, Zoom or Tilt between
 * Prepare and Commit; these build up a pan in _move that Commit applies. Rotate, zoom and tilt
 * record a ground point, move the camera, then add the pan that puts that point back where it was.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
	public class CameraMoverInfo
	{
		/// <summary>
		/// Horizontal plane through y = 1, used for finger and screen-centre projections;
		/// DistanceToPlane uses a separate plane at y = 0.
		/// </summary>
		private static readonly Plane Plane = new Plane(Vector3.up, Vector3.up);

		private readonly ICameraController _cameraController;
		private readonly IList<FingerInfo> _fingers = new List<FingerInfo>();

		private Vector3 _move;
		/// <summary>
		/// Set when the controller rejects a move; Commit then re-projects the fingers' plane start
		/// positions.
		/// </summary>
		private bool _updateInitialPos;

		private bool _braking;

		internal bool LockRotate;
		internal bool LockTilt;
		internal bool LockScale;

		public CameraMoverInfo(ICameraController cameraController)
		{
			_cameraController = cameraController;
		}

		public int Count
		{
			get { return _fingers.Count; }
		}

		public FingerInfo this[int index]
		{
			get { return _fingers[index]; }
		}

		public Vector3 ScreenCenterOnPlane
		{
			get { return ScreenToPlane(new Vector2(Screen.width, Screen.height) * 0.5f); }
		}

		/// <summary>
		/// Average ground projection of all fingers, used as the pivot for finger zooms.
		/// </summary>
		private Vector3 FingerCenterOnPlane
		{
			get
			{
				var n = _fingers.Count;
				var center = Vector3.zero;
				for (var i = 0; i != n; i++)
					center += ScreenToPlane(_fingers[i].CurrentScreenPos);
				return center / n;
			}
		}

		public bool InClickZone
		{
			// A click needs exactly one finger whose total travel is below UiEngine.ClickArea().
			get { return _fingers.Count == 1 && _fingers[0].TotalManhtattanDistance < UiEngine.ClickArea(); }
		}

		public void Reset()
		{
			LockRotate = false;
			LockTilt = false;
			LockScale = false;

			_updateInitialPos = false;
			_move = new Vector3();

			_braking = false;

			_fingers.Clear();
		}

		/// <summary>
		/// Matches touches to fingers by id: Ended or Canceled removes the finger, Moved updates
		/// it, Began adds an unknown one, and other phases are ignored. Returns true when the last
		/// finger is lifted, and sets click if that finger ended within the click area; a cancelled
		/// touch never clicks.
		/// </summary>
		public bool UpdateFingers(IList<Touch> touches, out Vector2? click)
		{
			click = null;
			bool unTouch = false;

			for (var touchIndex = 0; touchIndex < touches.Count; touchIndex++)
			{
				var touch = touches[touchIndex];

				var found = false;
				var n = _fingers.Count;
				for (var i = 0; i < n; i++)
				{
					if (touch.Finger == _fingers[i].Id)
					{
						found = true;

						if (touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled)
						{
							if (n == 1)
							{
								// Последний палец был отпущен - проверим - не был ли клик
								var finger = _fingers[i];
								// Travel is Manhattan distance: a step from (10,10) to (13,14)
								// adds 3 + 4 = 7 pixels.
								finger.TotalManhtattanDistance += Mathf.Abs(touch.Position.x - finger.CurrentScreenPos.x) + Mathf.Abs(touch.Position.y - finger.CurrentScreenPos.y);
								if (touch.Phase == TouchPhase.Ended && finger.TotalManhtattanDistance < UiEngine.ClickArea())
									click = touch.Position;
								unTouch = true;
							}

							_fingers.RemoveAt(i);
						}
						else if (touch.Phase == TouchPhase.Moved)
						{
							var finger = _fingers[i];

							// Update distance from finger begin click position
							finger.TotalManhtattanDistance += Mathf.Abs(touch.Position.x - finger.CurrentScreenPos.x) + Mathf.Abs(touch.Position.y - finger.CurrentScreenPos.y);
							finger.CurrentScreenPos = touch.Position;

							// Written back to the list so the change is kept.
							_fingers[i] = finger;
						}
						break;
					}
				}
				if (!found && touch.Phase == TouchPhase.Began)
				{
					// New finger on screen
					_fingers.Add(new FingerInfo
					{
						Id = touch.Finger,
						CurrentScreenPos = touch.Position,
						InitialScreenPos = touch.Position,
						InitialPlanePos = ScreenToPlane(touch.Position)
					});
				}

				// Refresh plane positions
				n = _fingers.Count;
				// Plane positions are re-projected after every touch, because camera moves change
				// where screen points land.
				for (var i = 0; i != n; i++)
				{
					var finger = _fingers[i];
					finger.CurrentPlanePos = ScreenToPlane(finger.CurrentScreenPos);
					_fingers[i] = finger;
				}
			}

			return unTouch;
		}

		public void Commit()
		{
			// Pans whose squared length is below 1e-5 are dropped.
			if (_move.sqrMagnitude > 1e-5f)
				UserMoveCamera(_move.x, _move.z, 0, 0, 0, _braking);

			if (_updateInitialPos)
				UpdateInitialPos(false);
		}

		public void Prepare()
		{
			_updateInitialPos = false;
			_move = Vector3.zero;
		}

		public void MoveByDelta()
		{
			var n = _fingers.Count;

			if (n > 0)
			{
				var delta = Vector3.zero;
				for (var i = 0; i < _fingers.Count; i++)
					delta += _fingers[i].Delta;
				delta /= n;

				_move = delta.sqrMagnitude > 1e-5f ? delta : Vector3.zero;
			}
			else
			{
				_move = Vector3.zero;
			}
			// Panning asks the controller for braking; rotate, zoom and tilt clear it.
			_braking = true;
		}

		public void Rotate(float angle)
		{
			var center = ScreenCenterOnPlane;
			UserMoveCamera(0, 0, 0, angle, 0);
			// Adding the shift of the screen centre's ground point makes the rotation pivot around
			// that point.
			_move += center - ScreenCenterOnPlane;
			_braking = false;
		}

		public void Zoom(float relation)
		{
			// Compute zoom delta
			var d = DistanceToPlane();
			// Example: at distance 20, relation 1.25 gives a delta of 20 - 25 = -5.
			ZoomByDelta(d - d * relation);
		}

		private void ZoomByDelta(float delta)
		{
			var center = FingerCenterOnPlane;
			UserMoveCamera(0, 0, delta, 0, 0);
			_move += center - FingerCenterOnPlane;
			_braking = false;
		}

		public void ZoomCenter(float relation)
		{
			var center = ScreenCenterOnPlane;
			// Compute zoom delta
			var d = DistanceToPlane();
			UserMoveCamera(0, 0, d - d * relation, 0, 0);
			_move += center - ScreenCenterOnPlane;
			_braking = false;
		}

		public void Tilt(float delta)
		{
			var center = ScreenCenterOnPlane;
			var d = DistanceToPlane();
			UserMoveCamera(0, 0, 0, 0, delta);
			var d2 = DistanceToPlane();
			ZoomByDelta(d - d2);
			// Assignment replaces the pan added by ZoomByDelta, leaving only the screen-centre
			// correction.
			_move = center - ScreenCenterOnPlane;
			_braking = false;
		}

		public void ResetTilt()
		{
			_updateInitialPos = false;
			var rotation = _cameraController.CameraTransform.eulerAngles;
			var d = DistanceToPlane();
			// Example: a pitch of 70 degrees gives Tilt(55 - 70) = Tilt(-15). The Zoom that
			// follows rescales by the ratio of the distances after and before, and Commit applies
			// the result at once.
			Tilt(CameraMover.CameraRotateXStart - rotation.x);
			var d2 = DistanceToPlane();
			Zoom(d2 / d);
			Commit();
		}

		/// <summary>
		/// true also resets the screen start; false only re-projects the plane start from the
		/// current screen positions.
		/// </summary>
		public void UpdateInitialPos(bool updateScreen)
		{
			for (int i = 0, n = _fingers.Count; i < n; i++)
			{
				var finger = _fingers[i];
				if (updateScreen)
					finger.InitialScreenPos = finger.CurrentScreenPos;
				finger.InitialPlanePos = ScreenToPlane(finger.CurrentScreenPos);
				_fingers[i] = finger;
			}
		}

		public void RotateTo(Quaternion rotation)
		{
			var center = ScreenCenterOnPlane;
			_cameraController.CameraTransform.rotation = rotation;
			// Pans so that the ground point that was at screen centre before the rotation is there
			// again.
			var move = center - ScreenCenterOnPlane;
			if (move.sqrMagnitude > 1e-5f)
				UserMoveCamera(move.x, move.z, 0, 0, 0);
		}

		public void OnTouchRelease()
		{
			_cameraController.TouchReleased();
		}

		private void UserMoveCamera(float worldDx, float worldDz, float zoomDelta, float rotateAroundY, float rotateAroundX, bool withBraking = false)
		{
			// Манипуляции с камерой не должны быть влиять на InitialPosition
			if (!_cameraController.UserMoveCamera(worldDx, worldDz, zoomDelta, rotateAroundY, rotateAroundX, withBraking))
				_updateInitialPos = true;
		}

		private Vector3 ScreenToPlane(Vector2 screenPos)
		{
			Vector3 planePoint;
			CameraUtils.ScreenToPlane(_cameraController.CameraRaw, screenPos, Plane, out planePoint);
			return planePoint;
		}

		/// <summary>
		/// Distance along the view direction to the ground plane y = 0. The Raycast result is
		/// ignored, so a parallel ray yields 0 and a ray facing away yields a negative distance.
		/// </summary>
		private float DistanceToPlane()
		{
			var ray = new Ray(_cameraController.CameraTransform.position, _cameraController.CameraTransform.forward);
			var plane = new Plane(Vector3.up, Vector3.zero);
			float d;
			plane.Raycast(ray, out d);
			return d;
		}
	}
}
