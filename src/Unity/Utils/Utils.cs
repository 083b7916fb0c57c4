/*
 * Extension helpers for walking Unity object hierarchies, measuring renderer bounds and building
 * mesh tangents. Most hierarchy searches go through AllChildren, which visits a node before its
 * children and children in index order, so the search helpers return the first match in that
 * order. The bounds helpers fill three static scratch lists that every call shares, so calls must
 * not overlap. CalcTangents relies on CalcPreTangents returning one buffer of twice the vertex
 * count, with summed U directions in the first half and V directions in the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Utils
{
    using Common.Nexus;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;
    public static class Utils
    {
        /// <summary>
        /// Because of the as cast, this returns null when the transform is a plain Transform and
        /// not a RectTransform.
        /// </summary>
        public static RectTransform RectTransform(this GameObject obj) { return obj.transform as RectTransform; }
        public static RectTransform RectTransform(this Transform obj) { return obj as RectTransform; }
        public static RectTransform RectTransform(this MonoBehaviour obj) { return obj.transform as RectTransform; }

        /// <summary>
        /// Searches the subtree without the transform itself, depth-first in child order, and
        /// returns the first name match or null. Example: if child A has a child B named X and a
        /// later child C is also named X, B is returned.
        /// </summary>
        public static Transform FindRecursive(this Transform transform, string name)
        {
            foreach (GameObject child in transform.AllChildren(false))
            {
                if (child.name == name)
                    return child.transform;
            }
            return null;
        }

        public static T FindComponentRecursive<T>(this GameObject g) where T : class
        {
            return g.transform.FindComponentRecursive<T>();
        }

        /// <summary>
        /// The transform itself is skipped. Because the constraint is only class, interface types
        /// can be requested, and the first node in pre-order that has one wins.
        /// </summary>
        public static T FindComponentRecursive<T>(this Transform transform) where T : class
        {
            foreach (GameObject child in transform.AllChildren(false))
            {
                T obj = child.GetComponent<T>();
                if (obj != null)
                    return obj;
            }
            return null;
        }

        /// <summary>
        /// Checks the object itself first and then each ancestor up to the root, so the nearest
        /// match wins. A null object or no match yields null.
        /// </summary>
        public static T FindComponentInParents<T>(this GameObject go) where T : Component
        {
            if (go == null) return null;
            var comp = go.GetComponent<T>();
            if (comp != null) return comp;

            Transform t = go.transform.parent;

            // The component is read before t steps upward, so when the loop ends on a match comp
            // still holds the component from that level.
            while (t != null && comp == null)
            {
                comp = t.gameObject.GetComponent<T>();
                t = t.parent;
            }
            return comp;
        }

        /// <summary>
        /// Builds a dot-separated path from the root down by recursing up the parent chain.
        /// Example: Canvas &gt; Panel &gt; Button gives "Canvas.Panel.Button".
        /// </summary>
        public static string FullName(this GameObject o)
        {
            return o.transform.parent == null
                ? o.name
                : o.transform.parent.gameObject.FullName() + "." + o.name;
        }

        public static GameObject FindRecursive(this GameObject obj, string name)
        {
            Transform tr = obj.transform.FindRecursive(name);
            return tr == null ? null : tr.gameObject;
        }

        /// <summary>
        /// Includes obj itself. At each node it fetches every component of v's exact runtime type
        /// and tests whether v is one of them.
        /// </summary>
        public static bool IsInChildren(this GameObject obj, Component v)
        {
            return obj.transform.AllChildren(true).Any(g => g.GetComponents(v.GetType()).Contains(v));
        }

        public static bool IsInChildren(this GameObject obj, GameObject v)
        {
            return obj.transform.AllChildren(true).Contains(v);
        }

        /// <summary>
        /// Dispatches on the runtime type. Any other kind of object, or a null v that fails both
        /// checks, throws NotSupportedException.
        /// </summary>
        public static bool IsInChildren(this GameObject obj, Object v)
        {
            if (v is Component)
                return IsInChildren(obj, v as Component);
            if (v is GameObject)
                return IsInChildren(obj, v as GameObject);
            throw new NotSupportedException("unknown type of object " + v);
        }

        public static Transform FindRecursive(this Canvas canvas, string name)
        {
            return canvas.transform.FindRecursive(name);
        }

        /// <summary>
        /// Lazy pre-order traversal: optionally the node itself, then each child's whole subtree in
        /// index order. The recursion passes true so that every descendant is included. Each level
        /// of depth adds one nested iterator, and because enumeration is lazy, changing the
        /// hierarchy mid-walk changes what later GetChild calls return.
        /// </summary>
        public static IEnumerable<GameObject> AllChildren(this Transform transform, bool withThis)
        {
            if (withThis) yield return transform.gameObject;
            for (int i = 0; i < transform.childCount; i++)
            {
                foreach (var child in transform.GetChild(i).AllChildren(true))
                {
                    yield return child;
                }
            }
        }

        public static IEnumerable<GameObject> AllChildren(this GameObject obj, bool withThis)
        {
            return obj.transform.AllChildren(withThis);
        }

        /// <summary>
        /// Walks the indices from last to first. Destroy is deferred to the end of the frame, so
        /// childCount and the child indices stay stable during the loop.
        /// </summary>
        public static void DestroyAllChildren(this Transform transform)
        {
            int i = transform.childCount;
            while (i-- > 0)
                UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
        }

        /// <summary>
        /// Includes the root and yields at most one component per node, the one GetComponent
        /// returns, in pre-order.
        /// </summary>
        public static IEnumerable<TObject> ComponentInAllChildren<TObject>(this Transform transform)
            where TObject : UnityEngine.Object
        {
            foreach (var child in transform.AllChildren(true))
            {
                var c = child.GetComponent<TObject>();
                if (c != null)
                    yield return c;
            }
        }

        public static IEnumerable<TObject> ComponentInAllChildren<TObject>(this GameObject obj)
            where TObject : UnityEngine.Object
        {
            return obj.transform.ComponentInAllChildren<TObject>();
        }

        /// <summary>
        /// Renderer.materials hands back per-renderer material instances, so only this subtree's
        /// renderers change and the shared material assets stay untouched.
        /// </summary>
        public static void SetRenderQueue(this Transform transform, int queue)
        {
            foreach (var t in transform.ComponentInAllChildren<Renderer>())
                foreach (var m in t.materials)
                    m.renderQueue = queue;
        }

        public static void SetRenderQueue(this GameObject obj, int queue)
        {
            SetRenderQueue(obj.transform, queue);
        }

        /// <summary>
        /// Recursive and depth-first. It sets the layer on the object and on every descendant,
        /// including inactive ones.
        /// </summary>
        public static void SetLayer(this GameObject obj, int layer)
        {
            obj.layer = layer;
            for (int i = 0; i != obj.transform.childCount; ++i)
                SetLayer(obj.transform.GetChild(i).gameObject, layer);
        }

        /// <summary>
        /// Expects descendants named "Active" and "Inactive". If either is missing nothing changes.
        /// Otherwise exactly one of the two is shown.
        /// </summary>
        public static void ChangeTabView(this Toggle tabToggle, bool isActiveTab)
        {
            var active = tabToggle.gameObject.FindRecursive("Active");
            var inactive = tabToggle.gameObject.FindRecursive("Inactive");
            if (active != null &&
                inactive != null)
            {
                active.SetActive(isActiveTab);
                inactive.SetActive(!isActiveTab);
            }
        }

        /// <summary>
        /// Builds an array indexed by each enum value's integer. For every value it looks for a
        /// descendant named prefix plus the value's name. Example: prefix "Tab" and value Shop look
        /// for "TabShop". Slots with no matching child keep their default value, and an index
        /// outside the length EnumUtils.MapSize reports throws.
        /// </summary>
        public static TComponent[] EnumComponents<TComponent, TEnum>(this Transform transform, string prefix)
        {
            var result = new TComponent[EnumUtils.MapSize<TEnum>()];
            foreach (var type in Enum.GetValues(typeof(TEnum)))
            {
                var child = transform.FindRecursive(prefix + type);
                if (child != null)
                    result[(int)type] = child.GetComponent<TComponent>();
            }
            return result;
        }

        public static TComponent[] EnumComponents<TComponent, TEnum>(this Canvas canvas, string prefix)
        {
            return canvas.transform.EnumComponents<TComponent, TEnum>(prefix);
        }

        /// <summary>
        /// The list overload of GetComponentsInChildren clears and refills these lists, which
        /// avoids a new array on each call.
        /// </summary>
        private static readonly List<Renderer> TmpRenderer = new List<Renderer>(32);
        private static readonly List<MeshRenderer> TmpMeshRenderer = new List<MeshRenderer>(32);
        private static readonly List<SkinnedMeshRenderer> TmpSkinnedMeshRenderer = new List<SkinnedMeshRenderer>(32);
        /// <summary>
        /// Unions the world-space bounds of enabled renderers under obj, skipping inactive objects
        /// and, unless includeParticles is set, particle renderers. The first accepted renderer
        /// seeds the result and later ones merge through JoinBounds. A null obj or no eligible
        /// renderer gives a zero Bounds at the origin.
        /// </summary>
        public static Bounds CalcBounds(this GameObject obj, bool includeParticles = false)
        {
            bool first = true;
            var result = new Bounds();
            if (obj != null)
            {
                obj.GetComponentsInChildren<Renderer>(false, TmpRenderer);
                for (int i = 0; i < TmpRenderer.Count; i++)
                {
                    var renderer = TmpRenderer[i];
                    if (renderer.enabled && (includeParticles ||
                                             !(renderer is ParticleSystemRenderer)))
                    {
                        if (first)
                        {
                            result = renderer.bounds;
                            first = false;
                        }
                        else
                        {
                            // If the seed had zero extents, the next non-empty bounds replaces it
                            // instead of merging, so a point-sized first renderer's position is
                            // dropped.
                            JoinBounds(ref result, renderer.bounds);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns one renderer's bounds, not a union. Tall renderers (half-height above 0.61 and
        /// bottom above -2) compete for the primary pick. Other renderers with half-height above
        /// 0.01 compete for a fallback pick.
        /// </summary>
        public static Bounds CalcBigBoundOnlyMeshRender(this GameObject obj)
        {
            if (obj != null)
            {
                Renderer renderer1 = null, renderer2 = null;
                float maxMidSize = 0f,
                      minMidSize = 0f;

                obj.GetComponentsInChildren<MeshRenderer>(false, TmpMeshRenderer);
                for (int i = 0; i < TmpMeshRenderer.Count; i++)
                {
                    var renderer = TmpMeshRenderer[i];
                    if (renderer.enabled)
                    {
                        var b = renderer.bounds;
                        var e = b.extents;
                        // Score weights height three times. Example: extents (1, 1, 0.5) give 3 +
                        // 1 + 0.25 = 4.25.
                        var extMidSize = (e.y) * (e.y) * 3f + (e.x) * (e.x) + (e.z) * (e.z);
                        if (e.y > 0.61f && b.min.y > -2f)
                        {
                            if (extMidSize > maxMidSize)
                            {
                                maxMidSize = extMidSize;
                                renderer1 = renderer;
                            }
                        }
                        else if (e.y > 0.01f && extMidSize > minMidSize)
                        {
                            minMidSize = extMidSize;
                            renderer2 = renderer;
                        }
                    }
                }
                // Skinned renderers share the running maxima with the mesh renderers. The
                // comparison is strict, so on a tie the earlier renderer, with mesh renderers
                // first, is kept.
                obj.GetComponentsInChildren<SkinnedMeshRenderer>(false, TmpSkinnedMeshRenderer);
                for (int i = 0; i < TmpSkinnedMeshRenderer.Count; i++)
                {
                    var renderer = TmpSkinnedMeshRenderer[i];
                    if (renderer.enabled)
                    {
                        var b = renderer.bounds;
                        var e = b.extents;
                        var extMidSize = (e.y) * (e.y) * 3f + (e.x) * (e.x) + (e.z) * (e.z);
                        if (e.y > 0.61f && b.min.y > -2f)
                        {
                            if (extMidSize > maxMidSize)
                            {
                                maxMidSize = extMidSize;
                                renderer1 = renderer;
                            }
                        }
                        else if (e.y > 0.01f && extMidSize > minMidSize)
                        {
                            minMidSize = extMidSize;
                            renderer2 = renderer;
                        }
                    }
                }
                
                // A tall candidate wins even when a fallback scored higher. With no candidate at
                // all, a zero-size box at the object's position is returned.
                if (renderer1 != null)
                    return renderer1.bounds;
                if (renderer2 != null)
                    return renderer2.bounds;
                return new Bounds(obj.transform.position, Vector3.zero);
            }
            return new Bounds();
        }

        /// <summary>
        /// Zero extents mean empty: an empty addon is ignored, and an empty current is replaced.
        /// Otherwise current grows to the per-axis min and max of both. Example: min (0,0,0) max
        /// (1,1,1) joined with min (2,0,0) max (3,1,1) gives min (0,0,0) max (3,1,1).
        /// </summary>
        public static void JoinBounds(ref Bounds current, Bounds addon)
        {
            if (addon.extents == Vector3.zero) return;
            if (current.extents == Vector3.zero)
                current = addon;
            else
                current.SetMinMax(Vector3.Min(current.min, addon.min), Vector3.Max(current.max, addon.max));
        }

        /// <summary>
        /// For each vertex, removes the normal's component from the summed U direction (t −
        /// n·(n·t)), normalizes the result, and sets w to ±1 for handedness. Normals and uv must
        /// have one entry per vertex.
        /// </summary>
        public static void CalcTangents(this Mesh mesh)
        {
            var vertexCount = mesh.vertices.Length;
            var tangents = new Vector4[vertexCount];
            var allTan = mesh.CalcPreTangents();

            for (long index = 0; index < vertexCount; ++index)
            {
                var n = mesh.normals[index];
                var t = allTan[index];
                var tan = (t - n * Vector3.Dot(n, t)).normalized;

                tangents[index] = new Vector4(tan.x, tan.y, tan.z);
                // w is −1 when n × t points against the summed V direction, that is, when the UV
                // mapping is mirrored.
                tangents[index].w = (Vector3.Dot(Vector3.Cross(n, t), allTan[vertexCount + index]) < 0.0f) ? -1.0f : 1.0f;
            }

            mesh.tangents = tangents;
        }

        /// <summary>
        /// For every triangle, solves from its edge vectors and UV deltas for the object-space
        /// directions in which U and V grow (sdir and tdir). Each direction is added to all three
        /// corners, so a shared vertex accumulates the sum over its triangles.
        /// </summary>
        static private Vector3[] CalcPreTangents(this Mesh mesh)
        {
            var triangles = mesh.triangles.Length;
            var vertexCount = mesh.vertices.Length;

            var tan1 = new Vector3[vertexCount * 2];

            for (var a = 0L; a < triangles; a += 3)
            {
                long i1 = mesh.triangles[a + 0];
                long i2 = mesh.triangles[a + 1];
                long i3 = mesh.triangles[a + 2];

                Vector3 v1 = mesh.vertices[i1];
                Vector3 v2 = mesh.vertices[i2];
                Vector3 v3 = mesh.vertices[i3];

                Vector2 w1 = mesh.uv[i1];
                Vector2 w2 = mesh.uv[i2];
                Vector2 w3 = mesh.uv[i3];

                var x1 = v2.x - v1.x;
                var x2 = v3.x - v1.x;
                var y1 = v2.y - v1.y;
                var y2 = v3.y - v1.y;
                var z1 = v2.z - v1.z;
                var z2 = v3.z - v1.z;

                var s1 = w2.x - w1.x;
                var s2 = w3.x - w1.x;
                var t1 = w2.y - w1.y;
                var t2 = w3.y - w1.y;

                // Inverts the UV-space determinant. Example: UVs (0,0), (1,0), (0,1) give
                // determinant 1, so sdir is edge v2−v1 and tdir is edge v3−v1. Zero-area UVs make
                // r infinite.
                var r = 1.0f / (s1 * t2 - s2 * t1);

                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;

                tan1[vertexCount + i1] += tdir;
                tan1[vertexCount + i2] += tdir;
                tan1[vertexCount + i3] += tdir;
            }

            return tan1;
        }
    }

}
