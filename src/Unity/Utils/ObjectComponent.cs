/*
 * Wraps a Root GameObject created in the constructor. Assigning a new Source instantiates a copy
 * under Root, and SetModel swaps that copy in as Model. SetModel hides and destroys the previous
 * model, resets the new one's local transform, activates it and raises ModelUpdated.
 * OnPrefabLoaded fills Source only while no model exists. Destroy removes Root, and with it the
 * model.
 */
using System;
using UnityEngine;

namespace Unity.Utils
{
    public class ObjectComponent : IDestroyableComponent, I3DModelComponent
    {
        public ObjectComponent(string name, GameObject source = null)
        {
            Root = new GameObject(name);
            Source = source;
        }

        public event Action ModelUpdated;

        public GameObject Source
        {
            get
            {
                return _source;
            }

            set
            {
                // Assigning the same source again does not create a new copy. Assigning null
                // destroys the current model.
                if (_source != value)
                {
                    _source = value;
                    // Instantiate with the Root transform and false keeps the prefab's local
                    // transform values under Root.
                    SetModel(_source != null ? UnityEngine.Object.Instantiate(_source, Root.transform, false) : null);
                }
            }
        }

        public GameObject Model
        {
            get;
            private set;
        }

        public GameObject Root
        {
            get;
            private set;
        }

        public virtual void Destroy()
        {
            if (Root != null)
            {
                UnityEngine.Object.Destroy(Root);
            }
        }

        public bool ModelVisible()
        {
            if (_renderer == null && Model != null)
            {
                // The first Renderer found is cached. SetModel clears the cache, so a new model is
                // searched again.
                _renderer = Model.GetComponentInChildren<Renderer>();
            }
            return _renderer != null && _renderer.isVisible;
        }

        public void OnPrefabLoaded(string prefabName, UnityEngine.Object prefab)
        {
            // Ignores a load once a model exists or after Root was destroyed. A prefab that is not
            // a GameObject becomes null here.
            if (prefab != null && Root != null && Model == null)
            {
                Source = prefab as GameObject;
            }
        }

        protected virtual void SetModel(GameObject model)
        {
            _renderer = null;
            if (Model != null)
            {
                // Destroy takes effect only later in the frame, so the old model is deactivated
                // first to hide it right away.
                Model.SetActive(false);
                UnityEngine.Object.Destroy(Model);
            }

            Model = model;
            if (model != null)
            {
                var t = model.transform;
                var p = Root.transform;
                // Reparents models passed in by overrides or callers that are not already under
                // Root.
                if (t.parent != p)
                {
                    t.SetParent(p, false);
                }

                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;

                model.SetActive(true);
            }

            // Also raised when the model is cleared to null.
            if (ModelUpdated != null)
                ModelUpdated();
        }
        private GameObject _source;

        private Renderer _renderer;
    }
} // Namespace Unity.Utils
