/*
 * Drags a building across the city grid with one finger, and scrolls the camera while the finger
 * rests near a screen edge. TouchDown records where on the building the finger grabbed it.
 * TouchMove and Update turn the finger's screen position into a rounded grid cell and report each
 * new cell through the position callback. TouchUp reports a final committed cell. Camera scrolling
 * is switched on in TouchMove and applied every frame in Update. If the cell never changed during
 * the touch, the deselect callback runs on release.
 */
using System;
using Common.Geometry;
using Unity.GameEngine;
using UnityEngine;
using CameraUtils = Unity.GameEngine.CameraUtils;

namespace BelriNex.Unity.Game.Ui.Home {
	public class MoveBuildingState : ISingleFingerInput {
		readonly Action<FVector, bool> _updatePosition;
		readonly Action _deselect;
		readonly Camera _camera;
		readonly FSize _citySize;
		readonly FVector _initial;
		/// <summary>
		/// Offset from the building's initial cell to the model point first touched, so the
		/// building keeps its grip point instead of snapping its origin under the finger.
		/// </summary>
		FVector _delta;
		FVector _lastGridPosition;

		const float EdgeSpeedMove = 12;

		bool _moveCamera;
		bool _moved;
		Vector3 _moveCameraWorldDir;
		Vector2 _moveCameraScreenPosition;

		public MoveBuildingState(FVector initial, Action<FVector, bool> updatePosition, 
		                         Action deselect, Camera camera, FSize citySize)
		{
			_initial = initial;
			_lastGridPosition = initial;
			_updatePosition = updatePosition;
			_deselect = deselect;
			_camera = camera;
			_citySize = citySize;
		}

		private void Move(Vector2 position, bool commit)
		{
			var modelPos = Share.Graphics.Camera3D.ScreenToModel(position);
			// Example: touching model (10.4, 7.6) with initial (10, 7) gives a delta of (0.4,
			// 0.6); a later finger at (12.5, 8.7) gives (12.1, 8.1), which rounds to (12, 8).
			var gridPosition = (modelPos - _delta).Round();

			var changed = gridPosition != _lastGridPosition;
			if (changed) {
				_moved = true;
			}

			// A commit is reported even when the cell is unchanged, so the receiver always gets
			// the final position on release.
			if (changed || commit) {
				_lastGridPosition = gridPosition;
				_updatePosition(gridPosition, commit);
			}
		}

		public bool TouchDown(Vector2 position)
		{
			_delta = Share.Graphics.Camera3D.ScreenToModel(position) - _initial;
			return true;
		}

		public bool TouchMove(Vector2 position)
		{
			Move(position, false);
			var screenEdge = CameraUtils.ItsScreenEdge(position);
			if (screenEdge != CameraUtils.ScreenEdge.None) {
				_moveCameraWorldDir = Vector3.zero;
				if ((screenEdge & CameraUtils.ScreenEdge.Left) != 0) {
					_moveCameraWorldDir.x = -1;
				}
				else if ((screenEdge & CameraUtils.ScreenEdge.Right) != 0) {
					_moveCameraWorldDir.x = 1;
				}

				if ((screenEdge & CameraUtils.ScreenEdge.Top) != 0) {
					_moveCameraWorldDir.z = 1;
				}
				else if ((screenEdge & CameraUtils.ScreenEdge.Bottom) != 0) {
					_moveCameraWorldDir.z = -1;
				}

				// Rotating by the camera's yaw alone makes screen left/right and top/bottom map to
				// ground directions relative to the view; the result is a velocity of
				// EdgeSpeedMove units per second along each active axis.
				_moveCameraWorldDir = Quaternion.Euler(0, _camera.transform.rotation.eulerAngles.y, 0) 
						* _moveCameraWorldDir * EdgeSpeedMove;
				_moveCameraScreenPosition = position;

				_moveCamera = _moveCameraWorldDir.sqrMagnitude > 0;
			}
			else {
				_moveCamera = false;
			}
			return true;
		}

		public bool TouchUp(Vector2 position)
		{
			Move(position, true);

			if (!_moved && _deselect != null) {
				_deselect();
			}

			return false;
		}

		public void Update()
		{
			if (_moveCamera) {
				var beforeCameraPos = _camera.transform.position;

				var border = 0;
				var valueBefore = OutOfMapValue(View.View2Model(CameraUtils.ProjectCenterToPlane(_camera)), border);
				_camera.transform.position += _moveCameraWorldDir * Time.deltaTime;

				// A step is checked only when the view centre is already outside the city; a step
				// that increases that overshoot is undone. Steps taken from inside the bounds are
				// not checked.
				if (valueBefore.SMagnitude256 > 0) {
					var valueAfter = OutOfMapValue(View.View2Model(CameraUtils.ProjectCenterToPlane(_camera)), border);
					if (valueAfter.SMagnitude256 > valueBefore.SMagnitude256) {
						_camera.transform.position = beforeCameraPos;
					}
				}

				// Re-running Move with the stored finger position keeps the building under a
				// finger that is not moving while the ground scrolls beneath it.
				Move(_moveCameraScreenPosition, false);
			}
		}

		/// <summary>
		/// Returns how far pos lies outside the rectangle from border to size minus border on each
		/// axis, signed, and zero inside. For example, with width 40 and border 0, X 43 gives 3 and
		/// X -2 gives -2.
		/// </summary>
		FVector OutOfMapValue(FVector pos, int border)
		{
			var size = _citySize;

			FInt x;
			if (pos.X < border) {
				x = pos.X - border;
			}
			else if (pos.X > size.Width - border) {
				x = pos.X - (size.Width - border);
			}
			else {
				x = 0;
			}

			FInt y;
			if (pos.Y < border) {
				y = pos.Y - border;
			}
			else if (pos.Y > size.Height - border) {
				y = pos.Y - (size.Height - border);
			}
			else {
				y = 0;
			}

			return new FVector(x, y);
		}
	}
}
