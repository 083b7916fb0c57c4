/*
 * Shows a boost effect at a building's model while the building's boost end time is after its Now.
 * The effect is instantiated once under the given parent, re-enabled when needed and moved to
 * follow the model's world position. When the boost ends or the model is gone, the effect is
 * deactivated rather than destroyed, and Destroy removes it for good.
 */
using UnityEngine;
using Unity.Utils;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BuildingBoostEffectComponent : IUpdatableComponent, IDestroyableComponent
    {
        private readonly Building _building;
        private readonly GameObject _model;
        private readonly Transform _parent;
        private readonly GameObject _effectPrefab;

        private GameObject _effect;
        private Vector3 _lastPosition;

        public BuildingBoostEffectComponent(Building building, GameObject model, Transform parent, GameObject effectPrefab)
        {
            _building = building;
            _model = model;
            _parent = parent;
            _effectPrefab = effectPrefab;
        }

        public void Update()
        {
            // Unity's overloaded == also treats a destroyed model as null, so a removed model
            // counts as a stopped boost.
            var boostStopped = ((IBoostable)_building).BoostStop <= _building.Now || _model == null;

            if (! boostStopped)
            {
                if (_effect == null)
                {
                    _effect = GameObject.Instantiate(_effectPrefab);
                    _effect.transform.SetParent(_parent, false);
                }
                else if (! _effect.activeSelf)
                {
                    _effect.SetActive(true);
                }

                // The effect is moved only when the model's position has changed since the last
                // frame.
                if (_lastPosition != _model.transform.position)
                {
                    _lastPosition = _model.transform.position;
                    _effect.transform.position = _lastPosition;
                }
            }
            else if (_effect != null && _effect.activeSelf)
            {
                _effect.SetActive(false);
            }
        }

        public void Destroy()
        {
            if (_effect != null)
            {
                GameObject.Destroy(_effect);
                // Clearing the field lets a later Update create a fresh instance.
                _effect = null;
            }
        }
    }
}
