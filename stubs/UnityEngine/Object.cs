// Stands in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { World, Self }

    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a)) return IsNull(b);
            return !IsNull(b) && ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // a copy that shares nothing mutable with this object; the loop state of a copied behaviour starts fresh
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);
        public static Object Instantiate(Object original) => Instantiate(original, null, true);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloning.Instantiate(original, parent, true, t => { t.position = position; t.rotation = rotation; });
        }
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Cloning.Instantiate(original, parent, instantiateInWorldSpace, null);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj) FrameLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored: every live object goes straight to
        /// FrameLoop.DestroyNow, while Unity refuses to destroy an asset unless the argument is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj) FrameLoop.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.All)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        internal bool dontDestroyOnLoad;
        string goName;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform)) { }
        public GameObject(string name, params Type[] components)
        {
            goName = name;
            All.Add(this);
            var rect = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            Attach((Component)Activator.CreateInstance(rect));
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(bool bare) { All.Add(this); }

        public override string name { get => goName; set => goName = value; }
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// No range check: Unity reports an error for a layer outside 0 to 31, but this stub stores
        /// any int.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag, while Unity reports an error when a tag that is not
        /// defined in the project is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Every object reports the active scene, whichever scene it was made in, whereas Unity
        /// returns the scene the object belongs to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            FrameLoop.Sync(this);
        }
        /// <summary>
        /// A plain string comparison: Unity logs an error when the tag passed is not defined, but
        /// this stub just returns false.
        /// </summary>
        public bool CompareTag(string t) => tag == t;
        internal void SetActiveSilently(bool value) => active = value;

        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform && components.Count > 0 && components[0] is Transform) components[0] = c;
            else if (c is Transform) components.Insert(0, c);
            else components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return null;
                var old = transform;
                var rect = (Transform)Activator.CreateInstance(type);
                rect.CopyFrom(old);
                Attach(rect);
                return rect;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && !r.IsAbstract && GetComponent(r) == null) AddComponent(r);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            FrameLoop.Added(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(components.OfType<T>()); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            (Component)InTree(includeInactive).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InTree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            InTree(includeInactive).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
        public T GetComponentInParent<T>() => GetComponentsInParent<T>(false).FirstOrDefault();
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInParent(Type type) =>
            Ancestors(false).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }

        IEnumerable<GameObject> InTree(bool includeInactive)
        {
            // The search starts here whatever the parents' state: layers look up their children in
            // Init while their scene still hides them.
            if (!includeInactive && !activeSelf) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.gameObject.InTree(includeInactive)) yield return g;
        }
        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }
        internal IEnumerable<GameObject> Tree() => InTree(true);

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            var received = false;
            foreach (var c in components.OfType<MonoBehaviour>().ToArray())
                received |= FrameLoop.Call(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        /// <summary>
        /// options is ignored, so no error is ever logged for a missing receiver; Unity logs one
        /// under RequireReceiver, as SendMessage above does here.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in InTree(false).ToArray())
                foreach (var c in g.components.OfType<MonoBehaviour>().ToArray())
                    FrameLoop.Call(c, methodName, parameter);
        }
        /// <summary>
        /// options is ignored here too, unlike Unity, which logs an error under RequireReceiver
        /// when nothing receives the call.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in Ancestors(false).ToArray())
                foreach (var c in g.components.OfType<MonoBehaviour>().ToArray())
                    FrameLoop.Call(c, methodName, value);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split(new[] { '/' }, 2);
                var root = All.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
                return root == null ? null : parts.Length == 1 ? root : root.transform.Find(parts[1])?.gameObject;
            }
            return All.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => All.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => All.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        /// <summary>
        /// The mesh is an empty Mesh that only carries the primitive's name, not Unity's built-in
        /// geometry, and Plane and Quad get a BoxCollider here where Unity gives them a
        /// MeshCollider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
        public Component GetComponentInChildren(Type type, bool includeInactive) => gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInParent(includeInactive, results);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            gameObject.BroadcastMessage(methodName, parameter, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            gameObject.SendMessageUpwards(methodName, value, options);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; if (gameObject != null) FrameLoop.Sync(gameObject); }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // loop state: Awake called, Start called, OnEnable told last
        internal bool awoken, started, notifiedEnabled;

        public bool useGUILayout { get; set; } = true;
        public bool runInEditMode { get; set; }
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => FrameLoop.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = FrameLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            var c = StartCoroutine(routine);
            c.methodName = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine routine) => FrameLoop.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => FrameLoop.StopCoroutines(this, c => c.Runs(routine));
        public void StopCoroutine(string methodName) => FrameLoop.StopCoroutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => FrameLoop.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => FrameLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => FrameLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => FrameLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => FrameLoop.CancelInvoke(this, methodName);
        public bool IsInvoking() => FrameLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => FrameLoop.IsInvoking(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            FrameLoop.Call(so, "Awake", null);
            FrameLoop.Call(so, "OnEnable", null);
            return so;
        }
        /// <summary>
        /// The name goes to Assembly.GetType, so it must be namespace-qualified, and when no loaded
        /// assembly has the type, First throws InvalidOperationException; Unity returns null and
        /// logs a message instead.
        /// </summary>
        public static ScriptableObject CreateInstance(string className) =>
            CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null));
        public void SetDirty() { }
    }

    // Instantiate: copies a GameObject with its children and components; references inside the copied tree point at the copies
    static class Cloning
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Action<Transform> place)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = CopyTree(go, map);
            foreach (var pair in map)
                if (pair.Value is Component c) Remap(c, map);
            clone.name = go.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            place?.Invoke(clone.transform);
            FrameLoop.Sync(clone);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(true) { name = source.name, layer = source.layer, tag = source.tag };
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            foreach (var c in source.components)
            {
                var copy = Copy(c);
                go.Attach(copy);
                map[c] = copy;
                FrameLoop.Register(copy);
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.AttachTo(go.transform);
            }
            return go;
        }

        static Component Copy(Component source)
        {
            var type = source.GetType();
            Component copy;
            if (type.Assembly == typeof(Object).Assembly) copy = (Component)source.CloneObject();
            else
            {
                copy = (Component)Activator.CreateInstance(type, true);
                // Public and [SerializeField] fields are copied by reference whatever their type,
                // whereas Unity copies through serialization. So a field holding a [Serializable]
                // plain class gets its own instance in Unity's copy but is shared with the
                // original here. A Dictionary or HashSet, which Unity does not serialize, keeps
                // its contents here as a new collection made in Remap.
                foreach (var f in Fields(type))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.DeclaringType.Assembly == typeof(Object).Assembly)
                        f.SetValue(copy, f.GetValue(source));
            }
            if (copy is Transform t) t.ResetHierarchy();
            if (copy is MonoBehaviour mb) { mb.awoken = false; mb.started = false; mb.notifiedEnabled = false; }
            return copy;
        }

        internal static IEnumerable<FieldInfo> Fields(Type type, bool withReadonly = false)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (!f.IsInitOnly || withReadonly && f.DeclaringType.Assembly == typeof(Object).Assembly)
                        && f.Name != "<gameObject>k__BackingField")
                        yield return f;
        }

        // a copied component gets its own collections and events (runtime listeners stay with the original, saved calls
        // go to the copies), and its references into the copied tree point at the copies
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(c.GetType(), true))
            {
                var v = f.GetValue(c);
                if (v is Object o) { if (map.TryGetValue(o, out var m)) f.SetValue(c, m); }
                else if (v is Events.UnityEventBase e) f.SetValue(c, e.CopyFor(t => t is Object to && map.TryGetValue(to, out var m) ? m : t));
                else if (v is Array a)
                {
                    var copy = (Array)a.Clone();
                    for (var i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) is Object item && map.TryGetValue(item, out var mi)) copy.SetValue(mi, i);
                    f.SetValue(c, copy);
                }
                else if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) copy.Add(item is Object io && map.TryGetValue(io, out var mi) ? mi : item);
                    f.SetValue(c, copy);
                }
                else if (v != null && v.GetType().IsGenericType &&
                         (v.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>) || v.GetType().GetGenericTypeDefinition() == typeof(HashSet<>)))
                    f.SetValue(c, Activator.CreateInstance(v.GetType(), v));
            }
        }
    }
}
