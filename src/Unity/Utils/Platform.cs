/*
 * Answers platform questions from Unity's Application and SystemInfo. It also provides a
 * low-memory flag that can be set explicitly or is otherwise estimated.
 */
using UnityEngine;

namespace Unity.Utils {
	public static class Platform {
		/// <summary>
		/// 0 means unset, 1 means set to true and 2 means set to false. Only the HasLowMemory
		/// setter writes it.
		/// </summary>
		static int _hasLowMemory;

		public static bool Web { get { return Application.platform == RuntimePlatform.WebGLPlayer; } }
		public static bool Mobile { get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; } }
		public static bool Android { get { return Application.platform == RuntimePlatform.Android; } }
		public static bool IPhone { get { return Application.platform == RuntimePlatform.IPhonePlayer; } }

		public static bool Standalone {	get {
			var p = Application.platform;
			return p == RuntimePlatform.WindowsPlayer || p == RuntimePlatform.OSXPlayer || p == RuntimePlatform.LinuxPlayer;
		} }

		public static bool Editor { get { return Application.isEditor; } }

		public static bool WebWithEditor { get { return Web; } }
		public static bool StandaloneWithEditor { get { return Standalone; } }
		public static bool MobileWithEditor { get { return Mobile; } }
		public static bool AndroidWithEditor { get { return Android; } }
		public static bool IPhoneWithEditor { get { return IPhone; } }

		public static bool HasVideoAds { get { return IPhone || Android || Editor; } }

		/// <summary>
		/// Гарантированно установленное разработчиком значение. Иные -- оценка.
		/// </summary>
		public static bool HasLowMemory {
			// An explicit value wins. Otherwise the editor and WebGL always count as low-memory,
			// and mobile counts only with 1024 MB of system memory or less, since && binds tighter
			// than ||.
			get { return _hasLowMemory != 0 ? _hasLowMemory == 1 : Editor || Web || Mobile && SystemInfo.systemMemorySize <= 1024; }
			set { _hasLowMemory = !value ? 2 : 1; }
		}
	}
}
