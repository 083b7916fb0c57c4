/*
 * A self-creating MonoBehaviour singleton for account, friend, achievement and lobby calls. Each
 * query here returns an empty value (null, no items, 0 or false) and the other calls do nothing.
 * Instance builds a GameObject carrying the component on first use, and Awake destroys any second
 * copy. Initialized reads Instance, so checking it creates the object, and it stays false because
 * Awake is its only writer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
	public class SteamAdapter : MonoBehaviour
    {
        private static SteamAdapter _instance;
        public static bool Initialized
        {
			get { return Instance._initialized; }
        }

		public static SteamAdapter Instance
		{
			get
			{
				// Unity's null check also treats a destroyed adapter as null, so a new one is
				// created.
				if (_instance == null)
				{
                    var go = new GameObject("SteamManager");
                    _instance = go.AddComponent<SteamAdapter>();
				}
				return _instance;
			}
		}

        private bool _initialized;
        public static ulong SteamAppId
        {
            get { return _steamAppId; }
            set { _steamAppId = value; }
        }
        /// <summary>
        /// Static, so it can be set before any instance exists.
        /// </summary>
        private static ulong _steamAppId;

        public void Awake()
        {
            // Unity's object comparison is used, so a destroyed earlier instance does not block
            // this one.
            if (_instance != null && _instance != this)
            {
                UnityEngine.Debug.LogError("[Steam] Destroy second SteamAdapter");
                Destroy(gameObject);
                return;
            }
            _instance = this;
            UnityEngine.Debug.LogError("[Steam] Disabled");
            _initialized = false;
        }

        public Texture2D GetAvatar(ulong steamUserId)
        {
            return null;
        }

        public string GetFriendName(ulong steamUserId)
        {
            return null;
        }

        public IEnumerable<ulong> GetFriends(int friendFlags)
        {
			yield break;
        }

        public ulong GetUserSteamId()
        {
            return 0;
        }

        public void GetAuthSessionTicket(Action<string> handler)
        {
        }

        public void OpenInviteDialog(ulong steamIdLobby)
        {
        }

        public bool GetAchievement(string achieve)
        {
            return false;
        }

        public void SetAchievement(string achieve)
        {
        }
    }
}
