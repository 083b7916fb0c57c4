/*
 * Mesh generator tied to a GameObject's MeshFilter that keeps the generator's mesh and the
 * filter's sharedMesh in step. Reading LineObject or MeshFilterComponent creates a new GameObject
 * or adds a MeshFilter when either is missing, and ObjectIsNew and MeshFilterIsNew record which
 * was made here. Mesh reads prefer the filter's existing sharedMesh, while writes go through
 * SetMeshValue, which hands the value to the base implementation and then puts the base's result
 * onto the filter.
 */
using System;
using UnityEngine;
using WELVALIO.Extensions;

namespace MeshGenerate.LineRender
{
	[Serializable]
	public class ObjectGenerator : MeshGenerator
    {
        [SerializeField, HideInInspector]
        private GameObject _gameObject;
        [SerializeField, HideInInspector]
        protected bool ObjectIsNew = false;
        [SerializeField, HideInInspector]
        protected bool MeshFilterIsNew = false;

        public ObjectGenerator(Vector3[] lineVertices)
            :base(lineVertices)
        {}

        /// <summary>
        /// Binding through LineObject also adds a MeshFilter to the given object if it has none.
        /// </summary>
        public ObjectGenerator(Vector3[] lineVertices, GameObject gameObject)
            :base(lineVertices)
        {
            LineObject = gameObject;
        }
        public ObjectGenerator(Vector3[] lineVertices, MeshFilter meshFilter)
            :base(lineVertices)
        {
            LineObject = meshFilter.gameObject;
        }

        #region Component checks and creates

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
        /// Once the filter holds a mesh, null is rejected and the same mesh is a no-op; while the
        /// filter is empty, null is passed on to the base implementation.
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
             // The base's mesh is read back instead of using newValue, so whatever the base ended
             // up storing is what lands on the filter.
             filter.sharedMesh = base.Mesh;
        }

        public override MeshGeneratorBaseClass SetMesh(Mesh newValue)
        {
            SetMeshValue(newValue);
            return this;
        }
        #endregion
        #region Properties
        public GameObject LineObject
        {
            get {
                CheckGameObject();
                return _gameObject;
            }
            set {

                if (!value)
                {
                    throw new ArgumentException("!value");
                }

                _gameObject      = value;
                // An assigned object is not counted as created; MeshFilterIsNew is left as it was
                // and only becomes true if CheckGameObject has to add a filter.
                ObjectIsNew      = false;
                CheckGameObject();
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

                 LineObject              = value.gameObject;
                 // Cleared after LineObject because the flag may still be true from a filter
                 // created earlier for another object.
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
                // The filter's own sharedMesh wins over the base's stored mesh; only an empty
                // filter falls through to the else branch.
                var mesh          = filter.sharedMesh;

                if (mesh)
                {
                    return mesh;
                }
                else
                {
                    // Hands null to the base implementation, reads back what it then holds and
                    // stores that on the filter, so later reads take the first branch.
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
