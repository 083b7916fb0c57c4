/*
 * Drives a unit's 3D model in the home scene through a current HomeUnitState: born, parked, fly or
 * move-over. Per-frame Update and the unit model's camp and parking events are forwarded to that
 * state. The component also gives states their helpers: spawn and parking positions, heights with
 * a sinusoidal bob, wiggle, bank and pitch rotations, and turning and moving at configured speeds.
 * After the state stops moving and a delay passes, the model is swapped for a fake prefab, and
 * ground units leave the update list. When movement starts again, the real prefab comes back.
 * Destroy removes the event handlers added in the constructor.
 */
using System.Linq;
using UnityEngine;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using Unity.Utils.Animations;

namespace BelriNex.Unity.Game.Components.Home
{
    public class HomeUnitPositionAndRotationComponent : IUpdatableComponent, IDestroyableComponent
    {
        protected const float WiggleSpeed = 1f;

        private readonly ConfigGraphics.BattleUnitConfig _config;
        private readonly float _flyHeight; 
        private readonly bool _haveRotateWiggle;
        private readonly bool _haveRotateBank;
        private readonly bool _haveRotatePitch;

        private float _wiggleTime;
        private readonly UnitsHomeAnimation _unitsHomeAnimation;
        private Transform _campTransform;
        private CampBuilding _lastCampBuilding;
        private IRotateBehaviour[] _propellers;
        private Animator _animator;
        private AudioUnitEngine _engine;
        private ParticleSystem[] _effects;

        /// <summary>
        /// Public so that state classes can switch between them through State.
        /// </summary>
        public HomeUnitState BornState;
        public HomeUnitState ParkedState;
        public HomeUnitState FlyState;
        public HomeUnitState MoveOverState;

        private HomeUnitState _state;

        private readonly bool _hasIdleAnimation;
        private readonly GameObject _modelPrefab;
        private GameObject _fakePrefab;

        /// <summary>
        /// Starts true, so a unit whose first state is not moving takes the stop branch on its
        /// first Update.
        /// </summary>
        private bool _movedLastTime = true;
        private const float StartIdleAnimationTime = 0.2f;
        private const float EndIdleAnimationTime = 2f;
        private float _finishIdleAnimationTime;

        private bool _fake;
        private bool _addedToUpdate;

        private bool _effectsEnabled = true;
        private bool _effectsInited;

        public bool IsFlying { get; private set; }

        public Transform ModelTransform { get; private set; }

        public UnitAtHome UnitModel { get; private set; }

        public Transform CampTransform
        {
            get
            {
                // The transform is cached per camp object and looked up again only when
                // UnitModel.Camp changes. It is null when there is no camp or no camp model was
                // found.
                if (UnitModel.Camp != _lastCampBuilding)
                {
                    _lastCampBuilding = UnitModel.Camp;
                    _campTransform = _lastCampBuilding != null ? GetCamp3DTransform() : null;
                }
                return _campTransform;
            }
        }

        public ProducerBuilding Producer { get; private set; }

        public float ModelSpeed { get; private set; }

        public HomeUnitPositionAndRotationComponent(GameObject obj, GameObject prefab,
            UnitAtHome unitModel, UnitsHomeAnimation unitsAnimation)
        {
            // Runs first because the _hasIdleAnimation check below needs the _animator it sets.
            OnModelChanged(obj);
            // Idle is used only when the controller has a clip named Idle and the animator has a
            // parameter named Idle.
            _hasIdleAnimation = _animator != null && _animator.runtimeAnimatorController.animationClips.Any(t => t.name == "Idle") &&
                                _animator.parameters.Any(p => p.name == "Idle");

            UnitModel = unitModel;
            ModelSpeed = UnitModel.Description.ModelSpeed.ToFloat();
            _modelPrefab = prefab;

            _config = ConfigGraphics.GetUnitConfig(UnitModel.Description.Name, UnitModel.Level);
            _unitsHomeAnimation = unitsAnimation;
            _wiggleTime = Random.value * 2 * Mathf.PI;
            // These flags are computed up front, so the Add*Rotation helpers do nothing when the
            // matching config values are zero.
            _haveRotateWiggle = ! (_config.WiggleRotX.Equals(0) && _config.WiggleRotZ.Equals(0));
            _haveRotateBank = ! _config.Bank.Equals(0);
            _haveRotatePitch = ! _config.JetMaxPitchAngle.Equals(0);

            IsFlying = UnitModel.ParkingType == ConfigGraphics.UnitParkingType.AirBig ||
                       UnitModel.ParkingType == ConfigGraphics.UnitParkingType.AirSmall;
       
            // Flying units hover at the unit's parking height. Ground units get a random
            // MinY..MaxY height plus 0.94.
            _flyHeight = IsFlying
                ? UnitModel.ParkingHeight
                : Random.Range(_config.MinY, _config.MaxY) + 0.94f;

            Producer = UnitModel.Producer;

            unitModel.OnCampChanged += OnCampChanged;
            unitModel.OnCampLocalPositionChanged += OnCampLocalPositionChanged;
            unitModel.OnCamp3DModelPositionChanged += OnCamp3DModelPositionChanged;
            unitModel.OnCampConstructionChanged += OnCampConstructionChanged;
            unitModel.OnParked += OnParked;

            _unitsHomeAnimation.OnSceneActivated += OnSceneActivated;

            // The states are built after UnitModel is set, because the base HomeUnitState
            // constructor reads it.
            BornState = new HomeUnitStateBorn(this);
            ParkedState = new HomeUnitStateParked(this);
            FlyState = new HomeUnitStateFly(this);
            MoveOverState = new HomeUnitStateMoveOver(this);

            // Set last because the setter calls OnEnter, and the born state immediately reads
            // spawn positions, the producer and the update list.
            State = BornState;
        }

        /// <summary>
        /// A unit can enter fake mode before any fake prefab has loaded; in that case ChangeModel
        /// only set the flag, so the swap happens here when the prefab arrives.
        /// </summary>
        public void OnFakePrefabLoaded(string prefabName, Object prefab)
        {
            _fakePrefab = prefab as GameObject;

            if (_fake)
            {
                ChangeModel(_fakePrefab, true);
            } 
        }

        /// <summary>
        /// Gathers the propellers, animator, engine audio and particles from the new model again,
        /// and lets its propellers rotate even when not visible.
        /// </summary>
        private void OnModelChanged(GameObject obj)
        {
            ModelTransform = obj.transform;
            _propellers = obj.GetComponentsInChildren<IRotateBehaviour>();

            if (_propellers != null)
            {
                foreach (IRotateBehaviour t in _propellers)
                {
                    IRotateWhenVisibleBehaviour whenVisibleBehaviour = t as IRotateWhenVisibleBehaviour;

                    if (whenVisibleBehaviour != null)
                    {
                        whenVisibleBehaviour.RotateOnlyWhenVisible = false;
                    }
                }
            }

            _animator = obj.GetComponentInChildren<Animator>();
            _engine = obj.GetComponentInChildren<AudioUnitEngine>();
            _effects = obj.GetComponentsInChildren<ParticleSystem>();
        }

        private void ResetPropellersRotation()
        {
            // Only propellers that can be limited are turned back to angle 0; the others are left
            // as they are.
            for (int i = 0; i < _propellers.Length; i++)
            {
                ILimitableRotateBehaviour rotate = _propellers[i] as ILimitableRotateBehaviour;
                if (rotate != null)
                    rotate.RotateToAngle(0);
            }
        }

        public void Update()
        {
            _wiggleTime += Time.deltaTime;
            State.Update();

            bool m = State.Moving;
            if (m != _movedLastTime)
            {
                // Moving again: the real prefab returns and the Idle clip is played, while the
                // Idle parameter is cleared just below.
                if (m)
                {
                    ChangeModel(_modelPrefab, false);
                    if (_hasIdleAnimation)
                        _animator.Play("Idle");
                }
                else
                {
                    ResetPropellersRotation();
                }
                if (_hasIdleAnimation)
                    _animator.SetBool("Idle", !m);
                
                // After a start the check waits 0.2 s, and after a stop it waits 2 s. For example,
                // a stop at t=5 keeps the real model until t=7.
                _finishIdleAnimationTime = Time.time + (m ? StartIdleAnimationTime : EndIdleAnimationTime);
                _movedLastTime = m;
            }

            if (Time.time < _finishIdleAnimationTime)
                return;

            // When the wait ends, a stopped unit swaps to the fake prefab once. Ground units also
            // leave the update list. Flying units stay in it, so their state keeps getting Update.
            if (!m)
            {
                if (!_fake)
                {
                    ChangeModel(_fakePrefab, true);

                    ResetPropellersRotation();

                    if (!IsFlying)
                    {
                        RemoveFromUpdateList();
                    }
                }
            }
        }

        /// <summary>
        /// World position and rotation are copied across the swap, so the new model appears where
        /// the old one was. With a null prefab only the fake flag changes.
        /// </summary>
        private void ChangeModel(GameObject prefab, bool fake)
        {
            if (prefab != null)
            {
                Vector3 p = ModelTransform.position;
                Quaternion q = ModelTransform.rotation;
                GameObject obj = UnitModel.ChangeSource(prefab);
                OnModelChanged(obj);
                ModelTransform.position = p;
                ModelTransform.rotation = q;
            }
            _fake = fake;
        }

        public void AddToUpdateList()
        {
            // The _addedToUpdate guard means repeated calls register the component only once.
            if (!_addedToUpdate)
            {
                _unitsHomeAnimation.AddToUpdate(this);
                _addedToUpdate = true;
            }
        }

        public void RemoveFromUpdateList()
        {
            if (_addedToUpdate)
            {
                _unitsHomeAnimation.RemoveFromUpdate(this);
                _addedToUpdate = false;
            }
        }

        /// <summary>
        /// Assigning State calls the old state's OnExit, then the new one's OnEnter. Because _state
        /// is assigned before OnEnter, a state that sets State again inside OnEnter wins, and the
        /// outer assignment does not overwrite it.
        /// </summary>
        public HomeUnitState State
        {
            get { return _state; }
            set
            {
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

        public Vector3 CampParkingPosition
        {
            get
            {
                // The parking height is applied in the camp's local space before TransformPoint.
                // Without a camp transform, (-1, -1, -1) is returned.
                return CampTransform != null ? CampTransform.TransformPoint(SetUnitParkingHeight(UnitModel.CampLocalPosition)) : new Vector3(-1, -1, -1);
            }
        }

        public Quaternion CampParkingRotation
        {
            get
            {
                // About the up axis, AirBig units face 270 degrees, other flying units 225 and
                // ground units -135.
                float r = IsFlying
                    ? (UnitModel.ParkingType == ConfigGraphics.UnitParkingType.AirBig ? 270f : 225f)
                    : -135f;
                return Quaternion.AngleAxis(r, Vector3.up);
            }
        }

        public Vector3 FreeSpawnPosition
        {
            get { return SetUnitFlyingHeight(_unitsHomeAnimation.GetUnitFreeSpawnPosition()); }
        }

        public Vector3 ProducerSpawnPosition // производительная прилетает строго со своих координат
        {
            get
            {
                GameObject buildingModel = _unitsHomeAnimation.Get3DObjectModel(Producer);
                // Falls back to a free spawn point when the producer's 3D model is not available.
                if (buildingModel == null)
                    return FreeSpawnPosition;
                Vector3 pos = buildingModel.transform.position;
                if (IsFlying)
                {
                    pos.x += Random.Range(-0.4f, 0.4f); // немного разбросаем 
                    pos.z += Random.Range(-0.4f, 0.4f);
                    pos = SetUnitFlyingHeight(pos);
                }
                else
                {
                    // Ground units start 1 unit toward -z from the producer, with a small x
                    // jitter, at y 0.2.
                    pos.z -= 1f;
                    pos.x += Random.Range(-0.1f, 0.1f); // немного разбросаем
                    pos.y = 0.2f;
                }
                return pos;
            }
        }

        public Vector3 SpawnPosition
        {
            get { return Producer != null ? ProducerSpawnPosition : FreeSpawnPosition; }
        }

        public bool EffectsEnabled
        {
            get { return _effectsEnabled; }
            set
            {
                // The first assignment always applies, even when it equals the current value, so
                // particles and engine audio are brought into line at least once.
                if (_effectsEnabled != value || !_effectsInited)
                {
                    _effectsEnabled = value;
                    _effectsInited = true;
                    UpdateParticleEffectsActivity();

                    if (_engine != null)
                    {
                        _engine.Pause = !_effectsEnabled;
                    }
                }
            }
        }

        public void UpdateParticleEffectsActivity()
        {
            if (_effects == null)
                return;

            for (var i = 0; i < _effects.Length; i++)
            {
                ParticleSystem particle = _effects[i];
                if (_effectsEnabled)
                {
                    if (!particle.isPlaying)
                    {
                        // Play(true) also starts child systems. Systems already in the wanted
                        // state are left alone.
                        particle.Play(true);
                    }
                }
                else
                {
                    if (particle.isPlaying)
                    {
                        particle.Stop();
                    }
                }
            }
        }

        public void SetModelActive(bool value)
        {
            GameObject modelObj = ModelTransform.gameObject;
            if (value && !modelObj.activeSelf)
            {
                modelObj.SetActive(true);
            }
            else if (!value && modelObj.activeSelf)
            {
                modelObj.SetActive(false);
            }
        }

        /// <summary>
        /// Uses the unit's ParkingHeight, and only flying units add the bob. For example, height 2
        /// with WiggleHeight 0.1 gives 1.9 to 2.1.
        /// </summary>
        public Vector3 SetUnitParkingHeight(Vector3 pos)
        {
            if (IsFlying)
            {
                pos.y = UnitModel.ParkingHeight + _config.WiggleHeight * Mathf.Sin(_wiggleTime * WiggleSpeed);
            }
            else
            {
                pos.y = UnitModel.ParkingHeight;
            }

            return pos;
        }

        /// <summary>
        /// Uses the _flyHeight chosen in the constructor; ground units get it with no bob.
        /// </summary>
        public Vector3 SetUnitFlyingHeight(Vector3 pos)
        {
            // y-координата для летающего юнита
            if (IsFlying)
            {
                pos.y = _flyHeight + _config.WiggleHeight * Mathf.Sin(_wiggleTime * WiggleSpeed);
            }
            else // y-координата для лежащего юнита 
            {
                pos.y = _flyHeight;
            }

            return pos;
        }

        public Quaternion AddWiggleRotation(Quaternion r)
        {
            if (_haveRotateWiggle)
            {
                r *= Quaternion.Euler(_config.WiggleRotX * Mathf.Sin(_wiggleTime * WiggleSpeed * 0.9f), 0,
                    _config.WiggleRotZ * Mathf.Sin(_wiggleTime * WiggleSpeed * 1.1f));
            }
            return r;
        }

        public Quaternion AddBankRotation(Quaternion r)
        {
            if (_haveRotateBank)
            {
                // Example: a target yaw of 100 against a current yaw of 90 gives +10, which adds a
                // roll of -Bank. Differences within ±4 degrees add no roll.
                Vector3 eulerAngles = r.eulerAngles;
                float deltaAngles = eulerAngles.y - ModelTransform.rotation.eulerAngles.y;

                if (deltaAngles > 4f)
                {
                    r *= Quaternion.Euler(0, 0, -_config.Bank);
                }
                else if (deltaAngles < -4f)
                {
                    r *= Quaternion.Euler(0, 0, _config.Bank);
                }
            }
            return r;
        }

        public Quaternion AddPitchRotation(Quaternion r)
        {
            if (_haveRotatePitch)
            {
                // Adds a constant pitch of JetMaxPitchAngle about the local x axis.
                r *= Quaternion.Euler(_config.JetMaxPitchAngle, 0, 0);
            }
            return r;
        }

        public Quaternion RotateTowards(Quaternion from, Quaternion to, float speedCoeff = 1f)
        {
            return Quaternion.RotateTowards(from, to, _config.RotateSpeed * speedCoeff * Time.deltaTime);
        }

        public Quaternion RotateTowards(Quaternion from, Quaternion to, out float rotationAngle, float speedCoeff = 1f)
        {
            // rotationAngle reports the largest step allowed this frame, not the angle actually
            // turned.
            rotationAngle = _config.RotateSpeed * speedCoeff * Time.deltaTime;
            return Quaternion.RotateTowards(from, to, rotationAngle);
        }

        public void MoveTowards(Vector3 position, float speedCoeff = 1f)
        {
            // Moves at ModelSpeed units per second, scaled by speedCoeff, without passing the
            // target.
            ModelTransform.position = Vector3.MoveTowards(
                ModelTransform.position, position, ModelSpeed * speedCoeff * Time.deltaTime);
        }

        private Transform GetCamp3DTransform()
        {
            GameObject campModel = _unitsHomeAnimation.Get3DObjectModel(UnitModel.Camp);
            return campModel != null ? campModel.transform : null;
        }

        public ICityObject GetCityObjectOverPoint(Vector3 point)
        {
            return _unitsHomeAnimation.GetCityObjectOverPoint(point);
        }

        /// <summary>
        /// Also removes the component from the update list directly, without checking
        /// _addedToUpdate.
        /// </summary>
        public void Destroy()
        {
            UnitModel.OnCampChanged -= OnCampChanged;
            UnitModel.OnCampLocalPositionChanged -= OnCampLocalPositionChanged;
            UnitModel.OnCamp3DModelPositionChanged -= OnCamp3DModelPositionChanged;
            UnitModel.OnCampConstructionChanged -= OnCampConstructionChanged;
            UnitModel.OnParked -= OnParked;
            _unitsHomeAnimation.OnSceneActivated -= OnSceneActivated;

            _unitsHomeAnimation.RemoveFromUpdate(this);
        }

        #region Events from Camp

        void OnSceneActivated(float inactiveTime = 0)
        {
            // Particle activity is applied again before the state is told how long the scene was
            // inactive.
            UpdateParticleEffectsActivity();
            _state.OnSceneActivated(inactiveTime);
        }

        private void OnCampConstructionChanged()
        {
            _state.OnCampConstructionChanged();
        }

        private void OnParked()
        {
            State = ParkedState;
        }

        private void OnCamp3DModelPositionChanged()
        {
            // The camp model may not have existed the last time CampTransform was read, so it is
            // fetched here before the event is forwarded.
            if (_campTransform == null)
            {
                _campTransform = GetCamp3DTransform();
            }

            _state.OnCamp3DModelPositionChanged();
        }

        private void OnCampLocalPositionChanged()
        {
            _state.OnCampLocalPositionChanged();
        }

        private void OnCampChanged()
        {
            _state.OnCampChanged();
        }

        #endregion

    }
}
