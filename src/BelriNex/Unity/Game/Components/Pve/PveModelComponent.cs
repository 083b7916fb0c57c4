/*
 * Owns one instantiated model placed at the centre of a map cell under a given parent. The model
 * can be shown or hidden instantly, or with a scale animation driven by Update. Setting Prefab
 * replaces the model. OnAssetLoaded feeds that setter from an asset load and falls back to
 * UndefinedAssetPrefab when the asset is not a GameObject.
 */
using Common.Geometry;
using BelriNex.Model.Pve;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveModelComponent : IDestroyableComponent, IUpdatableComponent
    {
        public GameObject UndefinedAssetPrefab;

        /// <summary>
        /// Shared across instances and cycling from 0 to 3, so successive models get rotations of
        /// 0, 90, 180 and 270 degrees around Y.
        /// </summary>
        private static int _randomRotate;
        private readonly Quaternion _rotation;
        private readonly Transform _parent;
        private GameObject _prefab;
        private MoverTransform _anim;
        private bool _lastHide;

        public PveModelComponent(Vector position, Transform parent)
        {
            _parent = parent;
            Position = position;
            _rotation = Quaternion.Euler(0, 90 * _randomRotate, 0);
            if (++_randomRotate > 3) _randomRotate = 0;
        }

        public Vector Position { get; private set; }
        public GameObject Model { get; private set; }

        public GameObject Prefab
        {
            get
            {
                return _prefab;
            }
            set
            {
                if (value != _prefab)
                {
                    // Destroy clears the old model and animation before the new model is created;
                    // assigning null just removes the model.
                    Destroy();
                    _prefab = value;
                    if (_prefab != null)
                    {
                        Model = Object.Instantiate(_prefab);
                        Model.transform.SetParent(_parent, false);
                        UpdatePosition();
                    }
                }
            }
        }

        public void AnimateScale(bool hide, float duration = 0, float pause = 0)
        {
            var model = Model;
            // _lastHide starts false, so asking to show a model that was never hidden does
            // nothing. Repeated requests for the same state are ignored as well.
            if (model == null || _lastHide == hide) return;
            _lastHide = hide;
            if (duration > 0)
            {
                model.SetActive(true);
                if (hide)
                {
                    model.transform.localScale = Vector3.one;
                    _anim = new MoverTransform(model.transform, Space.Self, duration, null, null, 
                        ScaleDown);
                }
                else
                {
                    model.transform.localScale = Vector3.zero;
                    _anim = new MoverTransform(model.transform, Space.Self, duration, null, null, 
                        ScaleUp);
                }
                // The animation starts pause seconds from now. The model stays active throughout,
                // and AnimScaleDone applies the final state.
                _anim.SetStart(Time.time + pause);
            }
            else AnimScaleDone();
        }

        public virtual void OnAssetLoaded(string prefabName, Object asset)
        {
            var obj = asset as GameObject;
            if (obj == null)
            {
                if (UndefinedAssetPrefab == null)
                    Debug.LogError("[Pve] Null asset=" + prefabName + " at " + ViewPve.CoordXToString(Position.X, false) + ViewPve.CoordYToString(Position.Y, false));
                else
                    obj = UndefinedAssetPrefab;
            }
            if (obj != null)
                Prefab = obj;
        }

        public void Destroy()
        {
            _anim = null;
            _prefab = null;
            if (Model != null)
            {
                Model.transform.localScale = Vector3.one;
                Object.Destroy(Model);
                Model = null;
            }
        }

        public void Update()
        {
            // A true result from the mover means it has finished, which applies the final active
            // state and full scale.
            if (_anim != null && _anim.Update(Time.time))
                AnimScaleDone();
        }

        private void AnimScaleDone()
        {
            _anim = null;
            var model = Model;
            if (model != null)
            {
                model.SetActive(!_lastHide);
                model.transform.localScale = Vector3.one;
            }
        }

        private void UpdatePosition()
        {
            var model = Model;
            if (model != null)
            {
                model.transform.localPosition = ViewPve.CellCenter2View(Position);
                model.transform.localRotation = _rotation;
            }
        }

        private static Vector3 ScaleDown(Vector3 startPos, Vector3 targetPos, float percent)
        {
            // Scale runs from 1 down to a floor of 0.0001 and never reaches zero; at percent 0.25
            // it is 0.75.
            var prc = Mathf.Max(0.0001f, (1 - percent));
            return new Vector3(prc, prc, prc);
        }

        private static Vector3 ScaleUp(Vector3 startPos, Vector3 targetPos, float percent)
        {
            var prc = Mathf.Max(0.0001f, percent);
            return new Vector3(prc, prc, prc);
        }
    }
}
