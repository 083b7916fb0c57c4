/*
 * Returns an identifier kept in PlayerPrefs. On the first call it builds one from "ANDROID_", the
 * local time in round-trip format with colons turned into dashes, and a random number, then stores
 * it.
 */
using UnityEngine;
using System;

namespace Unity.GameEngine
{
    public static class DeviceId
    {
        public static string GetDeviceUniqueIdentifier()
        {
            string id = PlayerPrefs.GetString("identifier");

            if (string.IsNullOrEmpty(id))
            {
                id = "ANDROID_" + System.DateTime.Now.ToString("o").Replace(':', '-') + "_" + UnityEngine.Random.Range(0, int.MaxValue);

                PlayerPrefs.SetString("identifier", id);
            }
            
            return id;
        }
    }
}
