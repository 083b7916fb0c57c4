/*
 * Stable A/B split assignments for each user, keyed by name. CheckSplit and CheckSplitInt first
 * return a result saved in UserLocalData. Otherwise, users above HQ level 2 get the default. Users
 * at level 2 or below are assigned from their id and a server client setting, and the result is
 * saved and reported to statistics. The named wrappers fix each split's key, modulus, default and
 * statistic labels; several return constants.
 */
using Unity.Statistics;

namespace BelriNex.Unity.Game.Common
{
	public static class SplitUtils
	{
		public static bool HasSplit(string key)
		{
			// True if a result is saved locally or the server sends a setting for this key.
			return UserLocalData.GetSplit(key) != null || Share.Client.ClientSettings(key) != null;
		}

		public static bool CheckSplit(string key, int mod, bool def, string trueSplit, string falseSplit)
		{
			bool? saved = UserLocalData.GetSplit(key);
			if (saved != null)
			{
				return saved.Value;
			}
			// Only users with no saved result and HQ level 2 or lower can be assigned; everyone
			// else gets def, which is not saved.
			if (Share.User.HqLevel > 2)
			{
				return def;
			}

			object settingsValue = Share.Client.ClientSettings(key);
			bool catched = def;
			// A setting that is missing or not a long leaves def in place and saves nothing, so
			// assignment is tried again on a later call.
			if (settingsValue is long)
			{
				int targetValue = (int) (long) settingsValue;
				// Example: mod 7, setting 3 and Id.Lo 12 give 12 % 7 = 5, which is at least 3, so
				// the user is in the true group.
				catched = Share.User.Id.Lo%mod >= targetValue;
				UserLocalData.SaveSplit(key, catched);
				if (catched && trueSplit != null)
				{
					Share.Statistic.Split(trueSplit);
				}
				else if (!catched && falseSplit != null)
				{
					Share.Statistic.Split(falseSplit);
				}
			}
			return catched;
		}
		
		public static int CheckSplitInt(string key, int mod, int div, int def, string splitBase)
		{
			int? saved = UserLocalData.GetSplitInt(key);
			if (saved != null)
			{
				return saved.Value;
			}
			if (Share.User.HqLevel > 2)
			{
				return def;
			}

			object settingsValue = Share.Client.ClientSettings(key);
			int catched = def;
			if (settingsValue is long)
			{
				int targetValue = (int) (long) settingsValue;
				// Example: mod 41, div 7, setting 5 and Id.Lo 100 give (105 % 41) / 7 = 23 / 7 =
				// 3, which is saved and reported as splitBase + "3".
				catched = (int) ((Share.User.Id.Lo+targetValue) % mod) / div;
				UserLocalData.SaveSplit(key, catched);
				Share.Statistic.Split(splitBase + catched);
			}
			return catched;
		}
		
		public static bool CongratulationsEnabled()
		{
			return true;
		}

		public static bool TipsAutoArrowEnabled()
		{
			return CheckSplit("arrow", 37, true, "arrow1", "arrow0");
		}

		public static bool SocialPostsOn()
		{
			return true;
		}

		public static bool NoAds()
		{
			return false;
		}

		public static bool RichBuilderSplit()
		{
			return CheckSplit("splitBR1", 7, false, "rb1plus", "rb1");
		}

		public static bool BuilderSplit()
		{
			return CheckSplit("splitB1", 7, true, "b1plus", "b1");
		}

		public static bool BuilderOfferLater()
		{
			return CheckSplit("offl", 23, true, "offl1", "offl0");
		}
		
		public static bool NewPvpOrPve()
		{
			return true;
		}

		public static bool SplitTargetFps(string name)
		{
			// The name serves both as the split key and as the prefix of its statistic labels.
			return CheckSplit(name, 31, false, name + "1", name + "0");
		}

		public static int SplitNotifications()
		{
			return CheckSplitInt("push", 41, 7, 0, "push");
		}
		
		public static int PveMapSplit()
		{
			return 0;
		}

		public static int FreeShortImmediates()
		{
			return 0;
		}
		
		public static bool MusicOn()
		{
			return CheckSplit("mus", 13, false, "mus1", "mus0");
		}
		
		public static bool SoundOn()
		{
			return CheckSplit("snd", 11, false, "snd1", "snd0");
		}
		
		public static bool ShowEditorOnLevel2()
		{
			return CheckSplit("edt", 17, false, "edt1", "edt0");
		}
		
		public static bool ShowShieldMessage()
		{
			return CheckSplit("shld", 29, false, "shld1", "shld0");
		}
	}
}
