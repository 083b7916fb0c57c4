/*
 * Fills a profile panel for one user. SetUser(ObjectId) stores the id and gets the profile: it
 * asks Share.Client.Info for other users, and uses Share.User directly for the local user. The
 * private SetUser(User) then writes ratings, statistics, unit and spell panels and achievements,
 * and activates the panel. The headquarters image is rendered in Update only while
 * _needUpdateBuildingModel is set, which SetUser and OnEnable raise. While the local user is
 * shown, the panel is subscribed to Share.User.InfoUpdated and reloads on every update; OnDisable
 * drops that subscription and clears the id.
 */
using System;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Model.Clan;
using Model.Types;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game.Ui
{
	public class UserInfoPanel : MonoBehaviour
	{
		public UserLabelScript User;
		public Button ViewUserButton;
		public Button ViewClanButton;
		public Button InviteButton;
		public TMPro.TextMeshProUGUI LeagueName;
		public TMPro.TextMeshProUGUI Rating;
		public LeagueIcon RatingLeagueIcon;
		public TMPro.TextMeshProUGUI BestRating;
		public LeagueIcon BestRatingLeagueIcon;
		public TMPro.TextMeshProUGUI AttacksWon;
		public TMPro.TextMeshProUGUI DefenceWon;
		public TMPro.TextMeshProUGUI TroopsDonated;
		public TMPro.TextMeshProUGUI TroopsReceived;
		public TMPro.TextMeshProUGUI MapOpened;
		public TMPro.TextMeshProUGUI Stars;
		public TMPro.TextMeshProUGUI UniqueId;
		public RawImage HqImage;
		public GameObject SpellsLabel;
		public Transform ArmyContent;
		public Transform SpellsContent;
		public Transform AchievementsContent;
		public Action<ObjectId> OnClanInfoAction;
		public GameObject AchievementPanelPrefab;

		private Model.User.User _userProfile;
		private ObjectId         _userId;
		private bool             _needUpdateBuildingModel;

		public void SetUser(ObjectId userId)
		{
			// The subscription only changes when the id changes. OnInfoUpdated calls
			// SetUser(_userId) again, and this check keeps that call from subscribing a second
			// time. An old local id unsubscribes, and a new local id subscribes.
			if(_userId != userId)
			{
				if(_userId == Share.Client.Auth.User) Share.User.InfoUpdated -= OnInfoUpdated;
				else if(userId == Share.Client.Auth.User) Share.User.InfoUpdated += OnInfoUpdated;
			}
			_userId = userId;

			// For another user the profile arrives later through the SetUser(User) callback; for
			// the local user it is applied at once.
			if(userId != Share.Client.Auth.User) Share.Client.Info.RequestUserProfile(userId, SetUser);
			else SetUser(Share.User);
		}

		private void SetUser(Model.User.User user)
		{
			_userProfile = user;

			User.SetUser(user.Id);
			// True when the shown profile is not the local user's. It controls the view and invite
			// buttons.
			var invisible = user.Id != Share.User.Id;

			// Shows the low part of the id as uppercase hex; for example, Lo 255 gives "ff", which
			// becomes "FF".
			UniqueId.text = Convert.ToString(user.Id.Lo, 16).ToUpper();
			ViewUserButton.gameObject.SetActive(invisible);
			ViewClanButton.gameObject.SetActive(user.Clan.Valid);
			// Invite is offered only for another user who is not in a clan, and only when the
			// local user's clan rank permits inviting.
			InviteButton.gameObject.SetActive(invisible && !user.Clan.Valid && ClanPermissions.CanInvite(Share.User.ClanRank));

			LeagueName.text = Lang.Instance.TryGetText("League.Name", Share.ConfigCity.Raid.Leagues[user.League].Name);
			Rating.text = user.Rating.ToStringWithSpaces();
			RatingLeagueIcon.SetLeague(user.League);

			// The best-rating statistic is cast to int both for its text and for looking up a
			// league, so this icon shows the league of the best rating, not the current one.
			var maxRating = user.Statistics[StatisticId.BestRating];
			BestRating.text = ((int)maxRating).ToStringWithSpaces();
			BestRatingLeagueIcon.SetLeague(Share.ConfigCity.Raid.FindLeague((int)maxRating));
			AttacksWon.text = user.Statistics[StatisticId.AttackVictories].ToString();
			DefenceWon.text = user.Statistics[StatisticId.DefenceVictories].ToString();
			TroopsDonated.text = user.Statistics[StatisticId.Donated].ToString();
			TroopsReceived.text = user.Statistics[StatisticId.Received].ToString();
			Stars.text = user.Statistics[StatisticId.Stars].ToString();
			MapOpened.text = user.Statistics[StatisticId.PveRevealed].ToString();

			// Pooled children are returned first so that repeated SetUser calls replace the unit
			// and spell panels instead of stacking them.
			Share.Pools.UiPool.AllChildrenToPool(ArmyContent, true, false);
			Share.Pools.UiPool.AllChildrenToPool(SpellsContent, true, false);

			var config = Share.ConfigCity;
			var factory = config.Building[SpecialBuilding.Factory];
			var maxBarrackLevel = user.City.Buildings.MaxLevel(factory);
			// Lists the units produced by the factory whose producer level does not exceed the
			// user's highest factory level; for example, factory level 3 admits ProducerLevel 1 to
			// 3, in config order.
			var unitIds = config.Unit.Descriptions.Where(d => d.Producer == factory.Id && (d.ProducerLevel <= maxBarrackLevel)).Select(d => d.Id).ToArray();
			for (var i = 0; i < unitIds.Length; i++)
			{
				// The second argument counts down: unitIds.Length for the first panel and 1 for
				// the last.
				var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab, unitIds.Length - i).GetComponent<WeaponPanelScript>();
				var id = unitIds[i];
				panel.Set(Model.Types.WeaponType.Unit, id, user.City.Research.LearnedLevel(Model.Types.WeaponType.Unit, id), true);
				panel.gameObject.transform.SetParent(ArmyContent, false);
			}

			var maxSpellFactoryLevel = user.City.Buildings.MaxLevel(Share.ConfigCity.Building[SpecialBuilding.SpellFactory]);
			// Spell ids run from 1 to the highest spell factory level, so level 0 adds no panels
			// and hides SpellsLabel below.
			for (var id = 1; id <= maxSpellFactoryLevel; id++)
			{
				var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab, maxSpellFactoryLevel - id + 1).GetComponent<WeaponPanelScript>();
				panel.Set(Model.Types.WeaponType.Spell, id, user.City.Research.LearnedLevel(Model.Types.WeaponType.Spell, id), true);
				panel.gameObject.transform.SetParent(SpellsContent, false);
			}

			SpellsLabel.SetActive(maxSpellFactoryLevel > 0);

			FillAchievements(AchievementsContent, user.Achievements);

			gameObject.SetActive(true);

			// Calling Update directly renders the headquarters image now rather than on the next
			// frame.
			_needUpdateBuildingModel = true;
			Update();
		}

		public void OnEnable()
		{
			// Before any user has been set there is nothing to render; otherwise re-enabling asks
			// for a fresh headquarters render.
			if(!_userId.Valid) return;
			_needUpdateBuildingModel = true;
		}

		public void Update()
		{
			// _userProfile stays null until the first profile arrives, so no render is tried
			// before then.
			if(_needUpdateBuildingModel && _userProfile != null)
			{
				var hq = _userProfile.City.Buildings.Hq();
				BuildingRendererHelper.RenderBuildingToImage(hq.Description, hq.Level, HqImage, 1024);
				_needUpdateBuildingModel = false;
			}
		}

		public void OnDisable()
		{
			// Only the local user's id is cleared. This makes a later SetUser with the local id
			// count as a change and subscribe again. Another user's id survives, so OnEnable can
			// request a re-render.
			if(_userId == Share.Client.Auth.User)
			{
				Share.User.InfoUpdated -= OnInfoUpdated;
				_userId = ObjectId.None;
			}

			BuildingRendererHelper.Disable();
		}

		public void FillAchievements(Transform content, Achievements achievements)
		{
			// Achievement panels are destroyed and instantiated again, not pooled. There is one
			// panel for each AchievementId value, with progress read from the given Achievements.
			content.DestroyAllChildren();
			foreach(var achievementId in EnumUtils.Values<AchievementId>())
			{
				var achievementProgress = achievements[achievementId];
				var achievementPanel = Instantiate(AchievementPanelPrefab).GetComponent<AchievementPanel>();
				achievementPanel.SetAchievement(achievementId, achievementProgress, true);
				achievementPanel.gameObject.transform.SetParent(content, false);
			}

		}

		public void OnClanInfoClick()
		{
			if(OnClanInfoAction != null)
				OnClanInfoAction(_userProfile.Clan);
		}

		public void OnVisitPlayerButton()
		{
			Share.PrimaryScenes.ShowSeeUser(_userId, _userProfile);
		}

		public void OnInvite()
		{
			MessageBoxLayer.ShowClanInvite(_userId, User.GetUserName());
		}

		/// <summary>
		/// Any change to the local user's info reloads the whole panel through the public SetUser.
		/// </summary>
		private void OnInfoUpdated()
		{
			SetUser(_userId);
		}
	}
}
