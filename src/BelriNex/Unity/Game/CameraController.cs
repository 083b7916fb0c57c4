/*
 * Drives the 3D game camera: it maps screen points to the ground plane or to model coordinates,
 * runs timed moves toward targets, and applies user pan, zoom and rotation with momentum after
 * release. It also keeps the viewed center inside the city rectangle, pushes the camera back into
 * the 12–46 distance band, and shakes it briefly. A move started by MoveDelta stores its start,
 * offset and directions, and Update advances it each frame through MoveToPercent; user input
 * cancels it. A shake keeps a pivot that position changes update, so the jitter stays around the
 * true position. A snapshot class and static helpers for the shared camera complete the file.
 */
using System;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Unity.Game.Ui;
using UnityEngine;
using Unity.GameEngine;
using Unity.Utils;
using Unity.Utils.Animations;


namespace BelriNex.Unity.Game
{
	public class CameraController : ICameraController, IMovableCamera
	{
		public const float KeysMoveSpeed = 15f;
		/// <summary>
		/// Speed in units per second for timed moves at speedMul 1; also the upper bound on the
		/// pull-in factor when the camera is too far.
		/// </summary>
		private const float BaseSpeed = 10f;
		/// <summary>
		/// Allowed camera-to-plane distance: Update eases the camera back when it is outside this
		/// band, and MoveToWithCorrectHeight clamps its own bounds into it.
		/// </summary>
		private const float CameraMinDist = 12f;
		private const float CameraMaxDist = 46f;
		/// <summary>
		/// Only read by CameraUtilsEx.DeltaZoom as the reference distance; nothing in this class
		/// assigns it.
		/// </summary>
		public float StartDistance;

		private bool _moving;

		private readonly Camera _camera;
		private readonly Transform _cameraTransform;
		
		public CameraController(Camera camera)
		{
			_camera = camera;
			_cameraTransform = camera.transform;
		}

		public Camera CameraRaw { get { return _camera; } }
		public Transform CameraTransform { get { return _cameraTransform; } }

		#region Properties

		public bool Enabled
		{
			get { return _camera.enabled; }
			set { _camera.enabled = value; }
		}

		public bool Moving
		{
			get {return _moving;}
			// Starting a move clears braking momentum, so a timed move and a momentum glide never
			// push the camera in the same frame.
			private set
			{
				if (value)
					StopBraking();

				_moving = value;
			}
		}
		#endregion

		#region Distance
		/// <summary>
		/// Offset, start point and start/end view directions of the current timed move; written by
		/// MoveDelta and read by MoveToPercent.
		/// </summary>
		private Vector3 _deltaPosition;
		private Vector3 _startPosition;

		private Vector3 _startDirection;
		private Vector3 _endDirection;
		
		/// <summary>
		/// Drag step kept for momentum; replaced by UserMoveCamera and decayed by Update while
		/// braking.
		/// </summary>
		private Vector3 _recentMovement;

		private float _timeStart;
		private float _timeLen;
		
		/// <summary>
		/// Distance at which the last distance check ran; Update only rechecks once the distance
		/// has moved more than 0.01 from it.
		/// </summary>
		private float _lastCameraDistance;
		
		private TutorialCameraAnimation _tutorialCameraAnimation;

		/// <summary>
		/// Stays 0 until UpdateMaxSize runs with a positive size, and UserMoveCamera refuses input
		/// while it is 0.
		/// </summary>
		private float _baseMaxLength;
		private FSize _lastCitySize;

		/// <summary>
		/// Reset to Ok every Update and set to Close or Far when the distance is out of range;
		/// UserMoveCamera drops zoom input that would go further that way.
		/// </summary>
		private ZoomStatus _zoomStatus;

		/// <summary>
		/// Receives the distance normalized to 0..1; e.g. a distance of 29 gives (29-12)/34 = 0.5.
		/// </summary>
		public event Action<float> HeightChanged;
		#endregion
	
		/// <summary>
		/// Skips a repeated size or one whose largest side is not positive. Slots 1 and 4 become
		/// the view-space model origin and far corner, which CorrectPositionAtBorder uses as the
		/// allowed box. The base length is that diagonal times maxDistanceScale plus 4; e.g. a
		/// diagonal of 60 at scale 1 gives 64.
		/// </summary>
		public void UpdateMaxSize(FSize citySize, float maxDistanceScale = 1.0f)
		{
			if (citySize.CompareTo(_lastCitySize) == 0 || citySize.Max() <= 0)
				return;

			_lastCitySize = citySize;

			_baseCorners[0] = View.Model2View(citySize.Width / 2, citySize.Width / 2);
			_baseCorners[1] = View.Model2View(0, 0);
			_baseCorners[2] = View.Model2View(citySize.Width, 0);
			_baseCorners[3] = View.Model2View(0, citySize.Height);
			_baseCorners[4] = View.Model2View(citySize.Width, citySize.Height);
			
			_baseMaxLength = (_baseCorners[4] - _baseCorners[1]).magnitude * maxDistanceScale + 4;
		}

		/// <summary>
		/// Set to 10 by each user move and counted down once per Update; while positive, distance
		/// correction is held off and _lastCameraDistance is not refreshed.
		/// </summary>
		private int _pauseBeforeCorrectCameraPos;

        private readonly Vector3[] _baseCorners = new Vector3[5];

		/// <summary>
		/// Casts the screen point onto the ground plane, then converts the hit into model
		/// coordinates.
		/// </summary>
		public FVector ScreenToModel(Vector2 screenPos)
		{
			Vector3 point;
			CameraUtils.ScreenToPlane(_camera, screenPos, out point);
			return View.View2Model(point);
		}

		public Collider ScreenToCollider(Vector2 screenPos)
		{
			var r = _camera.ScreenPointToRay(screenPos);
			RaycastHit hit;
			return Physics.Raycast(r, out hit) ? hit.collider : null;
		}

		/// <summary>
		/// The radius is the world distance covered by a horizontal screen offset of the UI click
		/// area, tripled on mobile. The offset is taken toward the screen center so the second
		/// point stays on screen; e.g. a click at x=900 on a 1280-wide screen with offset 20 is
		/// compared with x=880. Fails with radius 0 if either point misses the plane.
		/// </summary>
		public bool GetClickArea(Vector2 screenPos, out Vector3 worldPos, out float radius)
		{
			if (CameraUtils.ScreenToPlane(CameraRaw, screenPos, out worldPos))
			{
				int clickOffset = UiEngine.ClickArea();
				if (Platform.Mobile)
					clickOffset *= 3;
				
				if (screenPos.x > Screen.width / 2f)
					screenPos.x -= clickOffset;
				else
					screenPos.x += clickOffset;

				Vector3 rightRowPos;
				if (CameraUtils.ScreenToPlane(CameraRaw, screenPos, out rightRowPos))
				{
					radius = Vector3.Distance(worldPos, rightRowPos);
					return true;
				}
			}

			radius = 0;
			return false;
		}

		/// <summary>
		/// Solves for the ray parameter t where the first coordinate reaches minus v1Border, then
		/// checks the other two coordinates at t against their ranges. Returns false when the ray
		/// runs parallel to that axis (dir1 is 0).
		/// </summary>
		private static bool Intersects(float v1, float v1Border, float dir1, float v2, float v2Border1, float v2Border2, float dir2,
									   float v3, float v3Border1, float v3Border2, float dir3)
		{
			if (dir1 != 0)
			{
				var t = -(v1 + v1Border) / dir1;
				var r2 = v2 + dir2 * t;
				if (r2 >= v2Border1 && r2 <= v2Border2)
				{
					float r3 = v3 + dir3 * t;
					return r3 >= v3Border1 && r3 <= v3Border2;
				}
			}

			return false;
		}

		/// <summary>
		/// Passing minus the center makes t land on the planes through the bounds' center
		/// perpendicular to x and to z. The ray counts as a hit if either crossing lies inside the
		/// box's other two extents.
		/// </summary>
		private static bool Intersects(Vector3 start, Vector3 dir, Bounds bounds)
		{
			return Intersects(start.x, -bounds.center.x, dir.x, start.y, bounds.min.y, bounds.max.y, dir.y, start.z, bounds.min.z, bounds.max.z, dir.z) ||
				   Intersects(start.z, -bounds.center.z, dir.z, start.x, bounds.min.x, bounds.max.x, dir.x, start.y, bounds.min.y, bounds.max.y, dir.y);
		}

		/// <summary>
		/// True when the model position projects inside the 0..1 viewport rectangle.
		/// </summary>
		public bool LookAtPos(FVector pos)
		{
			Vector3 viewPoint = _camera.WorldToViewportPoint(View.Model2View(pos));
			return viewPoint.x >= 0 && viewPoint.x <= 1 && viewPoint.y >= 0 && viewPoint.y <= 1;
		}

		#region Shaking
		private const float ShakeDuration = 0.4f;
		private Vector3 _shakingPivot;
		private float _shakingEndTime;

		public bool Shaking { get; private set; }
		/// <summary>
		/// Records the current position as pivot and ends 0.4 s later; Update jitters around the
		/// pivot until then. Does nothing while DisableShaking is set.
		/// </summary>
		public void Shake()
		{
			if (!DisableShaking)
			{
				Shaking = true;
				_shakingPivot = _cameraTransform.position;
				_shakingEndTime = Time.time + ShakeDuration;
			}
		}

		public bool DisableShaking { get; set; }
		#endregion

		#region AnimatorMoving
		public bool AnimatorMoving { get; private set; }
		public void StartTutorialMove()
		{
			StartAnimatorMoving(AnimationType.Tutorial);
		}

		public void StartOnEnterMove() {
			StartAnimatorMoving(AnimationType.Entered);
		}

		public void StartRecordCityGradesMove(Vector3 center) {
            CircleMovingAroundBase movAroundBase = CameraRaw.GetComponent<CircleMovingAroundBase>();
            if (movAroundBase != null)
                movAroundBase.Run(center);
		}

		public void StartRecordWeAttackZorgs() {
		}

		public void StartRecordDestroyHQ() {

		}

		/// <summary>
		/// Looks up the animation component on the camera once and caches it. It subscribes so
		/// AnimatorMoving clears when the animation ends. Without the component, the call does
		/// nothing and AnimatorMoving stays false.
		/// </summary>
		private void StartAnimatorMoving(AnimationType anim)
		{
			if (_tutorialCameraAnimation == null)
				_tutorialCameraAnimation = CameraTransform.GetComponent<TutorialCameraAnimation>();

			if (_tutorialCameraAnimation != null)
			{
				_tutorialCameraAnimation.OnEndAnimation += OnEndAnimatorMoving;
				_tutorialCameraAnimation.StartAnimation(anim);
				AnimatorMoving = true;
			}
		}

		public void StopAnimatorMove()
		{
			if (_tutorialCameraAnimation != null)
			{
				_tutorialCameraAnimation.EndAnimation();
				AnimatorMoving = false;
			}
		}

		/// <summary>
		/// Unsubscribing here keeps repeated starts from piling up handlers on the cached
		/// component.
		/// </summary>
		private void OnEndAnimatorMoving()
		{
			_tutorialCameraAnimation.OnEndAnimation -= OnEndAnimatorMoving;
			AnimatorMoving = false;
		}
		#endregion		
		

		/// <summary>
		/// Places the camera 15 units back from the robots along the turret-to-robots line, at
		/// height 12, looking at the robots. The 100 s cap lifts MoveDelta's usual 3 s limit on
		/// move time.
		/// </summary>
		public void MoveToTutorialRobots(Vector3 turretPosition, Vector3 robotsPosition, float speedMu = 1.0f)
		{
			var dir = robotsPosition - turretPosition;
			dir.Normalize();
			var p = robotsPosition - dir * KeysMoveSpeed;
			p.y = CameraMinDist;
			MoveDelta(p - _cameraTransform.position, robotsPosition - p, speedMu, 100.0f);
		}

		/// <summary>
		/// Uses the flat robots-to-turret direction. The camera ends 8 units past the turret at
		/// height 8, looking back at a point 2.2 units short of the turret on the robots' side.
		/// </summary>
		public void MoveFromTutorialRobots(Vector3 turretPosition, Vector3 robotsPosition, float speedMu = 1.0f)
		{
			var dir = turretPosition - robotsPosition;
			dir.y = 0;
			dir.Normalize();
			var p = turretPosition - dir * 2.2f;
			
			dir *= 8;

			var p2 = turretPosition + dir;
			p2.y = 8;

			MoveDelta(p2 - _cameraTransform.position, p - p2, speedMu, 100.0f);
		}

		public void MoveTo(Vector3 position, Quaternion rotation, float speedMul = 1.0f)
		{
			var delta = position - _cameraTransform.position;
			MoveDelta(delta, rotation * Vector3.forward, speedMul);
		}

		public void MoveTo(Vector3 position, float speedMul = 1.0f)
		{
			var delta = position - _cameraTransform.position;
			MoveDelta(delta, _cameraTransform.localRotation * Vector3.forward, speedMul);
		}

		public void MoveTo(FVector position, float speedMul = 1.0f)
		{
			MoveToEx(position, 0.5f, speedMul);
		}

		/// <summary>
		/// The delta puts the screen center on the target. The camera also moves along its view
		/// axis to bring the distance into [minHeight, maxHeight] after both bounds are clamped
		/// into 12..46. E.g. at distance 40 with max 30, normalDist is 10 and the camera moves 10
		/// units forward.
		/// </summary>
		public void MoveToWithCorrectHeight(FVector position, float minHeight = 19.0f, float maxHeight = 30.0f, float speedMul = 1.0f)
		{
			var delta = View.Model2View(position) - CameraUtils.ProjectViewportToPlane(_camera, 0.5f, 0.5f);
			minHeight = Mathf.Clamp(minHeight, CameraMinDist, CameraMaxDist);
			maxHeight = Mathf.Clamp(maxHeight, CameraMinDist, CameraMaxDist);

			var distanceToPlane = CameraUtils.DistanceToPlane(_camera);
			var normalDist = distanceToPlane - Mathf.Clamp(distanceToPlane, minHeight, maxHeight);
			
			if (Math.Abs(normalDist) > 0.001f)
				delta += _camera.transform.TransformDirection(0, 0, normalDist);

			MoveDelta(delta, speedMul);
		}

		/// <summary>
		/// Temporarily applies the target rotation to find where the screen center would land, then
		/// scales the height so the current distance, clamped to 19..30, is kept. It measures the
		/// center again at that height and restores the transform before MoveDelta, which reads the
		/// start position and rotation. xx carries the height change into the final delta.
		/// </summary>
		public void MoveTo(FVector position, Quaternion rotation, float speedMul = 1.0f)
		{
			Vector3 a = CameraUtils.ProjectViewportToPlane(_camera, 0.5f, 0.5f);

			Quaternion prevRotation = _cameraTransform.localRotation;
			Vector3 prevPosition = _cameraTransform.localPosition;
			_cameraTransform.localRotation = rotation;
			Vector3 b = CameraUtils.ProjectViewportToPlane(_camera, 0.5f, 0.5f);

			Vector3 toPos = prevPosition;
			float distance = MathUtils.Clamp((prevPosition-a).magnitude, 19.0f, 30.0f);
			toPos.y *= (distance / (prevPosition - b).magnitude);
			float xx = toPos.y - prevPosition.y;
			
			_cameraTransform.localPosition = toPos;
			b = CameraUtils.ProjectViewportToPlane(_camera, 0.5f, 0.5f);
 
			_cameraTransform.localRotation = prevRotation;
			_cameraTransform.localPosition = prevPosition;
			Vector3 delta = View.Model2View(position) - b + new Vector3(0, xx, 0);
			MoveDelta(delta, rotation * Vector3.forward, speedMul);
		}

		/// <summary>
		/// Keeps the current screen-center point and only changes rotation, with height adjusted as
		/// in the overload it calls.
		/// </summary>
		public void MoveTo(Quaternion rotation, float speedMul = 1.0f)
		{
			MoveTo(View.View2Model(CameraUtils.ProjectViewportToPlane(_camera, 0.5f, 0.5f)), rotation, speedMul);
		}

		/// <summary>
		/// placement is the horizontal viewport fraction of the point that should land on the
		/// target; 0.5 centers it.
		/// </summary>
		public void MoveToEx(FVector position, float placement, float speedMul = 1.0f)
		{
			var delta = View.Model2View(position) - CameraUtils.ProjectViewportToPlane(_camera, placement, 0.5f);
			MoveDelta(delta, speedMul);
		}

		public void MoveToEx(FVector position, float placementHor, float placeMentVert, float speedMul)
		{
			var delta = View.Model2View(position) - CameraUtils.ProjectViewportToPlane(_camera, placementHor, placeMentVert);
			MoveDelta(delta, speedMul);
		}

		public void MoveDelta(Vector3 deltaCameraPosition, float speedMul = 1.0f)
		{
			MoveDelta(deltaCameraPosition, _cameraTransform.localRotation*Vector3.forward, speedMul);
		}

		/// <summary>
		/// A speedMul of 100 or more jumps at once. Otherwise the duration is distance /
		/// (speedMul·10), clamped to [0.1, timeLenMax]; e.g. 25 units at speed 1 takes 2.5 s, and
		/// 50 units is capped at 3 s. Starting from the shake pivot keeps the current jitter offset
		/// out of the move.
		/// </summary>
		public void MoveDelta(Vector3 deltaCameraPosition, Vector3 direction, float speedMul = 1.0f, float timeLenMax = 3.0f)
		{
			_deltaPosition = deltaCameraPosition;
			_startPosition = Shaking ? _shakingPivot : _cameraTransform.position;
			_startDirection = _cameraTransform.localRotation*Vector3.forward;
			_endDirection = direction;

			if (speedMul >= 100)
			{
				_cameraTransform.position = _startPosition + deltaCameraPosition;
				_cameraTransform.localRotation = Quaternion.LookRotation(_endDirection);
				Moving = false;
			}
			else
			{
				_timeLen = Mathf.Clamp(deltaCameraPosition.magnitude/(speedMul*BaseSpeed), 0.1f, timeLenMax);
				_timeStart = Time.time;
				Moving = true;
			}
		}

		/// <summary>
		/// speedMul 100 makes MoveDelta jump instantly to center the position.
		/// </summary>
		public void MoveFast(FVector position)
		{
			MoveTo(position, 100.0f);
		}

		public void StopMove()
		{
			Moving = false;
		}

		/// <summary>
		/// Snaps to the end of a running move instead of leaving the camera partway.
		/// </summary>
		public void StopMoveAtEndPosition()
		{
			if (Moving)
			{
				MoveToPercent(1.0f);
				Moving = false;
			}
		}

		public void StopShaking()
		{
			Shaking = false;
		}

		/// <summary>
		/// Returns false while an animator move runs or before UpdateMaxSize. Otherwise it returns
		/// whether input went unclamped: tilt is kept between CameraMover.CameraRotateXMin and 85,
		/// and zoom is blocked past a distance limit. Rotation alone returns early without calling
		/// StopMove, so it does not cancel a timed move.
		/// </summary>
		public bool UserMoveCamera(float worldDx, float worldDz, float zoomDelta, float rotateAroundY, float rotateAroundX, bool withBraking = false)
		{
			if (AnimatorMoving)
				return false;

			var boundariesAreClean = true;

			if (_baseMaxLength <= 0)
			{
				Debug.LogError("Undefined base size at CameraController");
				return false;
			}

			_pauseBeforeCorrectCameraPos = 10;
			
			var euler = _cameraTransform.eulerAngles;


			if (Math.Abs(rotateAroundX) > 0.01f || Math.Abs(rotateAroundY) > 0.01f)
			{
				euler.y -= rotateAroundY;
				var tilt = euler.x + rotateAroundX;
				if (tilt < CameraMover.CameraRotateXMin)
				{
					tilt = CameraMover.CameraRotateXMin;
					boundariesAreClean = false;
				}
				
				if (tilt > 85.0f)
				{
					tilt = 85.0f;
					boundariesAreClean = false;
				}
				euler.x = tilt;

				_cameraTransform.eulerAngles = euler;
			}
			if (MathUtils.IsZero(worldDx) && MathUtils.IsZero(worldDz) && MathUtils.IsZero(zoomDelta))
				return boundariesAreClean;

			StopMove();
			
			if (zoomDelta < 0 && _zoomStatus == ZoomStatus.Close || zoomDelta > 0 && _zoomStatus == ZoomStatus.Far)
			{
				zoomDelta = 0;
				boundariesAreClean = false;
			}

			var delta = new Vector3(worldDx, 0, worldDz);

			if (Shaking)
				_cameraTransform.position = _shakingPivot;

			// Positive zoomDelta moves the camera backward along its view axis (farther), negative
			// moves it closer.
			delta += _cameraTransform.TransformDirection(0, 0, -zoomDelta);
			
			_cameraTransform.position += delta;
			
			// Keeps the stored step unless the new one is over a fifth of its length; e.g. with a
			// stored length of 1, a step of 0.15 is ignored and 0.25 replaces it.
			if (withBraking && delta.sqrMagnitude * 25 > _recentMovement.sqrMagnitude)
				_recentMovement = delta;

			// With no new input, Update clears the momentum on the second frame; TouchReleased →
			// StartBraking sets this to 0 so the glide starts next frame.
			_delayBeforeBraking = 1;
			
			CorrectPositionAtBorder();
			
			if (Shaking)
				_shakingPivot = _cameraTransform.position;

			return boundariesAreClean;
		}

		//Возвращает флаг корректировки
		private bool CorrectPositionAtBorder()
		{
			float cx = 0;
			float cy = 0;
			float cz = 0;

			Vector3 t = CameraUtils.ProjectCenterToPlane(_camera);

			cx += Mathf.Max(0, _baseCorners[1].x - t.x);
			cx -= Mathf.Max(0, t.x - _baseCorners[4].x);

			cz += Mathf.Max(0, _baseCorners[1].z - t.z);
			cz -= Mathf.Max(0, t.z - _baseCorners[4].z);

			cy += Mathf.Max(0, 3 - _cameraTransform.position.y);


			if (!MathUtils.IsZero(cx) || !MathUtils.IsZero(cy) || !MathUtils.IsZero(cz))
			{
				_cameraTransform.position += new Vector3(cx, cy, cz);
				return true;
			}
			
			return false;
		}

		#region Braking
		private int _delayBeforeBraking;
		private bool _isBraking;

		/// <summary>
		/// Ignores momentum shorter than 0.1 units and caps it at length 3 before the glide starts.
		/// </summary>
		private void StartBraking()
		{
			var strength = _recentMovement.sqrMagnitude;
			if (strength < 0.01f)
				return;

			if (strength > 9.0f)
				_recentMovement = _recentMovement.normalized*3;
			
			_delayBeforeBraking = 0;
			_isBraking = true;
		}

		private void StopBraking()
		{
			_recentMovement = Vector3.zero;
			_isBraking = false;
		}
		#endregion
		
		public CameraSaveState GetCameraState()
		{
			return new CameraSaveState(_cameraTransform.position, _cameraTransform.rotation, _lastCitySize);
		}

		public void SetCameraState(CameraSaveState cameraSave)
		{
			if (cameraSave != null)
			{
				_cameraTransform.position = cameraSave.Position;
				_cameraTransform.rotation = cameraSave.Rotation;

				UpdateMaxSize(cameraSave.CitySize);
			}

			StopMove();
		}
		public float Distance()
		{
			return CameraUtils.DistanceToPlane(_camera);
		}

		public float MaxDistance()
		{
			return CameraMaxDist;
		}

		public float MinDistance()
		{
			return CameraMinDist;
		}

		public void TouchReleased()
		{
			StartBraking();
		}

		/// <summary>
		/// Does nothing during animator moves or while the camera is disabled. It glides with
		/// momentum or advances a timed move, then corrects the distance and applies the shake.
		/// </summary>
		public void Update()
		{
			if (AnimatorMoving || !Enabled)
				return;
			if (_isBraking)
			{
				if (--_delayBeforeBraking < 0)
				{
					// Each step decays by 0.8, e.g. 3 → 2.4 → 1.92. The glide stops when it hits
					// the border or the step falls under 0.1 units.
					_recentMovement *= 0.8f;
					_cameraTransform.position += _recentMovement;

					if (CorrectPositionAtBorder() || _recentMovement.sqrMagnitude < 0.01f)
						StopBraking();
				}
			}
			else
			{
				if (--_delayBeforeBraking < 0)
					_recentMovement = Vector3.zero;
				
				if (Moving)
				{
					float p;
					float dt = Time.time - _timeStart;
					if (dt >= _timeLen)
					{
						p = 1;
						Moving = false;
					}
					else
					{
						// SmoothStep eases the move in and out instead of moving at constant
						// speed.
						p = Mathf.SmoothStep(0.0f, 1.0f, dt / _timeLen);
					}

					MoveToPercent(p);
				}
			}

			_zoomStatus = ZoomStatus.Ok;
			
			if (_pauseBeforeCorrectCameraPos > 0)
				_pauseBeforeCorrectCameraPos--;
			
			{
				float d = Distance();

				if (Math.Abs(d - _lastCameraDistance) > 0.01f && _baseMaxLength > 0)
				{
					if (_pauseBeforeCorrectCameraPos <= 0)
						_lastCameraDistance = d;

					float f = 0;

					if (d < CameraMinDist)
					{
						// Too close: e.g. d = 10 gives f = 1 (clamped to 0.5..4), moving back 10·f
						// units per second. Too far: d = 50 gives f = -2, moving forward. Both
						// wait until the user-move pause has run out.
						f = (CameraMinDist - d) / 2;
						f = Mathf.Clamp(f, 0.5f, 4);
						_zoomStatus = ZoomStatus.Close;
					}
					else if (d >= CameraMaxDist)
					{
						f = (d - CameraMaxDist) / 2;
						f = -Mathf.Clamp(f, 0.5f, BaseSpeed);
						_zoomStatus = ZoomStatus.Far;
					}

					if (_zoomStatus != ZoomStatus.Ok && _pauseBeforeCorrectCameraPos <= 0)
					{
						var delta = _cameraTransform.TransformDirection(Vector3.back * (BaseSpeed * f * Time.deltaTime));
						_cameraTransform.position += delta;
					}
					if (HeightChanged != null)
						HeightChanged(Mathf.Clamp01((d - CameraMinDist) / (CameraMaxDist - CameraMinDist)));
				}

				if (Shaking)
				{
					if (Time.time <= _shakingEndTime)
					{
						// Every fourth frame, it sets the camera at the pivot plus random offsets
						// along its right and up axes.
						if (Time.frameCount % 4 == 0)
						{
							var deltaX = _cameraTransform.TransformDirection(Vector3.right);
							var deltaY = _cameraTransform.TransformDirection(Vector3.up);

							_cameraTransform.position = _shakingPivot
														+ deltaX * GetRandomShakeOffset() + deltaY * GetRandomShakeOffset();
						}
					}
					else
					{
						Shaking = false;
					}
				}
			}
		}

		/// <summary>
		/// Slerps the view direction and linearly interpolates position for factor 0..1, keeping
		/// the shake pivot in step.
		/// </summary>
		private void MoveToPercent(float factor)
		{
			Vector3 direction = Vector3.Slerp(_startDirection, _endDirection, factor);
			_cameraTransform.localRotation = Quaternion.LookRotation(direction);
			_cameraTransform.position = _startPosition + _deltaPosition * factor;

			if (Shaking)
				_shakingPivot = _cameraTransform.position;
		}

		
		/// <summary>
		/// Rejection sampling accepts r1 with probability 1 − r1², so small offsets are likelier.
		/// The size lies between 0.05 and 0.2 with a random sign.
		/// </summary>
		private float GetRandomShakeOffset()
		{
			var sign = UnityEngine.Random.value < 0.5 ? 1.0f : -1.0f;
			for (; ; )
			{
				var r1 = UnityEngine.Random.value;
				var r2 = UnityEngine.Random.value;

				if (r2 < 1 - r1 * r1)
					return (0.05f + r1 * 0.15f) * sign;
			}
		}
	}

	/// <summary>
	/// Snapshot used by GetCameraState/SetCameraState; restoring it re-runs UpdateMaxSize, which
	/// skips a size equal to the current one.
	/// </summary>
	public class CameraSaveState
	{
		public Vector3 Position;
		public Quaternion Rotation;
		public FSize CitySize;

		public CameraSaveState(Vector3 position, Quaternion rotation, FSize citySize)
		{
			Position = position;
			Rotation = rotation;
			CitySize = citySize;
		}

		public override string ToString()
		{
			return string.Format("[CameraSaveState Position: {0}, Rotation: {1}, CitySize: {2}]", Position, Rotation.eulerAngles, CitySize);
		}
	}

	/// <summary>
	/// Helpers that act on the shared camera in Share.Graphics.Camera3D.
	/// </summary>
	public static class CameraUtilsEx
	{
		public static bool Rotated 
		{
			get
			{
				return CameraUtils.IsRotated(GameGraphics.DefaultCameraRotation, Share.Graphics.Camera3D.CameraTransform.localRotation);
			}
		}

		public static bool RotatedAndNotTutorial 
		{
			get
			{
				return !QuestsUtils.InTutorial() && Rotated;
			}
		}

		public static void ToDefault()
		{
			Share.Graphics.Camera3D.MoveTo(GameGraphics.DefaultCameraRotation);
		}

		/// <summary>
		/// True when the distance is below 0.9 or above 1.85 times CameraMover.CameraHeightStart.
		/// </summary>
		public static bool NeedToResetZoom()
		{
			var distFactor = Share.Graphics.Camera3D.Distance() / CameraMover.CameraHeightStart;
			return distFactor < 0.9f || distFactor > 1.85f;
		}

		public static void ToDefault(FVector pos)
		{
			ToDefault(pos, 1.0f);
		}

		/// <summary>
		/// Divides by |dir.y| so the vertical part of the offset equals
		/// CameraMover.CameraHeightStart; e.g. dir.y = -0.8 and height 20 place the camera 25 units
		/// back along the view direction.
		/// </summary>
		public static void ToDefault(FVector pos, float speedMul)
		{
			var cameraDefaultRotation = GameGraphics.DefaultCameraRotation;
			Vector3 dir = cameraDefaultRotation * Vector3.forward;

			Vector3 cameraDefaultPos = View.Model2View(pos) - dir* (CameraMover.CameraHeightStart/Mathf.Abs(dir.y));
			
			Share.Graphics.Camera3D.MoveTo(cameraDefaultPos, cameraDefaultRotation, speedMul);
		}

		/// <summary>
		/// Maps the yaw difference from 44.9 degrees (0..180) linearly onto 0..range; e.g. a yaw of
		/// 134.9 gives range/2.
		/// </summary>
		public static int DeltaRotationAbs(int range)
		{
			var controller = Share.Graphics.Camera3D;
			var y = controller.CameraRaw.transform.rotation.eulerAngles.y;
			var d = Mathf.Abs(Mathf.DeltaAngle(y, 44.9f));
			return (int)Mathf.Lerp(0, range, d / 180.0f);
		}

		/// <summary>
		/// Tilt difference from 55 degrees, scaled by the larger of 30 and the room down to the
		/// minimum tilt.
		/// </summary>
		public static int DeltaTiltAbs(int range)
		{
			var controller = Share.Graphics.Camera3D;
			var x = controller.CameraRaw.transform.rotation.eulerAngles.x;
			var d = Mathf.Abs(Mathf.DeltaAngle(x, 55.0f));
			var maxDelta = Mathf.Max(30.0f, 55.0f - CameraMover.CameraRotateXMin);
			return (int)Mathf.Lerp(0, range, d / maxDelta);
		}

		/// <summary>
		/// Distance from StartDistance, scaled by the larger gap to either distance limit.
		/// </summary>
		public static int DeltaZoom(int range)
		{
			var controller = Share.Graphics.Camera3D;
			float r = controller.StartDistance;
			float d = controller.Distance();
			float delta = Mathf.Abs(d - r);
			
			float maxD = Mathf.Max(controller.MaxDistance() - r, r - controller.MinDistance());
			
			return (int)Mathf.Lerp(0, range, delta / maxD);
		}
	}
}
