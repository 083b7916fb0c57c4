/*
 * Drives a builder model between its seat on a home building and a target building or obstacle,
 * one frame at a time. SetTarget stores the target and picks a state. Update then calls a
 * per-state handler, which steers the model with Move, RotateY_ToTarget and CheckPoint. SetState
 * rebuilds the waypoint lists, speed and animation on every transition. Building waypoints are
 * taken from the target's box colliders. Flying waypoints start with one world-space point
 * followed by points in the target's or home's local space. While parked at home, a random timer
 * starts a short free flight. _curPosIndex is shared and indexes whichever list the current state
 * walks.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
	/// <summary>
	/// Update is expected every frame through IUpdatableComponent; the moved object is the base
	/// Root transform.
	/// </summary>
	public class BuilderHomeControllerComponent : ObjectComponent, IUpdatableComponent
	{
		#region Variables

		/// <summary>
		/// AtHome parks and counts down to free flight, FlyBuilding and FlyHome walk
		/// _localFlyingWayPoints, AtBuilding wanders around _localBuildingWayPoints.
		/// </summary>
		private enum State
		{
			AtHome,
			AtBuilding,
			FlyBuilding,
			FlyHome,
			FreeFly
		}

		/// <summary>
		/// UpdateFreeFly steps through these in the order Takeoff, RotateLeft, RotateRight,
		/// RotateToDefault, Landing.
		/// </summary>
		private enum FreeFlyState
		{
			Takeoff,
			Landing,
			RotateLeft,
			RotateRight,
			RotateToDefault
		}

		/// <summary>
		/// The integer value of each member is passed to BuilderAnimator.ChangeState, so member
		/// order matters.
		/// </summary>
		private enum AnimType
		{
			Fly,
			Build,
			Idle,
			Dismantle,
			TakeBox
		}

		#endregion

		#region Configuration

		/// <summary>
		/// Seconds the build or dismantle animation holds the builder at one waypoint before it
		/// moves on.
		/// </summary>
		private const float BuildAnimationTime = 12.6f;

		// HEIGHT
		private const float FlySmallHeight = 2.2f;
		private const float FlyHeight = 4.0f;

		// SPEED
		private const float BuildSpeedMax = 0.4f;
		private const float BuildSpeedMin = 0.15f;
		private const float FlySpeedMax = 6.0f;       // Maximum fly unit speed per second
		private const float FlySpeedMin = 2.5f;       // Minimum fly unit speed per second
		private const int BuildTimeMin = 100000000;      // Minimum build time (for FlySpeedMax)
		private const int BuildTimeMax = 1200000000;     // Maximun build time (for FlySpeedMin)
		/// <summary>
		/// Speed per TimeSpan tick of build time above BuildTimeMin, so speed falls linearly from
		/// FlySpeedMax at 10 s left to FlySpeedMin at 120 s left.
		/// </summary>
		private const float FlyTimeRatio = (FlySpeedMax - FlySpeedMin) / (BuildTimeMax - BuildTimeMin);

		private const float LandingSpeed = 1.5f;
		/// <summary>
		/// Compared squared in CheckPoint, so arrival means within 0.08 units.
		/// </summary>
		private const float DistanceDelta = 0.08f;      // min distance between points
		private const float RotateSpeed = 180.0f;

		// FREE FLY
		private const float FreeFlyRotateSpeed = 40.0f;
		/// <summary>
		/// Seconds; the idle countdown is drawn from this range each time the builder becomes
		/// AtHome.
		/// </summary>
		private const float IdleTimeMin = 15;       // Lower bound of free fly after idle time
		private const float IdleTimeMax = 35;       // Upper bound
		private const float FreeFlyHeight = 1.5f;
		private const float FreeFlySpeed = 0.4f;     // speed per second
		/// <summary>
		/// Counts down by Time.deltaTime while AtHome; reaching zero switches to FreeFly.
		/// </summary>
		private float _nextFreeFlyTime;    // time for next free fly
		private FreeFlyState _currentFreeFlyState;
		private float _freeFlyRotateLeftY;
		private float _freeFlyRotateRightY;
		private float _freeFlyRotateDefaultY;
		private float _currentFreeFlyRotateY;

		//Home
		private readonly Building _homeBuilding;


		#endregion

		#region Flying

		private float _flySpeed;

		private Transform _homeTransform;
		/// <summary>
		/// Last seen home position; HomePositionChanged compares against it and updates it.
		/// </summary>
		private Vector3 _lastHomePosition;

		#endregion

		#region From building to Home

		private ICityObject _target;	// Building or obstacle
		private GameObject _targetObject;
		/// <summary>
		/// Target world position at the last AtBuilding update; the model is shifted by any change
		/// so it rides along with a moving target.
		/// </summary>
		private Vector3 _lastTargetPosition;

		#endregion

		private readonly UnitsHomeAnimation _unitsHomeAnimation;
		private readonly Transform _modelTransform;

		private List<Vector3> _localBuildingWayPoints;		// build road around target
		private List<Vector3> _localFlyingWayPoints;      // craft road to target and back to home
		/// <summary>
		/// Index into whichever waypoint list the current state walks; it may equal Count, which
		/// marks the end of a flight path.
		/// </summary>
		private int _curPosIndex;
		/// <summary>
		/// Building waypoint where the flight ends and the build loop starts.
		/// </summary>
		private int _buildStartPosIndex;
		private Vector3 _buildingLookCenter;       // center of all colliders, point to look on while building
		/// <summary>
		/// Seconds left at the current build waypoint before the next move.
		/// </summary>
		private float _nextMoveTimeDelta;             // time to random move while building (if).
		private State _curState;

		/// <summary>
		/// Same components as LocalHomePosition; only the Y offset is read, for the free-flight
		/// landing height.
		/// </summary>
		private const float LocalHomePositionOffsetX = 0.5f;
		private const float LocalHomePositionOffsetY = 0.45f;
		private const float LocalHomePositionOffsetZ = -0.35f;

		/// <summary>
		/// Seat position in the home transform's local space.
		/// </summary>
		private static readonly Vector3 LocalHomePosition = Vector3.right * 0.5f + Vector3.forward * -0.35f + Vector3.up * 0.45f;
		/// <summary>
		/// One unit behind the seat; facing it points the model along the home's local -z.
		/// </summary>
		private static readonly Vector3 LocalHomeRotationTarget = LocalHomePosition + Vector3.back;

		private BuilderAnimator _builderAnimator;
		private float _buildSpeed;
		private RotateBySpeed _propellerController;

		/// <summary>
		/// The home transform is fetched before HomePositionChanged records its position and
		/// InstantMoveHome parks the model; if the home is not found yet, Update retries and the
		/// state stays at its default, AtHome.
		/// </summary>
		public BuilderHomeControllerComponent(string name, GameObject source, Building homeBuilding, UnitsHomeAnimation unitsAnimation)
			: base(name, source)
		{
			_homeBuilding = homeBuilding;

			_modelTransform = Root.transform;
			_unitsHomeAnimation = unitsAnimation;

			InitHomeTransform();
			HomePositionChanged();
			InstantMoveHome();
		}

		#region Public

		public void SetTarget(ICityObject target, bool instantTeleport = false)
		{
			_target = target;

			if (_target == null)
			{
				EnableBuildSound(false);
				_targetObject = null;
				_localBuildingWayPoints = null;
				if (instantTeleport)
				{
					InstantMoveHome();
				}
				else
				{
					// Already parked, so no homeward path is built; from FreeFly or a flight the
					// builder flies home instead.
					if (_curState == State.AtHome) return;
					SetState(State.FlyHome);
				}
			}
			else
			{
				InitTargetObject();
				// Cleared so SetState rebuilds the loop; with a teleport this also places the
				// model on the building.
				_localBuildingWayPoints = null;

				SetState(instantTeleport ? State.AtBuilding : State.FlyBuilding);

				// Build sound plays only while the target is the selected city object.
				EnableBuildSound(_unitsHomeAnimation.IsCityObjectSelected(target));
			}
		}

		public void CityObjectSelected(ICityObject obj)
		{
			EnableBuildSound(obj != null && obj == _target);
		}

		private void InitTargetObject()
		{
			_targetObject = _unitsHomeAnimation.Get3DObjectModel(_target);
		}

		private void InitHomeTransform()
		{
			_homeTransform = GetHomeTransform();
		}
		#endregion

		#region Updated
		// Update is called once per frame
		public void Update()
		{
			// Home and target models may not exist when set, so each frame retries until they are
			// found.
			if (_homeTransform == null)
			{
				InitHomeTransform();
			}
			
			if (_target != null && _targetObject == null)
			{
				InitTargetObject();
			}


			switch (_curState)
			{
				case State.AtHome:
					
					if (_homeTransform != null)
					{
						// Called only to refresh _lastHomePosition, so a home moved while parked
						// does not make a later free flight abort.
						HomePositionChanged();

						_modelTransform.position = _homeTransform.TransformPoint(LocalHomePosition);
						_modelTransform.localRotation = Quaternion.LookRotation
														(
															_homeTransform.TransformPoint(LocalHomeRotationTarget) - _modelTransform.position
														);

						if (_nextFreeFlyTime <= 0.0f)
						{
							_nextFreeFlyTime = 0.0f;
							SetState(State.FreeFly);
						}
						else
						{
							_nextFreeFlyTime -= Time.deltaTime;
						}
					}

					break;

				case State.AtBuilding:
					UpdateAtBuilding();
					break;

				case State.FlyBuilding:
					UpdateFlyBuilding();
					break;

				case State.FlyHome:
					UpdateFlyHome();
					break;

				case State.FreeFly:
					UpdateFreeFly();
					break;

				default:
					// Nothig...
					break;
			}
		}

		/// <summary>
		/// RotateBySpeed is looked up lazily on the model the first time the setter runs.
		/// </summary>
		private bool EnablePropellerRotation
		{
			set
			{
				if (_propellerController == null)
					_propellerController = Model.GetComponentInChildren<RotateBySpeed>();

				_propellerController.enabled = value;
			}
		}

		private Transform GetHomeTransform()
		{
			return _unitsHomeAnimation.GetBuilderHomeTransform(_homeBuilding);
		}

		/// <summary>
		/// Also called by WaitForNextUpdate with the current state, to retry building waypoint
		/// lists.
		/// </summary>
		private void SetState(State state)
		{
			_curState = state;

			if (_homeTransform == null)
			{
				InitHomeTransform();
			}
			EnablePropellerRotation = _curState == State.AtHome ? false : true;

			switch (state)
			{
				case State.AtHome:
					_localBuildingWayPoints = null;
					_localFlyingWayPoints = null;
					ShowAnimation(AnimType.Idle);
					// A new idle delay of 15 to 35 seconds before the next free flight.
					_nextFreeFlyTime = UnityEngine.Random.Range(IdleTimeMin, IdleTimeMax);
					break;

				case State.FlyHome:
					_localBuildingWayPoints = null;
					CreateFlyingWayPoints(true);
					ShowAnimation(AnimType.Fly);
					// The homeward flight always uses the minimum speed, whatever the build time.
					_flySpeed = FlySpeedMin;

					break;

				case State.AtBuilding:

					// Zero so the first AtBuilding update checks arrival at once.
					_nextMoveTimeDelta = 0.0f;
					_buildSpeed = UnityEngine.Random.Range(BuildSpeedMin, BuildSpeedMax);

					// Only a teleport arrives with no list; the model is then placed directly on
					// the start waypoint and turned toward the target's horizontal center.
					if (_localBuildingWayPoints == null)
					{
						CreateBuildingWayPoints();

						if (_localBuildingWayPoints == null)
						{
							break;
						}

						_modelTransform.position = _targetObject.transform.TransformPoint(_localBuildingWayPoints[_curPosIndex]);

						Vector3 lookPos = _targetObject.transform.position;
						lookPos.y = _modelTransform.position.y;
						_modelTransform.localRotation = Quaternion.LookRotation
														(
														 	lookPos - _modelTransform.position
														);

						CalcRandomWayPosIndex(_localBuildingWayPoints);
					}

					_updatesWithoutColliders = 0;
					// Each arrival restarts the build loop at the waypoint where the flight ended.
					_curPosIndex = _buildStartPosIndex;
					_lastTargetPosition = _targetObject.transform.position;

					break;

				case State.FlyBuilding:

					// If the target has no box colliders yet, the lists stay null and
					// UpdateFlyBuilding retries through WaitForNextUpdate.
					CreateBuildingWayPoints();

					if (_localBuildingWayPoints == null)
					{
						break;
					}
					_updatesWithoutColliders = 0;
					CreateFlyingWayPoints();
					ShowAnimation(AnimType.Fly);
					// Must run after the lists exist; it depends only on the target's remaining
					// time.
					CalcProperFlySpeed();
					break;

				case State.FreeFly:
					_flySpeed = FreeFlySpeed;
					ShowAnimation(AnimType.Fly);
					_currentFreeFlyState = FreeFlyState.Takeoff;
					break;
			}
		}

		/// <summary>
		/// Example: 30 s left is 3e8 ticks, so speed is 6 - (3e8 - 1e8) * 3.5 / 1.1e9, about 5.36;
		/// anything over 120 s clamps to 2.5.
		/// </summary>
		private void CalcProperFlySpeed()
		{
			if (_target != null)
			{
				// Any target that is not a Building is cast to Obstacle.
				TimeSpan buildTimeLeft = _target is Building
												? BuildingUtils.BuildTimeLeft((Building)_target)
												: ObstacleUtils.CollectTimeLeft((Obstacle)_target);

				float buildTime = Mathf.Clamp(buildTimeLeft.Ticks, BuildTimeMin, BuildTimeMax);

				_flySpeed = FlySpeedMax - (buildTime - BuildTimeMin) * FlyTimeRatio;
			}
		}

		/// <summary>
		/// Does nothing if the home transform is not yet available.
		/// </summary>
		private void InstantMoveHome()
		{
			//Move
			if (_homeTransform != null)
			{
				_modelTransform.position = _homeTransform.TransformPoint(LocalHomePosition);
				_modelTransform.localRotation = Quaternion.LookRotation
												(
													_homeTransform.TransformPoint(LocalHomeRotationTarget) - _modelTransform.position
												);

				SetState(State.AtHome);
			}
		}

		private void ShowAnimation(AnimType type)
		{
			if (_builderAnimator == null)
				_builderAnimator = Model.GetComponent<BuilderAnimator>();

			_builderAnimator.ChangeState((int)type);
		}

		private void EnableBuildSound(bool enable)
		{
			if (_builderAnimator == null)
				_builderAnimator = Model.GetComponent<BuilderAnimator>();

			_builderAnimator.EnableBuildSound = enable;
		}

		/// <summary>
		/// Any home move aborts the free flight and sends the builder back along a fresh homeward
		/// path.
		/// </summary>
		private void UpdateFreeFly()
		{
			if (HomePositionChanged())
			{
				SetState(State.FlyHome);
				return;
			}

			Vector3 position = _modelTransform.position;
			switch (_currentFreeFlyState)
			{
				case FreeFlyState.Takeoff:
					if (position.y >= FreeFlyHeight)
					{
						// Turning limits are 90 degrees either side of the heading at takeoff.
						_currentFreeFlyRotateY = _freeFlyRotateDefaultY = _modelTransform.rotation.eulerAngles.y;
						_freeFlyRotateLeftY = _freeFlyRotateDefaultY - 90.0f;
						_freeFlyRotateRightY = _freeFlyRotateDefaultY + 90.0f;
						_currentFreeFlyState = FreeFlyState.RotateLeft;
					}
					else
					{
						position.y = Mathf.MoveTowards(position.y, FreeFlyHeight, _flySpeed * Time.deltaTime);
						_modelTransform.position = position;
					}
					break;

				case FreeFlyState.Landing:
					if (_homeTransform == null)
						return;

					// Only y changes during free flight, so landing drops straight back to the
					// seat height.
					float homeFlyHeight = _homeTransform.position.y + LocalHomePositionOffsetY;
					if (position.y <= homeFlyHeight)
					{
						SetState(State.AtHome);
					}
					else
					{
						position.y = Mathf.MoveTowards(position.y, homeFlyHeight, _flySpeed * Time.deltaTime);
						_modelTransform.position = position;
					}
					break;

				case FreeFlyState.RotateLeft:
					if (_currentFreeFlyRotateY <= _freeFlyRotateLeftY)
					{
						_currentFreeFlyState = FreeFlyState.RotateRight;
					}
					else
					{
						_currentFreeFlyRotateY = Mathf.MoveTowards(_currentFreeFlyRotateY, _freeFlyRotateLeftY, FreeFlyRotateSpeed * Time.deltaTime);
						// Heading is set from the raw angle, so the left limit may go below zero
						// without wrapping.
						_modelTransform.rotation = Quaternion.AngleAxis(_currentFreeFlyRotateY, Vector3.up);
					}
					break;
				case FreeFlyState.RotateRight:
					if (_currentFreeFlyRotateY >= _freeFlyRotateRightY)
					{
						_currentFreeFlyState = FreeFlyState.RotateToDefault;
					}
					else
					{
						_currentFreeFlyRotateY = Mathf.MoveTowards(_currentFreeFlyRotateY, _freeFlyRotateRightY, FreeFlyRotateSpeed * Time.deltaTime);
						_modelTransform.rotation = Quaternion.AngleAxis(_currentFreeFlyRotateY, Vector3.up);
					}
					break;

				case FreeFlyState.RotateToDefault:
					if (_currentFreeFlyRotateY <= _freeFlyRotateDefaultY)
					{
						_currentFreeFlyState = FreeFlyState.Landing;
					}
					else
					{
						_currentFreeFlyRotateY = Mathf.MoveTowards(_currentFreeFlyRotateY, _freeFlyRotateDefaultY, FreeFlyRotateSpeed * Time.deltaTime);
						_modelTransform.rotation = Quaternion.AngleAxis(_currentFreeFlyRotateY, Vector3.up);
					}
					break;
			}
		}

		/// <summary>
		/// Returns true once per move, because it stores the new position as a side effect.
		/// </summary>
		private bool HomePositionChanged()
		{
			if (_homeTransform != null && _homeTransform.position != _lastHomePosition)
			{
				_lastHomePosition = _homeTransform.position;
				return true;
			}
			return false;
		}

		private void UpdateFlyHome()
		{
			// A target model has appeared, so the builder turns around toward it.
			if (_targetObject != null)
			{
				SetState(State.FlyBuilding);
				return;
			}

			// On the last leg, toward the seat, the builder slows to LandingSpeed and faces the
			// home rotation target.
			bool landed = _curPosIndex == _localFlyingWayPoints.Count - 1;
			if (_homeTransform != null)
			{
				Move(_localFlyingWayPoints, _homeTransform, landed ? LandingSpeed : _flySpeed);
				RotateY_ToTarget(_homeTransform.TransformPoint(landed ? LocalHomeRotationTarget : LocalHomePosition));
			}
			// CheckPoint advances the index past the last point on arrival, which ends the flight.
			if (CheckPoint(_localFlyingWayPoints, false, _homeTransform) && _curPosIndex >= _localFlyingWayPoints.Count)
			{
				SetState(State.AtHome);
			}
		}

		private void UpdateFlyBuilding()
		{
			if (_targetObject != null)
			{
				if (_localFlyingWayPoints == null)
				{
					// Retries SetState until colliders give waypoints, or gives up after repeated
					// failures.
					WaitForNextUpdate();
					return;
				}

				Transform targetTransform = _targetObject.transform;
				Move(_localFlyingWayPoints, targetTransform, _flySpeed);
				// On the last leg the builder faces the collider center; before that it faces the
				// build start point.
				RotateY_ToTarget(_curPosIndex >= _localFlyingWayPoints.Count - 1
					? targetTransform.TransformPoint(_buildingLookCenter)
					: targetTransform.TransformPoint(_localBuildingWayPoints[_buildStartPosIndex])
				);
				if (CheckPoint(_localFlyingWayPoints, false, targetTransform) && _curPosIndex >= _localFlyingWayPoints.Count)
				{
					SetState(State.AtBuilding);
				}
			}
		}

		private void UpdateAtBuilding()
		{
			if (_targetObject != null)
			{
				if (_localBuildingWayPoints == null)
				{
					WaitForNextUpdate();
					return;
				}

				Transform transform = _targetObject.transform;

				// The target moved, so the model moves with it before steering.
				if (_lastTargetPosition != transform.position)
				{
					Vector3 delta = (transform.position - _lastTargetPosition);
					_modelTransform.position += delta;
					_lastTargetPosition = transform.position;
				}

				Move(_localBuildingWayPoints, transform, _buildSpeed);

				RotateY_ToTarget(transform.TransformPoint(_buildingLookCenter));

				// Once the hold time has run out, arrival at the current waypoint picks a random
				// neighbour and rebuilds the list without resetting the index, then holds for
				// BuildAnimationTime; while still moving the fly animation plays.
				if (_nextMoveTimeDelta <= 0.0f)
				{
					if (CheckPoint(_localBuildingWayPoints, true, transform))
					{
						CreateBuildingWayPoints(false);

						ShowAnimation(GetBuildingAnimType());
						_nextMoveTimeDelta = BuildAnimationTime;
					}
					else
					{
						ShowAnimation(AnimType.Fly);
					}
				}
				else
				{
					ShowAnimation(GetBuildingAnimType());
					_nextMoveTimeDelta -= Time.deltaTime;
				}
			}
		}

		private AnimType GetBuildingAnimType()
		{
			if (_target != null)
			{
				Building b = _target as Building;
				if (b != null)
				{
					return AnimType.Build;
				}

				Obstacle o = _target as Obstacle;
				if (o != null)
				{
					// Chests and flying obstacles use the box-carrying animation; other obstacles
					// are dismantled.
					return o.IsChest || ObstacleUtils.IsFlyingObstacle(o)
						? AnimType.TakeBox
						: AnimType.Dismantle;
				}
			}
			return AnimType.Fly;
		}

		/// <summary>
		/// Consecutive updates that found no waypoint lists.
		/// </summary>
		private int _updatesWithoutColliders;

		private void WaitForNextUpdate()
		{
			_updatesWithoutColliders++;
			// The ninth failure in a row drops the target, which sends the builder home.
			if (_updatesWithoutColliders > 8)
			{
				_updatesWithoutColliders = 0;
				SetTarget(null);
			}
			else
			{
				SetState(_curState);
			}
		}

		/// <summary>
		/// Point 0 of a flight path is in world space (the start position), so it is used as is;
		/// every other point, and every building point, is local to the given transform.
		/// </summary>
		private void Move(List<Vector3> wayPoints, Transform transform, float speed)
		{
			if (transform != null)
			{
				Vector3 pos = _curState != State.AtBuilding && _curPosIndex <= 0
					? wayPoints[_curPosIndex]
					: transform.TransformPoint(wayPoints[_curPosIndex]);
				_modelTransform.position = Vector3.MoveTowards
						(
							_modelTransform.position,
							pos,
							speed * Time.deltaTime
						);
			}
		}

		private void RotateY_ToTarget(Vector3 target)
		{
			Vector3 pos = _modelTransform.position;
			target.y = pos.y;
			Vector3 lookPos = target - _modelTransform.position;
			// Skipped when the target is almost level with the model, since LookRotation needs a
			// non-zero direction.
			if (lookPos.sqrMagnitude > 0.01f)
			{
				Quaternion rotation = Quaternion.LookRotation(lookPos);
				_modelTransform.localRotation = Quaternion.RotateTowards
					(
						_modelTransform.localRotation,
						rotation,
						RotateSpeed * Time.deltaTime
					);
			}
		}

		/// <summary>
		/// Uses the same world or local rule as Move. On arrival it picks a random neighbour for
		/// build loops, or otherwise steps forward.
		/// </summary>
		private bool CheckPoint(List<Vector3> wayPoints, bool randomNext, Transform targetTransform)
		{
			if (targetTransform != null)
			{
				Vector3 pos = _curState != State.AtBuilding && _curPosIndex <= 0
					? wayPoints[_curPosIndex]
					: targetTransform.TransformPoint(wayPoints[_curPosIndex]);

				if ((_modelTransform.position - pos).sqrMagnitude <= DistanceDelta * DistanceDelta)
				{
					if (randomNext)
					{
						CalcRandomWayPosIndex(wayPoints);
					}
					else if (_curPosIndex < wayPoints.Count)
					{
						++_curPosIndex;
					}
					return true;
				}
			}
			return false;
		}

		private void CalcRandomWayPosIndex(List<Vector3> wayPoints)
		{
			// Steps backward 30% of the time and wraps at both ends; for 4 points, index 3
			// stepping forward becomes 0.
			int step = (UnityEngine.Random.value < 0.3f) ? -1 : 1;
			_curPosIndex += step;
			if (_curPosIndex < 0)
			{
				_curPosIndex = wayPoints.Count - 1;
			}
			else if (_curPosIndex >= wayPoints.Count)
			{
				_curPosIndex = 0;
			}
		}

		private void CreateBuildingWayPoints(bool randomPosIndex = true)
		{
			// Either missing leaves both lists null, which makes the update handlers retry.
			if (_target == null || _targetObject == null)
			{
				_localBuildingWayPoints = null;
				_localFlyingWayPoints = null;
				return;
			}

			BoxCollider[] bcs = _targetObject.GetComponentsInChildren<BoxCollider>();
			if (bcs == null || bcs.Length == 0)
			{
				_localBuildingWayPoints = null;
				_localFlyingWayPoints = null;
				return;
			}

			if (_localBuildingWayPoints != null)
			{
				_localBuildingWayPoints.Clear();
			}
			else
			{
				_localBuildingWayPoints = new List<Vector3>(4);
			}

			Vector3 v = Vector3.zero;

			// One collider gives its four top corners in order (max.x,max.z), (max.x,min.z),
			// (min.x,min.z), (min.x,max.z), looking at its center.
			if (bcs.Length == 1)
			{
				BoxCollider bc = bcs[0];
				Vector3 maxV = bc.size * 0.5f;
				Vector3 centerV = bc.center;
				Vector3 max = centerV + maxV;
				Vector3 min = centerV - maxV;

				v.y = max.y;

				_localBuildingWayPoints.Add(max);

				v.x = max.x;
				v.z = min.z;
				_localBuildingWayPoints.Add(v);

				v.x = min.x;
				v.z = min.z;
				_localBuildingWayPoints.Add(v);

				v.x = min.x;
				v.z = max.z;
				_localBuildingWayPoints.Add(v);

				_buildingLookCenter = centerV;
			}
			else
			{
				// Slots 0 to 3 keep the collider reaching furthest toward -x, +z, +x and -z; every
				// slot starts with the first collider.
				BoxCollider[] closestColliders = new BoxCollider[4];
				for (int i = 0; i < bcs.Length; ++i)
				{
					BoxCollider bc = bcs[i];
					Bounds tmpBounds1 = new Bounds(bc.center, bc.size);

					for (int closestIdx = 0; closestIdx < closestColliders.Length; ++closestIdx)
					{
						BoxCollider closestCollider = closestColliders[closestIdx];
						if (closestCollider == null)
						{
							closestColliders[closestIdx] = bc;
						}
						else
						{
							Bounds tmpBounds2 = new Bounds(closestCollider.center, closestCollider.size);
							if (closestIdx == 0 && tmpBounds1.min.x < tmpBounds2.min.x ||
								closestIdx == 1 && tmpBounds1.max.z > tmpBounds2.max.z ||
								closestIdx == 2 && tmpBounds1.max.x > tmpBounds2.max.x ||
								closestIdx == 3 && tmpBounds1.min.z < tmpBounds2.min.z)
							{
								closestColliders[closestIdx] = bc;
							}
						}
					}
				}

				// Corners are added walking around the group; a slot holding the same collider as
				// the previous one adds one corner, otherwise two. Slot 3 skips the corner that
				// would repeat slot 0's first corner when it holds the same collider. If all slots
				// share one collider this yields 4 points.
				for (int i = 0; i < closestColliders.Length; ++i)
				{
					BoxCollider bc = closestColliders[i];
					Bounds tmpBounds = new Bounds(bc.center, bc.size);

					v.y = tmpBounds.max.y;

					if (i == 0)
					{
						v.x = tmpBounds.min.x;
						v.z = tmpBounds.min.z;
						_localBuildingWayPoints.Add(v);

						v.z = tmpBounds.max.z;
						_localBuildingWayPoints.Add(v);
					}
					else
					{
						BoxCollider prevBC = i > 0 ? closestColliders[i - 1] : null;
						if (bc == prevBC)
						{
							switch (i)
							{
								case 1:
									v.x = tmpBounds.max.x;
									v.z = tmpBounds.max.z;
									_localBuildingWayPoints.Add(v);
									break;
								case 2:
									v.x = tmpBounds.max.x;
									v.z = tmpBounds.min.z;
									_localBuildingWayPoints.Add(v);
									break;
								case 3:
									if (bc != closestColliders[0])
									{
										v.x = tmpBounds.min.x;
										v.z = tmpBounds.min.z;
										_localBuildingWayPoints.Add(v);
									}
									break;
							}
						}
						else
						{
							switch (i)
							{
								case 1:
									v.x = tmpBounds.min.x;
									v.z = tmpBounds.max.z;
									_localBuildingWayPoints.Add(v);

									v.x = tmpBounds.max.x;
									_localBuildingWayPoints.Add(v);
									break;
								case 2:
									v.x = tmpBounds.max.x;
									v.z = tmpBounds.max.z;
									_localBuildingWayPoints.Add(v);

									v.z = tmpBounds.min.z;
									_localBuildingWayPoints.Add(v);
									break;
								case 3:
									v.x = tmpBounds.max.x;
									v.z = tmpBounds.min.z;
									_localBuildingWayPoints.Add(v);

									if (bc != closestColliders[0])
									{
										v.x = tmpBounds.min.x;
										_localBuildingWayPoints.Add(v);
									}
									break;
							}
						}
					}
				}

				Vector3 lookCenter = _localBuildingWayPoints[0];

				int count = _localBuildingWayPoints.Count;
				for (int cur = 1; cur < count; ++cur)
				{
					lookCenter += _localBuildingWayPoints[cur];
				}
				// The look center is the average of the waypoints.
				_buildingLookCenter = lookCenter / count;
			}

			if (randomPosIndex)
			{
				// Random start waypoint, also remembered as where the flight from home ends.
				_curPosIndex = _buildStartPosIndex = UnityEngine.Random.Range(0, _localBuildingWayPoints.Count);
			}
		}

		private void CreateFlyingWayPoints(bool toHome = false)
		{
			// Home paths need no building list, flights to a target do.
			if (!toHome && _localBuildingWayPoints == null)
			{
				_localFlyingWayPoints = null;
				return;
			}

			if (_localFlyingWayPoints != null)
			{
				_localFlyingWayPoints.Clear();
			}
			else
			{
				_localFlyingWayPoints = new List<Vector3>(4);
			}

			Vector3 v0 = _modelTransform.position;
			// The world-space start is lifted to at least FlySmallHeight.
			v0.y = Mathf.Max(v0.y, FlySmallHeight);
			_localFlyingWayPoints.Add(v0);

			Vector3 v2;
			if (!toHome)
			{
				v2 = _localBuildingWayPoints[_buildStartPosIndex];
				_localFlyingWayPoints.Add(CreateMiddleWayPoint(_targetObject.transform, v0, v2));
				_localFlyingWayPoints.Add(v2);
			}
			else
			{
				// Home path: middle point, a point above the seat at local height 1.7, then the
				// seat itself.
				v2 = LocalHomePosition;
				v2.y = 1.7f;
				_localFlyingWayPoints.Add(CreateMiddleWayPoint(_homeTransform, v0, v2));
				_localFlyingWayPoints.Add(v2);
				_localFlyingWayPoints.Add(LocalHomePosition);
			}

			_curPosIndex = 0;
		}

		/// <summary>
		/// Example: start at local x 0 and end at x 10 gives x 7 at FlyHeight 4; a null transform
		/// returns the zero vector.
		/// </summary>
		private Vector3 CreateMiddleWayPoint(Transform t, Vector3 v0, Vector3 v2)
		{
			if (_localFlyingWayPoints == null || t == null)
				return new Vector3();

			Vector3 middle = Vector3.Lerp(t.InverseTransformPoint(v0), v2, 0.7f);
			middle.y = FlyHeight;

			return middle;
		}
		#endregion
	}
}
