/*
 * Drives one villager figure on a city navigation map. The constructor picks random walking and
 * flight speeds, creates one object per behaviour state plus a VillagerNavigator, and places the
 * figure through Reset. Each Update runs the navigator and then the current state. States change
 * only through the State setter, which calls OnExit and then OnEnter. The navigator and the states
 * share the public fields RotationToNextPos, RotationLeft, DistanceLeft, NextPosDelay and
 * NeedToRebuildPath, which the states read and count down. SelectBuilding and
 * CheckOnMovingIslandCondition keep a villager standing on a selected building moving along with
 * it.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.UserScenes;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class HumanComponent : IUpdatableComponent, IHumanComponent
    {
        /// <summary>
        /// Degrees per second. At 0.02 s per frame, RotateTowards turns the body at most 7.2
        /// degrees per frame.
        /// </summary>
        private const float AngularSpeed = 360;
        /// <summary>
        /// Movement speed at which the walk animation plays at normal rate. The animator
        /// coefficient divides the real speed by this value.
        /// </summary>
        private const float MoveAnimationSpeed = 0.4f;
        private readonly float _speed;
        private readonly float _speedAnimatorCoef;

        /// <summary>
        /// Used while JumpingOverWall. It takes priority over both flight and walking speed in
        /// CurrentSpeed.
        /// </summary>
        private const float JumpingSpeed = 3f;

        private const float FlightingAngularSpeed = 3600;
        private const float FlightingAnimationSpeed = 1f;
        private readonly float _flightingSpeed;
        private readonly float _flightingSpeedAnimatorCoef;

        public readonly Transform RootTransform;
        public readonly Transform VillagerTransform;

        private readonly Villager _villager;
        private readonly PeopleAnimation _manager;

        public readonly CityNavigationMap NavigationMap;

        public readonly HomeScene HomeScene;
        public Quaternion RotationToNextPos;
        public float RotationLeft;
        public float DistanceLeft;
        public float NextPosDelay;

        public bool NeedToRebuildPath;
        public bool NeedToReset;

        public bool JumpingOverWall;

        public FVector PreviousBuildingPos;
        public bool PlacingOnSelectedBuilding;
        public bool PathOnSelectedIsland;

        public readonly FInt Radius;

        private VillagerNavigator Navigator { get; set; }

        private bool _disabled;
        public bool MovingInsideBuilding;
        public readonly int Id;
        /// <summary>
        /// Counts updates since the last Reset. MoveState only precalculates a flight path once
        /// this exceeds 10.
        /// </summary>
        private int _ticked;

        private FVector? SelectedObjectPos => HomeScene?.SelectedObjectPosition;

        private float CurrentSpeed { get { return JumpingOverWall ? JumpingSpeed : (Flighting ? _flightingSpeed : _speed); } }
        private float CurrentAngularSpeed { get { return Flighting ? FlightingAngularSpeed : AngularSpeed; } }

        private bool Flighting { get { return _manager.Flighting; } }

        public HumanComponent(GameObject obj, PeopleAnimation manager, bool initOnTownhall, bool changeLook)
        {
            _villager = obj.GetComponentInChildren<Villager>();
            RootTransform = obj.transform;
            VillagerTransform = _villager.BodyRoot;

            if (_villager != null)
            {
                if (changeLook)
                {
                    Material heroMaterial, petMaterial;
                    Share.PrefabLinks.Creatures.GetHumanMaterials(out heroMaterial, out petMaterial);
                    _villager.SetLook(heroMaterial, petMaterial);
                }
            }

            _manager = manager;
            NavigationMap = _manager.Scene.NavigationMap;
            HomeScene = _manager.Scene as HomeScene;
            Radius = _manager.PeopleRadius;
            // Taken from a static counter shared by every instance and raised once per
            // construction. StartFlightingState uses it to stagger take-off.
            Id = _nextHumanId++;

            MoveState = new VillagerMoveState(this);
            RotateState = new VillagerRotateState(this);
            IdleState = new VillagerIdleState(this);
            StartFlightingState = new VillagerStartFlightingState(this);
            HideState = new VillagerHideState(this);

            // Example: a speed of 0.8 gives an animator coefficient of 0.8 / 0.4 = 2, so the walk
            // animation plays twice as fast.
            _speed = Random.Range(PeopleAnimation.SpeedRange.x, PeopleAnimation.SpeedRange.y);
            _speedAnimatorCoef = _speed / MoveAnimationSpeed;

            // The flight speed is additionally scaled by the map's FlightingSpeedCoef. The flight
            // animation reference speed is 1, so the coefficient equals the flight speed.
            _flightingSpeed = Random.Range(PeopleAnimation.FlightingSpeedRange.x, PeopleAnimation.FlightingSpeedRange.y) * NavigationMap.FlightingSpeedCoef;
            _flightingSpeedAnimatorCoef = _flightingSpeed / FlightingAnimationSpeed;

            // The navigator must exist before Reset, which calls into it.
            Navigator = new VillagerNavigator(this);

            Reset(initOnTownhall);
        }

        /// <summary>
        /// Places the villager and restarts navigation. With initOnTownhallCluster it tries a
        /// random position connected to the HQ entrance. If none is found, it falls back to any
        /// available position, as it does in the non-townhall case.
        /// </summary>
        public void Reset(bool initOnTownhallCluster = false)
        {
            UnityEngine.Vector3 pos;
            if (initOnTownhallCluster)
            {
                var enterencePos = NavigationMap.HqEnterencePos();
                var flip = false;
                if (!NavigationMap.TryGetRandomConnectedPosition(enterencePos, true, ref flip, out pos))
                {
                    if (Share.IsDebug)
                    {
                        Debug.LogWarningFormat("Connected pos to townhall was not found");
                    }
                    pos = NavigationMap.GetRandomAvailablePosition();
                }
            }
            else
            {
                pos = NavigationMap.GetRandomAvailablePosition();
            }
            // The root is always placed at height 0.1, whatever the map returned.
            pos.y = .1f;
            RootTransform.position = pos;
            _ticked = 0;
            Navigator.Reset();
            Navigator.CalcNextFinalPosition(false);
            // Random.Range with ints excludes the upper bound, so the facing is a whole degree
            // from 0 to 359.
            VillagerTransform.localRotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up);
            // Clearing Disabled also reactivates the GameObject hidden by HideState.
            Disabled = false;
            NeedToReset = false;
        }

        /// <summary>
        /// Setting this also toggles the root GameObject, so a disabled villager is hidden and
        /// Update skips it.
        /// </summary>
        public bool Disabled
        {
            get { return _disabled; }
            set
            {
                _disabled = value;
                RootTransform.gameObject.SetActive(!value);
            }
        }

        /// <summary>
        /// A pending reset uses up the whole frame. The navigator updates before the state, so the
        /// state sees this frame's navigation data.
        /// </summary>
        public void Update()
        {
            if (Disabled)
            {
                return;
            }
            if (NeedToReset)
            {
                Reset();
                return;
            }
            Navigator.Update();
            State.Update();
            _ticked++;
        }

        /// <summary>
        /// coversCurrent is true when the building contains the villager's model-space position.
        /// There are three cases: leaving a building it was placed on, reacting to a selectable
        /// building, or doing nothing (null, wall, trap or hidden Tesla).
        /// </summary>
        public void SelectBuilding(BelriNex.Model.User.Building building)
        {
            var coversCurrent = (building != null) && NavigationUtils.CityObjContainsPos(building, View.View2Model(RootTransform.position).ToVector());

            // The villager was standing on a building and the new selection no longer covers it.
            // It stops following the building, requests a new path, and is shifted by however far
            // its current city object moved since PreviousBuildingPos was stored.
            if (PlacingOnSelectedBuilding && !coversCurrent)
            {
                PlacingOnSelectedBuilding = false;
                NeedToRebuildPath = true;

                if (Navigator.CurrentCityObject!=null)
                {
                    var diff = Navigator.CurrentCityObject.Position - PreviousBuildingPos;

                    // The integer X and Y of the model offset map to world X and Z. Height is
                    // untouched.
                    var v = new UnityEngine.Vector3(diff.XInt, 0, diff.YInt);
                    RootTransform.position += v;
                }
            }
            else if (building != null && 
                building.Description.SpecialType != SpecialBuilding.Wall && 
                building.Description.SpecialType != SpecialBuilding.Trap &&
                !(building.Description.SpecialType == SpecialBuilding.TurretTesla && !_manager.Scene.TeslaVisibleOnStart()))
            {
                // NextBuildingTarget is read before deciding whether the selection affects the
                // current route.
                var nextObj = Navigator.NextBuildingTarget;

                if (coversCurrent)
                {
                    // PreviousBuildingPos is the reference from which later moves of this building
                    // are measured in CheckOnMovingIslandCondition.
                    PlacingOnSelectedBuilding = true;
                    PreviousBuildingPos = building.Position;

                    // If the villager was already heading to this building, only the local target
                    // is recomputed. Otherwise the whole path is flagged for rebuilding.
                    if (nextObj != null && building == nextObj)
                    {
                        Navigator.CalcNextLocalFinalPosition();
                    }
                    else
                    {
                        NeedToRebuildPath = true;
                    }
                }
                else if (Navigator.CurrentCityObject == building || Navigator.NextCityObject == building || (building == nextObj))
                {
                    Navigator.CalcNextFinalPosition(false);
                }
                else
                {
                    Navigator.OnSelectBuilding(building);
                }
            }
        }

        public void StartFlighting()
        {
            State = StartFlightingState;
        }

        private static int _nextHumanId;
        /// <summary>
        /// Static, so smoke starts are spaced across all villagers together with the manager's
        /// LastSmokeAnimStartTime.
        /// </summary>
        private static float _smokeAnimDelay;
        private const float SmokeAnimDelayCoef = 0.2f;

        private void RollSmokeAnimation()
        {
            // Example: duration 2, random 0.5 and PeopleNumCoef 1 give a delay of 0.5 * 2 * 0.2 =
            // 0.2 s before any villager may start smoke again.
            if (_villager.SmokeAnimationDuration > 0 && _smokeAnimDelay < (Time.time - _manager.LastSmokeAnimStartTime))
            {
                _villager.StartSmokeAnimation();
                _smokeAnimDelay = Random.value * _villager.SmokeAnimationDuration * SmokeAnimDelayCoef * _manager.PeopleNumCoef;
                _manager.LastSmokeAnimStartTime = Time.time;
            }
        }

        /// <summary>
        /// After this, the next constructed villager gets Id 0 again.
        /// </summary>
        public static void ResetIds()
        {
            _nextHumanId = 0;
        }

        /// <summary>
        /// OnEnter and OnExit are called by the State setter. Update is called from
        /// HumanComponent.Update each frame while the villager is enabled and not resetting.
        /// </summary>
        public abstract class VillagerState
        {
            protected HumanComponent Human;

            public abstract void OnEnter();
            public abstract void Update();
            public abstract void OnExit();

            protected VillagerState(HumanComponent human)
            {
                Human = human;
            }

            /// <summary>
            /// Returns true only when the villager is placed on the selected building and the
            /// scene's selected position differs from PreviousBuildingPos. In that case the
            /// villager is moved by the same delta, and either the local target is recomputed or
            /// the existing path is shifted. Callers then skip their normal step for that frame.
            /// </summary>
            protected bool CheckOnMovingIslandCondition()
            {
                if (Human.PlacingOnSelectedBuilding)
                {
                    var posOpt = Human.SelectedObjectPos;

                    if (posOpt != null)
                    {
                        var pos = posOpt.Value;

                        if (pos != Human.PreviousBuildingPos)
                        {
                            FVector fixedPos = pos;
                            var diff = fixedPos - Human.PreviousBuildingPos;
                            var vPos = new UnityEngine.Vector3(diff.XInt, 0, diff.YInt);
                            Human.RootTransform.position += vPos;
                            if (!Human.PathOnSelectedIsland)
                            {
                                Human.Navigator.CalcNextLocalFinalPosition();
                            }
                            else
                            {
                                Human.Navigator.ShiftPath(vPos);
                            }
                            Human.PreviousBuildingPos = fixedPos;
                            return true;
                        }
                    }
                }
                return false;
            }
        } 

        public readonly VillagerRotateState RotateState;
        public class VillagerRotateState : VillagerState
        {
            public VillagerRotateState(HumanComponent human) : base(human) {}

            public override void OnEnter() 
            {
                if (Human._villager != null)
                {
                    Human._villager.StartAnimation(Villager.AnimationMode.Idle);
                }
            }

            public override void Update()
            {
                if (CheckOnMovingIslandCondition())
                {
                    return;
                }
                // RotationLeft is reduced by the full step even if RotateTowards reached the
                // target sooner. Example: 90 degrees left at 7.2 per frame takes 13 frames.
                var rot = Human.CurrentAngularSpeed*Time.deltaTime;
                Human.VillagerTransform.rotation = Quaternion.RotateTowards(Human.VillagerTransform.rotation,
                    Human.RotationToNextPos, rot);
                Human.RotationLeft -= rot;

                if (Human.RotationLeft <= 0)
                {
                    // Once turned, a pending rebuild recomputes the destination instead of
                    // starting to walk.
                    if (Human.NeedToRebuildPath)
                    {
                        Human.Navigator.CalcNextFinalPosition(false);
                    }
                    else
                    {
                        Human.State = Human.MoveState;
                    }
                }
            }

            public override void OnExit() { }
        }

        public readonly VillagerMoveState MoveState;
        public class VillagerMoveState : VillagerState
        {
            public VillagerMoveState(HumanComponent human) : base(human) {}

            public override void OnEnter() 
            {
                if (Human._villager != null)
                {
                    if (Human.Flighting)
                    {
                        Human._villager.StartAnimation(Villager.AnimationMode.Run, Human._flightingSpeedAnimatorCoef);
                    }
                    else
                    {
                        Human._villager.StartAnimation(Villager.AnimationMode.Walk, Human._speedAnimatorCoef);
                    }
                    Human.RollSmokeAnimation();

                    // A flight path is only precalculated when flight is allowed, the villager is
                    // not already flying, and more than 10 updates have passed since Reset.
                    if (Human._manager.CanFlight && !Human.Flighting && Human._ticked>10)
                    {
                        Human.Navigator.PrecalcFlightPath();
                    }
                }
            }

            public override void Update()
            {
                if (CheckOnMovingIslandCondition())
                {
                    return;
                }

                var dist = Human.CurrentSpeed * Time.deltaTime;
                // Includes the body's local offset, so the current height during a jump or flight
                // is part of the distance.
                var currentPos = Human.RootTransform.position + Human.VillagerTransform.localPosition;
                var pathPoint = Human.Navigator.CurrentPathPoint;
                var nextPos = Vector3.MoveTowards(currentPos, pathPoint, dist);

                // For a raised path point, the height is carried by the body's local position and
                // the root is kept at y 0. When heading back down, a raised body is snapped to the
                // root.
                if (pathPoint.y > 0.1f)
                {
                    Human.VillagerTransform.localPosition = new Vector3(0, nextPos.y, 0);
                    nextPos.y = 0;
                }
                else if (currentPos.y > 0f)
                {
                    Human.VillagerTransform.localPosition = Vector3.zero;
                }

                Human.RootTransform.position = nextPos;
                // Like rotation, the full step is subtracted even when MoveTowards stopped short.
                Human.DistanceLeft -= dist;

                // On arrival: with no rebuild pending, the next path point is taken. A pending
                // rebuild while flying hides the villager. Otherwise it goes idle.
                if (Human.DistanceLeft <= 0)
                {
                    if (!Human.NeedToRebuildPath)
                    {
                        Human.Navigator.CalcNextPosition();
                    }
                    else if (Human.Flighting)
                    {
                        Human.State = Human.HideState;
                    }
                    else
                    {
                        Human.State = Human.IdleState;
                    }
                }
            }

            public override void OnExit() {}
        }

        public readonly VillagerIdleState IdleState;
        public class VillagerIdleState : VillagerState
        {
            /// <summary>
            /// 3% chance per idle entry to play an expression, only when the wait is longer than 1
            /// s.
            /// </summary>
            private const float ExpressionProb = 0.03f;
            private const float MinTimeForExpression = 1.0f;
            private float _expressionTime = float.MinValue;

            public VillagerIdleState(HumanComponent human) : base(human) {}

            public override void OnEnter() 
            {
                if (Human._villager != null)
                {
                    if (Human.MovingInsideBuilding)
                    {
                        // Inside a building the figure is hidden for the whole idle period. OnExit
                        // shows it again. The early return skips the expression roll.
                        Human.RootTransform.gameObject.SetActive(false);
                        return;
                    }
                    Human._villager.StartAnimation(Villager.AnimationMode.Idle);
                }

                // Example: with NextPosDelay 4, a successful roll picks a threshold between 1 and
                // 4, say 2.5. The expression plays when the remaining delay drops below 2.5, after
                // about 1.5 s.
                if ((MinTimeForExpression < Human.NextPosDelay) && (Random.value < ExpressionProb))
                {
                    _expressionTime = Random.Range(MinTimeForExpression, Human.NextPosDelay);
                }
                else
                {
                    _expressionTime = float.MinValue;
                }
            }

            public override void Update()
            {
                // The wait keeps counting down even in frames where the villager is shifted with a
                // moving building.
                Human.NextPosDelay -= Time.deltaTime;

                if (CheckOnMovingIslandCondition())
                {
                    return;
                }

                if (Human.NextPosDelay < _expressionTime)
                {
                    if (Human._villager != null)
                    {
                        Human._villager.StartAnimation(Villager.AnimationMode.Express);
                    }
                    _expressionTime = float.MinValue;
                }

                // When the wait ends, the villager picks a local target if it stands on a building
                // the home scene still has selected, or otherwise a new final position. It then
                // turns toward it.
                if (Human.NextPosDelay <= 0)
                {
                    if (Human.PlacingOnSelectedBuilding)
                    {
                        if (Human.SelectedObjectPos.HasValue && Human.HomeScene!=null)
                        {
                            Human.Navigator.CalcNextLocalFinalPosition();
                        }
                        else
                        {
                            Human.Navigator.CalcNextFinalPosition(false);
                        }
                    }
                    else
                    {
                        Human.Navigator.CalcNextFinalPosition(false);
                    }
                    Human.State = Human.RotateState;
                }
            }

            public override void OnExit()
            {
                Human.RootTransform.gameObject.SetActive(true);
            }
        }

        public readonly VillagerStartFlightingState StartFlightingState;
        public class VillagerStartFlightingState : VillagerState
        {
            private readonly int _startSkipUpdates;
            private int _skipUpdates;

            public VillagerStartFlightingState(HumanComponent human) : base(human)
            {
                // Integer division staggers take-off by Id. Id 0 waits 5 updates and Id 7 waits 7
                // / 3 + 5 = 7.
                _startSkipUpdates = Human.Id / 3 + 5;
            }

            public override void OnEnter()
            {
                if (Human._villager != null)
                {
                    Human._villager.StartAnimation(Villager.AnimationMode.Idle);
                }
                _skipUpdates = _startSkipUpdates;
            }

            public override void Update()
            {
                // Post-decrement: starting from 5, the check sees 5, 4, 3, 2, 1, 0, so the flight
                // destination is first computed on the sixth update. It is then called on every
                // later update while this state stays current.
                if (_skipUpdates-- <= 0)
                {
                    Human.Navigator.CalcNextFinalPosition(true);
                }
            }

            public override void OnExit() { }
        }

        public readonly VillagerHideState HideState;
        public class VillagerHideState : VillagerState
        {
            public VillagerHideState(HumanComponent human) : base(human) {}

            public override void OnEnter()
            {
                // Only Reset clears this, so a hidden flier stays inactive until reset.
                Human.Disabled = true;
            }

            public override void Update() {}

            public override void OnExit() { }
        }

        private VillagerState _state;
        /// <summary>
        /// Assigning the current state again does nothing, so OnEnter is not rerun. Otherwise the
        /// old state's OnExit runs before the new state's OnEnter. Null is accepted and skips both
        /// calls.
        /// </summary>
        public VillagerState State
        {
            private get { return _state; }
            set
            {
                if (_state == value)
                {
                    return;
                }

                if (_state != null)
                {
                    _state.OnExit();
                }

                _state = value;

                if (_state != null)
                {
                    _state.OnEnter();
                }
            }
        }
    }
}
