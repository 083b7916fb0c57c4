/*
 * Maps the running environment to a store or social platform for platform-specific behaviour.
 * Current is recomputed on every read and checked in order: editor, Android, iOS, standalone auth
 * modes, then the OK and VK auth modes. The boolean shortcuts all compare against Current.
 */
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public static class GamePlatform
    {
        public static GamePlatformType Current
        {
            get
            {
                // The editor always yields None, so every platform flag is false there, except
                // RussianSocial.
                if (Application.isEditor) return GamePlatformType.None;
                if (Application.platform == RuntimePlatform.Android) return GamePlatformType.Android;
                if (Application.platform == RuntimePlatform.IPhonePlayer) return GamePlatformType.Ios;
				if (Platform.Standalone)
				{
					// Facebook and Steam auth map to a platform only on standalone builds.
					if (Share.AuthMode == AuthMode.Facebook) return GamePlatformType.Gameroom;
					if (Share.AuthMode == AuthMode.Steam) return GamePlatformType.Steam;
				}
                if (Share.AuthMode == AuthMode.Odnoklassniki) return GamePlatformType.Ok;
                if (Share.AuthMode == AuthMode.VK) return GamePlatformType.Vk;                
                return GamePlatformType.None;
            }
        }
        public static bool Gameroom { get { return Current == GamePlatformType.Gameroom; } }
        public static bool Steam { get { return Current == GamePlatformType.Steam; } }
        public static bool Ok { get { return Current == GamePlatformType.Ok; } }
        public static bool Google { get { return Current == GamePlatformType.Android; } }
        public static bool Amazon { get { return Current == GamePlatformType.Amazon; } }
        public static bool Samsung { get { return Current == GamePlatformType.Samsung; } }
        public static bool Ios { get { return Current == GamePlatformType.Ios; } }
        public static bool Vk { get { return Current == GamePlatformType.Vk; } }
		/// <summary>
		/// The editor counts as a Russian social platform so that those code paths can be exercised
		/// there.
		/// </summary>
		public static bool RussianSocial { get { return Application.isEditor || Ok || Vk; } }

        public static bool AnyAndroid
        {
            get { return Google || Amazon || Samsung; }
        }
    }
}
