/*
 * Reads Android device details and writes to the clipboard through Unity's Java interop classes,
 * so these methods work only in an Android player.
 */
using UnityEngine;

namespace Unity.Utils
{
    public static class AndroidUtils
    {
        public static int GetApiLvl()
        {
            using (AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"))
            {
                return version.GetStatic<int>("SDK_INT");
            }
        }

        /// <summary>
        /// getMemoryInfo fills the passed MemoryInfo object in place, and its fields are read
        /// afterwards.
        /// </summary>
        public static void GetMemoryParameters(out long totalMemory, out long availableMemory)
        {
            AndroidJavaObject memoryInfo = new AndroidJavaObject("android.app.ActivityManager$MemoryInfo");

            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")
                    .Call<AndroidJavaObject>("getSystemService", "activity")
                    .Call("getMemoryInfo", memoryInfo)
                    ;
            }

            // totalMem is read only from API level 16 up. Below that, the total comes from
            // SystemInfo.systemMemorySize, which is in megabytes, while availMem is in bytes.
            if (GetApiLvl() >= 16)
            {
                totalMemory = memoryInfo.Get<long>("totalMem");
            }
            else
            {
                totalMemory = SystemInfo.systemMemorySize;
            }

            availableMemory = memoryInfo.Get<long>("availMem");
        }

        
        public static void CopyToClipboard(string text)
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                // The clipboard work is posted to the Android UI thread, so it runs after this
                // method returns; the lambda captures activity and text.
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    AndroidJavaObject clipboard = activity.Call<AndroidJavaObject>("getSystemService", "clipboard");
                    AndroidJavaClass class_ClipData = new AndroidJavaClass("android.content.ClipData");
                    AndroidJavaObject ClipData = class_ClipData.CallStatic<AndroidJavaObject>("newPlainText", "BelriNex.ClipData",
                        text);
                    clipboard.Call("setPrimaryClip", ClipData);
                }));
            }
        }
    }
}
