// Stands in for Unity's Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass): there is no Java VM here,
// so calls do nothing and answer the type's default.
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }
        public string ClassName { get; }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public T Get<T>(string fieldName) => default;
        public void Set<T>(string fieldName, T val) { }
        public T GetStatic<T>(string fieldName) => default;
        public void SetStatic<T>(string fieldName, T val) { }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Combine does nothing in this stub, whereas Unity merges the static meshes under the root
        /// into batches.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
