/*
 * Keeps one persistent MonoBehaviour that rebroadcasts Unity's per-frame update, destroy and
 * application pause callbacks as C# events, so plain classes can subscribe without components of
 * their own.
 */
using System;
using UnityEngine;

namespace Unity.GameEngine
{
    public class MonoBehaviourEvents : MonoBehaviour
    {
        private static MonoBehaviourEvents _instance;

        public event Action OnUpdate;
        public event Action OnAppDestroy;
        public event Action<bool> OnAppPause;

        public static MonoBehaviourEvents Instance
        {
            get
            {
                // Created on first access as a hidden object that survives scene loads.
                if (_instance == null)
                {
                    var go = new GameObject("MonoBehaviourEvents");
                    _instance = go.AddComponent<MonoBehaviourEvents>();
                    go.hideFlags = HideFlags.HideInHierarchy;

                    DontDestroyOnLoad(go);
                }

                return _instance;
            }
        }

        #region mono callbacks

        public void Awake()
        {
            if (_instance == null)
                _instance = this;
            else if (_instance != null && _instance != this)
                Destroy(gameObject);
        }

        public void Update()
        {
            if (OnUpdate != null)
                OnUpdate();
        }

        public void OnDestroy()
        {
            if (OnAppDestroy != null)
                OnAppDestroy();
        }

        public void OnApplicationPause(bool paused)
        {
            if (OnAppPause != null)
                OnAppPause(paused);
        }

        #endregion
    }
}
