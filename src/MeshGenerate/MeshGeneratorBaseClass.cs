/*
 * Base for mesh generators that owns one writable Mesh: one is created on demand, any mesh whose
 * CPU data isn't readable is replaced by a copy, and MeshIsNew tells whether the held mesh was
 * made here. The CreateMesh overloads all rebuild that same held mesh in place from positions,
 * triangle indices, optional per-vertex colors and an optional callback for extra channels;
 * overloads without colors fill white. Static helpers build UV and color arrays.
 */
using System;
using UnityEngine;
using WELVALIO.Extensions;

namespace MeshGenerate
{
	[Serializable]
	public class MeshGeneratorBaseClass
    {
		[SerializeField, HideInInspector]
		protected bool MeshIsNew = false;
		public bool IsNewMeshCreated
		{
			get {
				return MeshIsNew;
			}
		}

		[SerializeField, HideInInspector]
		private Mesh _mesh;
        [SerializeField, HideInInspector]
        public string DefaultMeshName = "mesh";

        public virtual Mesh Mesh
		{
			get {
				// A missing mesh becomes a new one named DefaultMeshName; a non-readable mesh is
				// swapped for an Instantiate copy because its data can't be accessed from script.
				// MeshIsNew marks both cases.
				if (!_mesh)
				{
					_mesh = NewMesh();
					MeshIsNew = true;
				}
				else
				{
					if (!_mesh.isReadable)
					{
						_mesh = UnityEngine.Object.Instantiate(_mesh);
						MeshIsNew = true;
					}
				}
				return _mesh;
			}
			set {
				SetMeshValue(value);
			}
		}

        public static Mesh NewMesh(string name)
        {
            Mesh meshNew          = new Mesh();
                 meshNew.name = name;
            return meshNew;
        }

        public Mesh NewMesh()
        {
            return NewMesh(DefaultMeshName);
        }
            
        private void SetMeshValue(Mesh newValue)
		{
			// Null creates a new mesh and a non-readable mesh is copied; only a readable mesh is
			// kept as given, with MeshIsNew false because it came from outside.
			if (!newValue)
			{
                _mesh = NewMesh();
                MeshIsNew = true;
			}
			else
			{
				if (!newValue.isReadable)
				{
					_mesh = UnityEngine.Object.Instantiate(newValue);
					MeshIsNew = true;
				}
				else
				{
					_mesh = newValue;
					MeshIsNew = false;
				}
			}
		}

		public virtual MeshGeneratorBaseClass SetMesh(Mesh newValue)
		{
			SetMeshValue(newValue);
			return this;
		}
        protected Mesh CreateMesh(Vector3[] vertexPositions, int[] triangleIndices, Color[] colors, Action<Mesh> setPropertiesAction)
        {
            Mesh meshObject   = Mesh;

                 // Clearing first keeps old triangles from indexing past a shorter vertex array;
                 // colors need one entry per vertex, and indices go last on submesh 0, after the
                 // callback has set any other channels.
                 meshObject.Clear();
                 meshObject.ClearBlendShapes();
                 meshObject.vertices = vertexPositions;
                 meshObject.colors   = colors;
                 setPropertiesAction(meshObject);
                 meshObject.SetIndices(triangleIndices, MeshTopology.Triangles, 0);
                 meshObject.RecalculateBounds();

            return meshObject;
        }

        protected Mesh CreateMesh(Vector3[] vertexPositions, int[] triangleIndices, Color[] colors)
        {
            Mesh meshObject = Mesh;

            meshObject.Clear();
            meshObject.ClearBlendShapes();
            meshObject.vertices   = vertexPositions;
            meshObject.colors     = colors;
            meshObject.SetIndices(triangleIndices, MeshTopology.Triangles, 0);
            meshObject.RecalculateBounds();

            return meshObject;
        }

        protected Mesh CreateMesh(Vector3[] vertexPositions, int[] triangleIndices, Action<Mesh> setPropertiesAction)
        {
            return CreateMesh(vertexPositions, triangleIndices, ColorsArrayWhite(vertexPositions.Length), setPropertiesAction);
        }

        protected Mesh CreateMesh(Vector3[] vertexPositions, int[] triangleIndices)
        {
            return CreateMesh(vertexPositions, triangleIndices, ColorsArrayWhite(vertexPositions.Length));
        }

        protected static Vector2[] ValuesToUVs(float[] u, float[] v)
        {
            int numItems = u.Length;

            // Arrays pair up by index, so lengths must match; two empty arrays give an empty
            // result.
            if (numItems != v.Length)
            {
                throw new ArgumentException("Both arrays need to be of a same size", "v");
            }

            var UVs = new Vector2[numItems];

            for (int i = 0; i < numItems; i++)
            {
                UVs[i] = new Vector2(u[i], v[i]);
            }

            return UVs;
        }

        protected static Vector2[] ValuesToUVs(float u, float v, int numItems)
        {
            return ArrayExtension.ArrayOfCopies(new Vector2(u, v), numItems);
        }

        protected static Color[] ColorsArrayWhite(int numVerts)
        {
            return ArrayExtension.ArrayOfCopies(Color.white, numVerts);
        }

    }
}
