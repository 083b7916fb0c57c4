/*
 * Scene that holds the achievements layer, plus static helpers that close quests finished outside
 * the game. Each activation runs CheckExternal. When a session is ready and no battle runs, it
 * looks at the taken quests and closes those whose outside condition holds: the rating quest,
 * group and permission quests on web or standalone, the account-link quest on mobile, and a
 * throttled invited-friends achievement update on mobile and standalone. Some checks answer later
 * through the result callbacks, which confirm the quest is still taken before closing it. All
 * closing goes through PveTapClose, which repeats the readiness check.
 */
using Common.Nexus;
using static BelriNex.Unity.Game.Share;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using UnityEngine;
using Unity.GameEngine;
using Unity.Social;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class AchievementsScene : SceneBase
	{
		private readonly AchievementsLayer _layer;

		#region IMPLEMENTATION

		public AchievementsScene()
			: base("Achievements", BackingSceneMode.Transparent)
		{
			// The layer is created with the scene and calls OnClose when its close button is used.
			_layer = this.InstantiateLayer<AchievementsLayer>(Share.UiLayerManager, LayerUiMode.Base);
			_layer.Init(OnClose);
		}

		public void ScrollToFirstUncollected()
		{
			_layer.AchievementsScroll.ScrollToFirstUncollected();
		}

		#endregion

		#region HELPERS

		public static void CheckExternal()
		{
			// Nothing is checked while a battle runs or the session isn't ready.
			if (!CanCloseQuest)
			{
				return;
			}

			var taken = Quests.Taken;

			// rate belrinex
			if (taken.Contains(QuestsUtils.RateGameQuest))
			{
				if (RateBelriNex.Rated())
				{
					PveTapClose(QuestsUtils.RateGameQuest);
				}
			}

			if (Platform.Web)
			{
				// group
				if (taken.Contains(QuestsUtils.GroupQuest))
				{
					SocnetUtils.CheckForGroupQuestComplete(GroupResult);
				}

				if (taken.Contains(QuestsUtils.SocPermissionsQuest))
				{
					QuestsUtils.CheckForSocnetSettingsQuestCompleted(SocPermissionsResult);
				}
			}
			else
			if (Platform.Mobile)
			{
				if (taken.Contains(QuestsUtils.AssignFacebookQuest))
				{
					if (FacebookAdapter.LastAuthenticate)
					{
						PveTapClose(QuestsUtils.AssignFacebookQuest);
					}
				}

				CheckInvitedFriendsAchieve();
			}
			else
			if (Platform.Standalone)
			{
				if (taken.Contains(QuestsUtils.GroupQuest))
				{
					SocnetUtils.CheckForGroupQuestComplete(GroupResult);
				}

				CheckInvitedFriendsAchieve();
			}
		}

		private static float _lastTimeCheckInvitedFriendsAchieve;

		private static void CheckInvitedFriendsAchieve()
		{
			if (Share.Client == null ||
				Share.User == null ||
				!Share.Client.SessionActive ||
				!SocnetUtils.FacebookLastAuthenticated())
			{
				return;
			}

			// A zero timestamp means no earlier check, so the first call always goes through.
			if (_lastTimeCheckInvitedFriendsAchieve > 0.0f)
			{
				// Allows at most one invited-friends request per 300 seconds of real time; for
				// example, a check at 100 s blocks further ones until 400 s.
				if ((Time.realtimeSinceStartup - _lastTimeCheckInvitedFriendsAchieve) < 300.0f)
				{
					return;
				}
			}

			// Stamped before the request, so a request that never answers still counts toward the
			// throttle.
			_lastTimeCheckInvitedFriendsAchieve = Time.realtimeSinceStartup;

			// No request is made once the friends achievement has reached level 3.
			if (User.Achievements[AchievementId.FacebookFriends].Level < 3)
			{
				const SocnetPlatform platformFacebook = SocnetPlatform.Facebook;
				SocialFriendUtils.CheckInvitedFirends(platformFacebook, OnMyInvitedFriends);
			}
		}

		public static void CompleteFacebookWallpostQuest()
		{
			if (Quests.IsTaken(QuestsUtils.FacebookWallPostQuest))
			{
				// Unlike the other quests, this one also collects its reward immediately.
				PveTapClose(QuestsUtils.FacebookWallPostQuest, true);
			}
		}

		#endregion

		#region UI_HANDLERS

		private void OnClose()
		{
			// When QuestsUtils reports the achievements tutorial step, closing the screen also
			// closes the current tutorial quest.
			if (QuestsUtils.IsTutorialAchieves())
			{
				PveTapClose(QuestsUtils.TutorialQuest());
			}

			Close();
		}

		private static void OnMyInvitedFriends(int count)
		{
			if (Share.Client == null ||
				Share.User == null)
			{
				return;
			}

			// Only ever raises the achievement; a count not above the stored value sends nothing.
			if (User.Achievements[AchievementId.FacebookFriends].Value < count)
			{
				Share.Client.UpdateAchievement(AchievementId.FacebookFriends, count);
			}
		}

		private static void GroupResult(bool res)
		{
			if (res)
			{
				// The quest may have closed while waiting for the answer, so it is checked again.
				if (User.Pve.Quests.Taken.Contains(QuestsUtils.GroupQuest))
				{
					PveTapClose(QuestsUtils.GroupQuest);
				}
			}
		}

		private static void SocPermissionsResult(bool res)
		{
			if (res)
			{
				if (User.Pve.Quests.Taken.Contains(QuestsUtils.SocPermissionsQuest))
				{
					PveTapClose(QuestsUtils.SocPermissionsQuest);
				}
			}
		}

		public static void AssignFacebookResult(bool res)
		{
			if (res)
			{
				if (User.Pve.Quests.Taken.Contains(QuestsUtils.AssignFacebookQuest))
				{
					PveTapClose(QuestsUtils.AssignFacebookQuest);
				}
			}
		}

		#endregion

		#region PVE

		private static void PveTapClose(int quest, bool collectReward = false)
		{
			if (CanCloseQuest)
			{
				// Quest id 0 is ignored.
				if (quest != 0)
				{
					Share.Client.Pve.TapClose(quest);
					if (collectReward)
					{
						var q = ConfigCity.Quest[quest];
						// A quest missing from the config is closed without collecting a reward.
						if (q != null)
						{
							Share.Client.Pve.CollectReward(q);
						}
					}
				}
			}
		}

		private static bool CanCloseQuest
		{
			get
			{
				// Requires a client and a user, a ready session, and no battle in progress.
				return Share.Client != null &&
						Share.User != null &&
						Share.Client.SessionActiveAndReady &&
						(Share.Client.Battle == null || !Share.Client.Battle.HasBattle);
			}
		}

		#endregion

		protected override void Init()
		{
		}

		protected override global::Unity.GameEngine.IInputState CreateInputState(System.Collections.Generic.IList<global::Unity.GameEngine.Touch> touches)
		{
			return null;
		}

		protected override void OnActivated()
		{
			base.OnActivated();
			CheckExternal();
		}
	}
}
