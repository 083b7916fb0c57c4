// Stands in for Unity's scene management (UnityEngine.SceneManagement): one scene at a time, made of the live root objects; no scene files.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Keeps one active scene whose roots are the live parentless objects; a Single load destroys
    /// them at once and raises the scene events.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public string path => name;
        public int buildIndex { get; internal set; }
        /// <summary>
        /// Always true, unlike Unity, where unloaded scenes give false.
        /// </summary>
        public bool isLoaded => true;
        public bool IsValid() => name != null;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects() =>
            GameObject.All.Where(g => !g.destroyed && g.transform.parent == null && !g.dontDestroyOnLoad).ToArray();
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "Main", buildIndex = 0 };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => 1;
        public static Scene GetActiveScene() => active;
        public static bool SetActiveScene(Scene scene) { var old = active; active = scene; activeSceneChanged?.Invoke(old, scene); return true; }
        public static Scene GetSceneAt(int index) => active;
        public static Scene GetSceneByName(string name) => active.name == name ? active : default;

        // a single load destroys the objects not kept by DontDestroyOnLoad; nothing is read, as no scene files exist here
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Load(sceneName, -1, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Load("Scene" + sceneBuildIndex, sceneBuildIndex, mode);
        /// <summary>
        /// Loads at once, whereas Unity completes loading in a later frame.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadScene(sceneName, mode); return new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode = LoadSceneMode.Single) { LoadScene(index, mode); return new AsyncOperation(); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => new AsyncOperation();
        static void Load(string name, int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                var old = active;
                foreach (var root in old.GetRootGameObjects()) Object.DestroyImmediate(root);
                sceneUnloaded?.Invoke(old);
                active = new Scene { name = name, buildIndex = index };
                activeSceneChanged?.Invoke(old, active);
            }
            sceneLoaded?.Invoke(active, mode);
        }
    }
}
