/*
 * Static helpers that link game events (achievements, quests, PvE victories, friend invites) to
 * the current social network in Share.Socnet, with a separate Facebook route through
 * FacebookAdapter when the account is linked to Facebook. They build Facebook share URLs and pick
 * a group link, icon, wall-post text and image for each platform. Group and settings quests are
 * answered through callbacks. Static state ties calls together: _facebookLiked is set by
 * NavigateToGroup and read by CheckForGroupQuestComplete, _invitedAction is stored by
 * OpenFacebookInviteFriend and run by OnFacebookInvited, and _settingsQuestCompletedResponce is
 * held between CheckForSocnetSettingsQuestCompleted and VkSettingsResponse. Share toggles are
 * stored in PlayerPrefs under a separate key for each platform.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Ui.Home;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Social;
using Unity.Statistics;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Common
{
	public static class SocnetUtils
	{
		public const string GroupUrlVkontakte = "https://vk.com/example_game";
		private const string VkontakteWallPostImg = "VK_WALLPOST_PHOTO_ID";
		private const string VkontakteGroupId = "VK_GROUP_ID";
		/// <summary>
		/// Passed to the settings box and then used as a bit mask in VkSettingsResponse, which
		/// needs every one of its bits to be granted.
		/// </summary>
		private const int VkPermissions = 257;
		
		public const string GroupUrlOdnoklassniki = "https://ok.ru/group/OK_GROUP_ID";
		private const string OdnoklassnikiWallPostImg = "https://cdn.game.example/odnoklassniki/wallpost.jpg";
		private const string OdnoklassnikiGroupId = "OK_GROUP_ID";
		
		private const string FacebookWallPostImg = "https://cdn.game.example/fb_wallpost.jpg";
		public const string FacebookGameroomUrl = "https://apps.facebook.com/example_game/";
		public const string FacebookGroupUrl = "https://www.facebook.com/example-game-page/";
		/// <summary>
		/// {0} is the Facebook app id and {1} the good id.
		/// </summary>
		private const string FacebookPayUrl = "https://cdn.game.example/fb_{0}/pay/{1}.html";
		/// <summary>
		/// {0} is the app id, {1} the achievement enum name and {2} the level.
		/// </summary>
		private const string FacebookAchieveUrl = "https://cdn.game.example/fb_{0}/achievements/{1}.{2}.html";
		private const string FacebookVictoryUrl = "https://cdn.game.example/fb_{0}/pve_celebrate.html";

		/// <summary>
		/// Set only when NavigateToGroup opens the Facebook group, and reported as the Facebook
		/// group-quest result. It is kept in memory only and is not persisted.
		/// </summary>
		private static bool _facebookLiked;

		/// <summary>
		/// The full pref name is this prefix, then the platform enum name, then the numeric share
		/// type. For example, BattleWin on Vkontakte gives "WallpostShareTypeVkontakte2".
		/// </summary>
		private const string ShareTogglePrefNamePrefix = "WallpostShareType";

		public const ulong SteamId = 630140;
		public const ulong SteamIdLobby = 103582791459348118;
		
// ==================================== FB

		public static string GetFacebookPayUrl(string appId, string goodId)
		{
			return string.Format(FacebookPayUrl, appId, goodId);
		}

		public static string GetFacebookAchieveUrl(string appId, AchievementId id, int level)
		{
			// The id is formatted by its enum name. For example, app "123", AchievementId.Units
			// and level 2 give a path ending in "fb_123/achievements/Units.2.html".
			return string.Format(FacebookAchieveUrl, appId, id, level);
		}
		
		public static string GetFacebookVictoryUrl(string appId)
		{
			return string.Format(FacebookVictoryUrl, appId);
		}

// ==================================== Steam
		
		public static void OpenSteamGame()
		{
			RateMeUtils.OpenLinkAtNewTab("http://store.steampowered.com/app/" + SteamId);
		}
		
// ==================================== Achievements Wall Posts

		public static bool CanWallPost
		{
			get
			{
				// && binds tighter than ||, so this is true either when the current socnet allows
				// wall posts or when Facebook is enabled and linked, even if there is no socnet at
				// all.
				return Share.Socnet != null && Share.Socnet.CanWallPost || FacebookAdapter.Enabled && PlatformLoginUtils.Linked2Facebook;
			}
		}
		
		public static void OnGetAchievement(AchievementId id, int level, bool share)
		{
			// The social achievement is unlocked whatever the value of share. The wall post below
			// happens only for socnets other than Facebook.
			PlatformLoginUtils.UnlockSocialAchievement(id, level, share);

			// The Socnet null check is still needed, because CanWallPost can be true through the
			// Facebook link when no socnet is set.
			if (share && CanWallPost && Share.Socnet != null)
			{
				if (Share.Socnet.Type == SocnetPlatform.Facebook)
				{
					return;
				}
				DoWallPostAchievement(GetAchievementDescription(id, level));
			}
		}
		
		public static void OnGetQuestAchievement(int quest, bool share)
		{
			if (share && CanWallPost && Share.Socnet != null)
			{
				if (Share.Socnet.Type == SocnetPlatform.Facebook)
				{
					return;
				}
				DoWallPostAchievement(GetBaseQuestDescription(quest));
			}
		}

		/// <summary>
		/// Returns null when there is no client. The group quest on a Facebook socnet looks up its
		/// name with an "_pagefb" suffix in the "Quest.Info" texts.
		/// </summary>
		public static string GetBaseQuestDescription(int quest)
		{
			if (Share.Client == null)
			{
				return null;
			}

			Quest q = Share.ConfigCity.Quest[quest];
			string questLang = q.Name;
			if (quest == QuestsUtils.GroupQuest && Share.Socnet != null && Share.Socnet.Type == SocnetPlatform.Facebook)
			{
				questLang += "_pagefb";
			}
			return Lang.Instance.TryGetText("Quest.Info",questLang);
		}

		public static string GetAchievementDescription(AchievementId id, int level)
		{
			if (Share.Client == null)
			{
				return null;
			}

			// Achievement levels are indexed from zero by the enum's int value. A missing entry or
			// a level past the end logs a warning and returns null.
			AchievementLevel[] a = Share.ConfigCity.Achievement.Achievements[(int)id];
			if (a == null || a.Length <= level)
			{
				Debug.LogWarning("Undefined achieve id=" + id + " level" + level);
				return null;
			}
			
			AchievementLevel al = a[level];
			string fmt = "Achievements.Text." + id;
			// A missing localization key gives null, which AchievementPostText turns into empty
			// text.
			if (!Lang.Instance.ContainsKey(fmt) )
			{
				return null;
			}

			// The Units achievement shows the display name of the unit whose weapon value is
			// al.Value. Every other achievement shows the number with space separators.
			string value = id == AchievementId.Units
				? Share.ConfigCity.GetWeaponDescription(WeaponType.Unit, al.Value).DisplayName()
				: al.Value.ToStringWithSpaces();
			return Lang.Instance.Format(fmt, value);
		}

// ==================================== FB Invite
		private static Action _invitedAction;
		
#region FB Invite
		public static void OpenFacebookInviteFriend(Action invitedAction = null)
		{
			// Overwrites any earlier callback, and clears it when none is given.
			_invitedAction = invitedAction;
			// The friend list starts loading here only if it has not been loaded yet.
			if (SocialFriendUtils.MyFriendsInApp == null)
			{
				SocialFriendUtils.LoadMyFriends();
			}
			FacebookAdapter.InviteFriend(OnFacebookInvited);
		}
#endregion


// ==================================== FB victory
#region wallpost
		public static void DoWallPostPveBattleVictory()
		{
			if (!CanWallPost)
			{
				return;
			}

			// Facebook route: it sends a statistic, then posts the victory page with delayFirst
			// set, and the result arrives in OnFbPostVictory. Any other socnet gets a plain wall
			// post with localized text and image.
			if (Share.Socnet != null && Share.Socnet.Type == SocnetPlatform.Facebook ||
			    FacebookAdapter.Enabled && PlatformLoginUtils.Linked2Facebook)
			{
				Share.Statistic.SendRepeatingEvent("fb_wallpost", new  System.Collections.Generic.Dictionary<string, string>{{"content","victory"}});
				string url = GetFacebookVictoryUrl(FacebookAdapter.AppId);
				const bool delayFirst = true;
				FacebookAdapter.PostVictory(url, delayFirst, OnFbPostVictory);
			}
			else if (Share.Socnet != null)
			{
				Share.Socnet.DoPostWall(PveBattleVictoryPostText, PveBattleVictoryPostTitle, PveBattleVictoryImgUrl);
			}
		}
#endregion

		
// ==================================== Settings window paged

		public static Sprite SocnetIcon
		{
			get
			{
				if (Share.Socnet == null)
				{
					// With no socnet, the Facebook icon is shown only when the Facebook adapter is
					// enabled.
					return FacebookAdapter.Enabled
						? Share.PrefabLinks.UiLinks.Sprites.SocnetFacebookIcon
						: null;
				}
				// Platforms not listed here, such as Steam, fall through to null.
				switch (Share.Socnet.Type)
				{
				case SocnetPlatform.Vkontakte:
					return Share.PrefabLinks.UiLinks.Sprites.SocnetVkIcon;
				case SocnetPlatform.MailRu:
					return Share.PrefabLinks.UiLinks.Sprites.SocnetMailruIcon;
				case SocnetPlatform.Odnoklassniki:
					return Share.PrefabLinks.UiLinks.Sprites.SocnetOdnoklassnikiIcon;
				case SocnetPlatform.Facebook:
					return Share.PrefabLinks.UiLinks.Sprites.SocnetFacebookIcon;
				}

				return null;
			}
		}

		/// <summary>
		/// Only Vkontakte, Odnoklassniki and Facebook have a group link; any other platform, or no
		/// socnet, opens nothing. For Facebook, opening the link alone marks the group as liked,
		/// and the group quest later reports that.
		/// </summary>
		public static void NavigateToGroup()
		{
			string url = null;
			if (Share.Socnet != null)
			{
				switch (Share.Socnet.Type)
				{
					case SocnetPlatform.Vkontakte:
						url = GroupUrlVkontakte;
						break;
					case SocnetPlatform.Odnoklassniki:
						url = GroupUrlOdnoklassniki;
						break;
					case SocnetPlatform.Facebook:
						url = FacebookGroupUrl;
						_facebookLiked = true;
						break;
				}
			}
			if (url != null)
			{
				RateMeUtils.OpenLinkAtNewTab(url);
			}
		}

		public static void ShowSettingsWindow()
		{
			if (Share.Socnet == null)
			{
				return;
			}
			switch (Share.Socnet.Type)
			{
				// Only Vkontakte has a settings box; the cast depends on the Vkontakte socnet
				// being a VkontakteManager.
				case SocnetPlatform.Vkontakte:
					((VkontakteManager) Share.Socnet).ShowSettingsBox(VkPermissions);
					break;
				default:
					Debug.LogError("ShowSettingsWindow at unknon socnet=" + Share.Socnet.Type);
					break;
			}
		}
		
		/// <summary>
		/// Vkontakte and Odnoklassniki ask the socnet about group membership, Facebook reports
		/// _facebookLiked, and Steam reports false. With no socnet, response is never called. Any
		/// other platform throws.
		/// </summary>
		public static void CheckForGroupQuestComplete(Action<bool> response)
		{
			if (Share.Socnet == null)
			{
				return;
			}
			switch (Share.Socnet.Type)
			{
				case SocnetPlatform.Vkontakte:
					Share.Socnet.IsGroupMember(VkontakteGroupId, response);
					break;
				case SocnetPlatform.Odnoklassniki:
					Share.Socnet.IsGroupMember(OdnoklassnikiGroupId, response);
					break;
				case SocnetPlatform.Facebook:
					if (response != null)
					{
						response(_facebookLiked);
					}
					break;
				case SocnetPlatform.Steam:
					if (response != null)
					{
						response(false);
					}
					break;
				default:
					throw new Exception("Undefined Socnet.IsGroupMember " + Share.AuthMode);
			}
		}
		
		private static Action<bool> _settingsQuestCompletedResponce;

		/// <summary>
		/// With no socnet, false is reported at once and nothing is stored. Vkontakte answers later
		/// through VkSettingsResponse. Every other platform gets false at once.
		/// </summary>
		public static void CheckForSocnetSettingsQuestCompleted(Action<bool> response)
		{
			if (Share.Socnet == null)
			{
				if (response != null)
				{
					response(false);
				}
				return;
			}
			_settingsQuestCompletedResponce = response;
			switch (Share.Socnet.Type)
			{
				case SocnetPlatform.Vkontakte:
					VkontakteManager vkontakte = (VkontakteManager) Share.Socnet;
					vkontakte.GetUserSettings(VkSettingsResponse);
					break;
				default:
					// The field is cleared before the callback runs, so a call to this method made
					// from inside the callback keeps its own stored response.
					Action<bool> r = _settingsQuestCompletedResponce;
					_settingsQuestCompletedResponce = null;
					if (r != null)
					{
						r(false);
					}
					break;
			}
		}

		public static bool GetShareToggle(WallpostShareType shareType)
		{
			// SocialPostsOn returns true, so a platform with no saved choice starts shared on
			// unless the Facebook adapter is enabled. A saved value always wins over this default.
			bool shareEnableAsDefault = !FacebookAdapter.Enabled && SplitUtils.SocialPostsOn();
			string prefname = GetShareTogglePrefsName(shareType);
			return PlayerPrefs.GetInt(prefname, shareEnableAsDefault ? 1 : 0) != 0;
		}
		
		public static void SetShareToggle(WallpostShareType shareType, bool isOn)
		{
			string prefname = GetShareTogglePrefsName(shareType);
			PlayerPrefs.SetInt(prefname, isOn ? 1 : 0);
		}
		
		private static string GetShareTogglePrefsName(WallpostShareType shareType)
		{
			// With no socnet, the key is filed under Facebook, matching the FacebookAdapter path.
			SocnetPlatform socnetPlatform = Share.Socnet == null ? SocnetPlatform.Facebook : Share.Socnet.Type;
			return ShareTogglePrefNamePrefix + socnetPlatform + ((int)shareType);
		}

		private static void VkSettingsResponse(int permissions)
		{
			// A reply that arrives when no request is pending is ignored. Clearing before invoking
			// means one request is answered at most once.
			if (_settingsQuestCompletedResponce == null)
			{
				return;
			}
			Action<bool> r = _settingsQuestCompletedResponce;
			_settingsQuestCompletedResponce = null;
			// True only when every bit of VkPermissions is present in the granted mask; extra
			// granted bits do not matter.
			r((permissions & VkPermissions) == VkPermissions);
		}
		
		private static string GetSocnetText(string key, SocnetPlatform type)
		{
			// For any type other than Unknown, the suffix is the current Share.Socnet type name,
			// lowercased when the key is built. For example, the achievement title on Vkontakte
			// first tries "Socnet.WallPost.achievement_title_vkontakte".
			string socnetNameSufix = type != SocnetPlatform.Unknown ? Share.Socnet.Type.ToString() : string.Empty;

			string res = Lang.Instance.TryGetText(key + "_" + socnetNameSufix.ToLower());
			// If the platform-specific text is missing or empty, the plain key's translation is
			// used.
			return string.IsNullOrEmpty(res) ? key.Lang() : res;
		}
		
		private static void DoWallPostAchievement(string achievementDescription)
		{
			if (Share.Socnet != null)
			{
				Share.Socnet.DoPostWall(AchievementPostText(achievementDescription), AchievementPostTitle, AchievementImgUrl);
			}
		}
		
		public static bool FacebookLastAuthenticated()
		{
			// True only when Facebook is enabled and the last login was through it, except in
			// standalone builds outside Gameroom.
			bool a = FacebookAdapter.Enabled && FacebookAdapter.LastAuthenticate;
			if (a)
			{
				if (Platform.Standalone && !GamePlatform.Gameroom)
				{
					a = false;
				}	
			}
			return a;
		}

		private static string AchievementPostText(string achievementDescription)
		{
			// The description is wrapped in double quotes before it goes into {0} of the localized
			// template; null or empty becomes empty text.
			string achievementDescriptionText = !string.IsNullOrEmpty(achievementDescription) ? "\"" + achievementDescription + "\"" : string.Empty;

			return string.Format(GetSocnetText("Socnet.WallPost.achievement_text", Share.Socnet.Type),
				achievementDescriptionText);
		}

		private static string AchievementPostTitle
		{
			get { return GetSocnetText("Socnet.WallPost.achievement_title", Share.Socnet.Type); }
		}
		
		private static string PveBattleVictoryPostText
		{
			get { return GetSocnetText("Socnet.WallPost.pve_battle_victory_text",Share.Socnet.Type); }
		}
		
		private static string PveBattleVictoryPostTitle
		{
			get { return GetSocnetText("Socnet.WallPost.pve_battle_victory_title",Share.Socnet.Type); }
		}
		
		private static string AchievementImgUrl
		{
			get 
			{
				// Platforms without a wall-post image, such as MailRu, get null.
				// PveBattleVictoryImgUrl below reuses this same choice.
				switch (Share.Socnet.Type)
				{
					case SocnetPlatform.Vkontakte:
						return VkontakteWallPostImg;
					case SocnetPlatform.Odnoklassniki:
						return OdnoklassnikiWallPostImg;
					case SocnetPlatform.Facebook:
						return FacebookWallPostImg;
				}
				return null;
			}
		}

		private static string PveBattleVictoryImgUrl
		{
			get 
			{
				return AchievementImgUrl;
			}
		}

		private static void OnFbPostVictory(bool success)
		{
			Debug.Log("[FB] SocnetUtils.OnFbPostVictory="+success);
			
			// Logs the outcome as "1" or "0".
			Share.Statistic.SendRepeatingEvent("fb_wallpost_result", new System.Collections.Generic.Dictionary<string, string>
			{
				{"result", success ? "1" : "0"}
			});

			if (success)
			{
				Ui.Home.AchievementsScene.CompleteFacebookWallpostQuest();
			}
			else
			{
				// On failure, battle-win sharing is switched off and saved under the current
				// platform's key.
				SetShareToggle(WallpostShareType.BattleWin, false);
			}
		}

		public enum WallpostShareType
		{
			/// <summary>
			/// The numeric values 0, 1 and 2 become part of the share toggle pref names, so
			/// reordering these members changes the saved keys.
			/// </summary>
			Undefined,
			Achievement,
			BattleWin
		}
		
// ==================================== FB Invite impl
#region FB Invite impl
		private static void OnFacebookInvited(string[] ids)
		{
			// A null ids array skips saving but still runs the callback.
			if (ids != null)
			{
				System.Collections.Generic.List<string> myInvitedFriends = null;
				foreach (string id in ids)
				{
					// Only ids whose friend level is below 2 are saved. The list is created
					// lazily, so AddInvitedFriends is not called when no id qualifies.
					if (SocialFriendUtils.GetIdMyFriendLevel(id) < 2)
					{
						if (myInvitedFriends == null)
						{
							myInvitedFriends = new System.Collections.Generic.List<string>();
						}
						myInvitedFriends.Add(id);
						Debug.Log("[FB] Save invited " + id);
					}
					else
					{
						Debug.Log("[FB] Skip invited " + id);
					}
				}
				if (myInvitedFriends != null)
				{
					InvitedFriends.AddInvitedFriends(SocnetPlatform.Facebook, myInvitedFriends.ToArray());
				}
			}
			
			// The callback stays set after it runs, until the next OpenFacebookInviteFriend
			// replaces it.
			if (_invitedAction != null)
			{
				_invitedAction();
			}
		}
#endregion
	}
}
