/*
 * Spawns a particle-system prefab once as a child of this object and reshapes it so particles come
 * from every point in EmitPoints. Start calls DoInstantiate, which creates the child at zero local
 * position and rotation and passes its ParticleSystem to ModifyParticleSystem. With one point, the
 * child is simply moved there. With several points, the system emits from a mesh whose vertices
 * are those points, and its rate, bursts and particle cap are multiplied by the point count.
 * Meshes live in a static dictionary keyed by a hash of the points, so objects that use the same
 * points share one mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class InstantiateParticlesOnStart : InstantiateBase
    {
        public GameObject PrefabOfParticleSystem;

        [Tooltip("Из каких точек должны вылетать партиклы")]
        [SerializeField]
        public Vector3[] EmitPoints;

        private GameObject _object;
        /// <summary>
        /// Static cache shared by every instance, keyed by the hash computed in
        /// CreateMeshWithVertices. It stays null until the first multi-point system is built.
        /// </summary>
        private static Dictionary<int, Mesh> _createdMeshes;

        /// <summary>
        /// Shared four-slot buffer that bursts are read into and written back from. It is reused on
        /// every call instead of allocating a new array.
        /// </summary>
        private static readonly ParticleSystem.Burst[] Bursts = new ParticleSystem.Burst[4];

        public override GameObject PrefabLink
        {
            get { return PrefabOfParticleSystem; }
        }

        public void Start()
        {
            DoInstantiate();
        }

        protected override void DoInstantiate()
        {
            // The null check on _object keeps the prefab from being spawned twice if DoInstantiate
            // is called again.
            if (_object == null && PrefabOfParticleSystem != null)
            {
                _object = Instantiate(PrefabOfParticleSystem);
                var tr = _object.transform;
                // The false argument keeps local values, so the child sits exactly at this
                // object's origin before it is moved to an emit point.
                tr.SetParent(transform, false);
                tr.localPosition = Vector3.zero;
                tr.localRotation = Quaternion.identity;
                ModifyParticleSystem(_object.GetComponent<ParticleSystem>(), EmitPoints);
            }
        }
        

        private void ModifyParticleSystem(ParticleSystem ps, Vector3[] emitPoints)
        {
            if (ps == null)
            {
                Debug.LogError( "Instantiate prefab=" + PrefabOfParticleSystem + " without ParticleSystem at " + Utils.FullName(gameObject), gameObject);
                return;
            }
            // Null or empty EmitPoints only logs an error, and the spawned system is left
            // unchanged at the origin.
            if (emitPoints == null || emitPoints.Length < 1)
            {
                Debug.LogError("Undefined EmitPoints at " + Utils.FullName(gameObject), gameObject);
                return;
            }
            if (emitPoints.Length == 1)
            {
                ps.transform.localPosition = emitPoints[0];
            }
            else
            {
                var mesh = CreateMeshWithVertices(emitPoints);
                var shape = ps.shape;
                shape.enabled = true;
                shape.shapeType = ParticleSystemShapeType.Mesh;
                shape.mesh = mesh;
                shape.useMeshColors = false;

                var emission = ps.emission;

                // Only the constant maximum of the rate curve is read, and it is replaced by a
                // plain constant. For example, 5 per second with 4 points becomes 20 per second,
                // so each point keeps roughly the original rate.
                var rateOverTime = emission.rateOverTime.constantMax;
                if (rateOverTime > 0)
                {
                    emission.rateOverTime = new ParticleSystem.MinMaxCurve(rateOverTime*emitPoints.Length);
                }

                if (emission.burstCount > 0)
                {
                    var count = emission.GetBursts(Bursts);
                    for (var i = 0; i < count; i++)
                    {
                        var m = Bursts[i];
                        // Counts are multiplied and cast back to short. For example, minCount 10
                        // with 3 points becomes 30.
                        Bursts[i] = new ParticleSystem.Burst(m.time, (short)(m.minCount * emitPoints.Length), (short)(m.maxCount * emitPoints.Length));
                    }
                    emission.SetBursts(Bursts, count);
                }

                {
                    var main = ps.main;
                    // The particle cap is raised by the same factor so the multiplied emission is
                    // not cut off.
                    main.maxParticles *= emitPoints.Length;
                }
            }
        }

        private static Mesh CreateMeshWithVertices(Vector3[] vertices)
        {
            // The hash starts from the point count and folds in each vertex hash (h*397 xor
            // vertex). The same points in the same order give the same key.
            int h = vertices.Length;
            foreach (var vertex in vertices)
            {
                h = h * 397 ^ vertex.GetHashCode();
            }
            if (_createdMeshes == null)
                _createdMeshes = new Dictionary<int, Mesh>();
            else
            {
                Mesh cachedMesh;
                if (_createdMeshes.TryGetValue(h, out cachedMesh)
                    && cachedMesh != null)
                    return cachedMesh;
            }
            var mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = CreateTriangles(vertices);
            // The key can already exist here only when the cached mesh was destroyed; it is
            // replaced.
            _createdMeshes[h] = mesh;
            // The name uses the number of cache entries at that moment, so a mesh that replaces a
            // destroyed entry can repeat an earlier name.
            mesh.name = "PatricleMesh_#" + _createdMeshes.Count;
            return mesh;
        }

        /// <summary>
        /// Builds one degenerate triangle per vertex by repeating its index three times. For
        /// example, 3 vertices give 0,0,0,1,1,1,2,2,2, so every vertex belongs to the mesh while no
        /// triangle has any area.
        /// </summary>
        private static int[] CreateTriangles(IList<Vector3> vertices)
        {
            var triangles = new int[vertices.Count*3];
            int i = 0;
            int v = 0;
            while (i < triangles.Length)
            {
                triangles[i++] = v;
                triangles[i++] = v;
                triangles[i++] = v;
                v++;
            }
            return triangles;
        }
    }
}
