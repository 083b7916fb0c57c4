/*
 * Keeps a hero's model parked on its hero-place building in the home scene. The constructor picks
 * the unit config from the hero's name and level. It then collects the model's propellers, engine
 * audio and particle systems and switches all of them off. Update re-runs the placement each
 * frame. It looks up the hero place's 3D model until one exists, then moves the hero only when
 * that model's position has changed, using the config's ground height and a fixed yaw.
 */
using UnityEngine;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using Unity.Utils.Animations;
using BelriNex.Unity.Game.Audio;

namespace BelriNex.Unity.Game.Components.Home
{
    public class HeroHomeComponent : IUpdatableComponent
    {
        private Transform _heroPlaceTransform;
        private readonly HeroPlaceBuilding _heroPlace;
        private readonly Transform _modelTransform;
        private readonly UnitsHomeAnimation _unitsHomeAnimation;
        private readonly ConfigGraphics.BattleUnitConfig _config;
        private IRotateBehaviour[] _propellers;
        private ParticleSystem[] _effects;

        private Vector3 _lastHeroPlaceTransformPosition = Vector3.zero;
        private AudioUnitEngine _engine;

        public HeroHomeComponent(GameObject obj, HeroPlaceBuilding heroPlace, UnitsHomeAnimation unitsAnimation)
        {
            _modelTransform = obj.transform;
            _heroPlace = heroPlace;
            _unitsHomeAnimation = unitsAnimation;
            // The config is read once, for the hero unit and level current at construction.
            _config = ConfigGraphics.GetUnitConfig(heroPlace.HeroUnit(Share.User.Config).Name, heroPlace.HeroLevel);
            ParseEffectsComponents();
            DisableEffects();
            UpdatePositionAndRotation();
        }

        public void Update()
        {
            UpdatePositionAndRotation();
        }

        private void DisableEffects()
        {
            if (_propellers != null)
            {
                for (var i = 0; i < _propellers.Length; i++)
                {
                    _propellers[i].enabled = false;
                }
            }

            if (_engine != null)
            {
                _engine.Pause = true;
            }

            if (_effects != null)
            {
                for (var i = 0; i < _effects.Length; i++)
                {
                    ParticleSystem particle = _effects[i];
                    // Particle systems are switched off by deactivating their GameObjects rather
                    // than by stopping them.
                    particle.gameObject.SetActive(false);
                }
            }
        }

        private void ParseEffectsComponents()
        {
            // Propellers are first set to rotate even when not visible, and DisableEffects then
            // turns them off. DisableEffects must run after this method so that these arrays are
            // filled.
            _propellers = _modelTransform.GetComponentsInChildren<IRotateBehaviour>();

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

            _engine = _modelTransform.GetComponentInChildren<AudioUnitEngine>();
            _effects = _modelTransform.GetComponentsInChildren<ParticleSystem>();
        }

        private void UpdatePositionAndRotation()
        {
            // The hero place's model may not exist yet, so the lookup is retried on every call
            // until it succeeds. Until then the hero is left where it is.
            if (_heroPlaceTransform == null)
            {
                InitHeroPlaceTransform();
            }

            if (_heroPlaceTransform == null)
            {
                return;
            }
            // Comparing with the last seen position avoids rewriting the transform every frame,
            // while still following the hero place when its model moves.
            if (_lastHeroPlaceTransformPosition != _heroPlaceTransform.position)
            {
                _lastHeroPlaceTransformPosition = _heroPlaceTransform.position;
                _modelTransform.position = SetHeight(_lastHeroPlaceTransformPosition);
                // A fixed yaw of -135 degrees about the up axis, the same angle that ground units
                // use when parked at a camp.
                _modelTransform.localRotation = Quaternion.AngleAxis(-135, Vector3.up);
            }
        }

        private Vector3 SetHeight(Vector3 pos)
        {
            // y-координата для лежания юнита на земле
            pos.y = _config.CampParkingY;

            return pos;
        }

        private void InitHeroPlaceTransform()
        {
            GameObject heroPlaceModel = _unitsHomeAnimation.Get3DObjectModel(_heroPlace);
            if (heroPlaceModel != null)
            {
                _heroPlaceTransform = heroPlaceModel.transform;
            }
        }
    }
}
