/*
 * Generator that binds its mesh to a GameObject's MeshFilter, creating the object or the filter
 * when missing and recording that in ObjectIsNew and MeshFilterIsNew. The filter's sharedMesh is
 * treated as the current mesh: Mesh reads return it when present, and writes go through the base
 * class, which may copy a non-readable mesh, before the result is pushed back onto the filter.
 * SetGameObject and SetMesh return the generator so calls can be chained.
 */
using System;
using UnityEngine;
using WELVALIO.Extensions;

namespace MeshGenerate
{
	[Serializable]
	public class ObjectMeshGenerator : MeshGeneratorBaseClass
    {
        [SerializeField, HideInInspector]
        private GameObject _gameObject;
        [SerializeField, HideInInspector]
        protected bool ObjectIsNew = false;
        [SerializeField, HideInInspector]
        protected bool MeshFilterIsNew = false;

        #region Component checks and creates

        /// <summary>
        /// Every access to the object or the filter runs this, so reading GameObject on a fresh
        /// generator creates an empty GameObject with a MeshFilter.
        /// </summary>
        private void CheckGameObject()
        {
            if (!_gameObject)
            {
                CreateNewObject();
            }
            else 
            {
                if (!_gameObject.GetComponent<MeshFilter>())
                {
                    AddMeshFilter();
                }
            }
        }
        private void AddMeshFilter()
        {
            _gameObject.              AddComponent<MeshFilter>();
             MeshFilterIsNew                         = true;
        }
        private void CreateNewObject()
        {
            _gameObject                       = new GameObject();
             ObjectIsNew                      = true;
             AddMeshFilter();
        }
        #endregion
        #region Set Values
        /// <summary>
        /// If the filter already has a mesh, null throws and the same mesh returns early; otherwise
        /// the base stores newValue, copying it if unreadable, and that stored mesh is assigned to
        /// the filter.
        /// </summary>
        private void SetMeshValue(Mesh newValue)
        {
            var filter        = MeshFilterComponent;
            var meshOld       = filter.sharedMesh;

            if (meshOld)
            {
                if (!newValue)
                {
                    throw new ArgumentException("Can't set Mesh to none", "value");
                }
                else if (meshOld == newValue)
                {
                    return;
                }
            }

             base.Mesh         = newValue;
             filter.sharedMesh = base.Mesh;
        }

        private void SetObjectValue(GameObject newValue)
        {
            if (!newValue)
            {
                throw new ArgumentException("!value");
            }

             _gameObject      = newValue;
             // Assigned objects are not counted as created; MeshFilterIsNew only changes if
             // CheckGameObject has to add a filter.
             ObjectIsNew      = false;
             CheckGameObject();
        }

        public virtual ObjectMeshGenerator SetGameObject(GameObject newValue)
        {
            SetObjectValue(newValue);
            return this;
        }

        public override MeshGeneratorBaseClass SetMesh(Mesh newValue)
        {
            SetMeshValue(newValue);
            return this;
        }
        #endregion
        #region Properties
        public GameObject GameObject
        {
            get {
                CheckGameObject();
                return _gameObject;
            }
            set {
                SetObjectValue(value);
            }
        }
        public bool IsNewObjectCreated
        {
            get {
                return ObjectIsNew;
            }
        }

        public MeshFilter MeshFilterComponent
        {
            get {
                CheckGameObject();
                return _gameObject.GetComponent<MeshFilter>();
            }
            set {
                if (!value)
                {
                    throw new ArgumentException("Existing MeshFilter is expected", "value");
                }
                
                 GameObject              = value.gameObject;
                 // Cleared after the object is set because the flag may still be true from a
                 // filter this generator created earlier.
                 MeshFilterIsNew = false;
           }
        }
        public bool IsNewMeshFilterCreated
        {
            get {
                return MeshFilterIsNew;
            }
        }

        public override Mesh Mesh
        {
            get {
                var filter        = MeshFilterComponent;
                var mesh          = filter.sharedMesh;

                if (mesh)
                {
                    return mesh;
                }
                else
                {
                    // Passing null makes the base create a new mesh named DefaultMeshName and set
                    // MeshIsNew; reading base.Mesh returns that mesh, and putting it on the filter
                    // makes later reads take the first branch.
                    base.Mesh         = mesh;
                    mesh              = base.Mesh;
                    filter.sharedMesh = mesh;
                    return mesh;
                }
            }
            set {
                SetMeshValue(value);
            }
        }
        #endregion
    }
}
