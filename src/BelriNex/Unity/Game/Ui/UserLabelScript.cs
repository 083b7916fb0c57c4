/*
 * Shows a user's name, level, rating and league, and optionally a clan block. It is fed by
 * UserLabelUpdater. SetUser resets the visible fields, stores the ids and registers the label for
 * both user and clan, passing the previous ids so the old registrations are dropped. The updater
 * calls ShowInfo when cached or updated info is available; ShowInfo chooses which ClanInfo to
 * keep, and DoShowInfo writes the widgets. If no clan was given (ObjectId.Bad), the clan is
 * inferred from the user info and registered, and dropped again if the user's reported clan
 * changes. Optional widgets are null-checked, so one script serves several layouts.
 */
using System;
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game.Ui 
{
	public class UserLabelScript : MonoBehaviour, IUserLabel
	{
		public TMPro.TextMeshProUGUI Level;
		public LeagueIcon LeagueIcon;
		public GameObject InfoImage;
		public TMPro.TextMeshProUGUI Rating;
		public TMPro.TextMeshProUGUI ClanRank;
		public TMPro.TextMeshProUGUI Username;
		public TMPro.TextMeshProUGUI Clanname;
		public Image ClanIcon;
		public ClanLeagueIcon ClanLeagueIcon;
		public GameObject ClanBlock;
		public GameObject UsernameBlock;
        public GameObject LevelBlock;

		public UserInfo UserInfo { get; private set; }
		public ClanInfo ClanInfo { get; private set; }
		public ClanMember ClanMember { get; set; }

		private ObjectId _user;
		private ObjectId _clan;
		private int? _clanLeague;
		private string _text;
		private bool _interactableForUser;
		private bool _clanInferred;
		private Action<UserInfo, ClanInfo> _onLoadInfo;

		public void SetUser(ObjectId user, string text = null, Action<UserInfo, ClanInfo> onLoadInfo = null)
		{
			// Passing ObjectId.Bad as the clan leaves it unknown, so DoShowInfo may infer it from
			// the user info.
			SetUser(user, ObjectId.Bad, null, text, true, onLoadInfo);
		}

		public void SetUser(ObjectId user, ObjectId clan, int? clanLeague, string text, bool unsubscribe = true, Action<UserInfo, ClanInfo> onLoadInfo = null)
		{
			SetDefault(user);
			// Clears the previous user's data so that stale info is not kept until the updater
			// delivers new info.
			UserInfo = default(UserInfo);
			ClanInfo = null;

			var oldUser = _user;
			var oldClan = _clan;
			_user = user;
			_clan = clan;
			_text = text;
			_clanLeague = clanLeague;
			_onLoadInfo = onLoadInfo;
			_clanInferred = false;

			// Register and RegisterClan may call ShowInfo straight away with cached info, so every
			// field above must already be assigned.
			UserLabelUpdater.Instance.Register(user, this, oldUser);
			UserLabelUpdater.Instance.RegisterClan(clan, this, oldClan);
			SetInteractableForUser(false);
			ShowFullInfo(false);
		}

		void IUserLabel.ShowInfo(UserInfo userInfo, ClanInfo clanInfo)
		{
			// The Unity destroyed-object check; the updater's weak references can still reach
			// components that have been destroyed.
			if(!this) return;

			// Clan-only pushes pass default(UserInfo), which is not valid, so the stored user info
			// is kept.
			if(userInfo.Valid()) UserInfo = userInfo;

			// An inferred clan is dropped when the user info reports a different clan.
			if(_clanInferred && userInfo.Valid() && userInfo.Clan != _clan)
			{
				var oldClanId = _clan;
				_clan = ObjectId.Bad;
				_clanInferred = false;
				ClanInfo = null;
				UserLabelUpdater.Instance.RegisterClan(_clan, this, oldClanId);
			}

			// An invalid clan id accepts any clan info, an Empty id clears it, and a specific id
			// accepts only info whose Id matches.
			if(_clan.Invalid) ClanInfo = clanInfo;
			else if(_clan.Empty) ClanInfo = null;
			else if(clanInfo != null && clanInfo.Id == _clan) ClanInfo = clanInfo;

			// Nothing is drawn until valid user info exists, even if clan info has arrived.
			if(UserInfo.Valid())
                DoShowInfo();
            
			// The callback receives the raw arguments, including clan-only calls that carry
			// default(UserInfo).
			if(_onLoadInfo != null)
				_onLoadInfo(userInfo, clanInfo);
		}

		private void DoShowInfo()
        {
			Username.text = !string.IsNullOrEmpty(UserInfo.Name) ? UserInfo.Name.RemoveTextMeshProTags() : UserInfo.Id.ToString();
			if(Level != null) Level.text = UserInfo.Level.ToString();
			if(Rating != null) Rating.text = UserInfo.Rating.ToStringWithSpaces();
			if (LeagueIcon != null) LeagueIcon.SetLeague(UserInfo.League);
			// Inference trace: _clan becomes the user's clan, and RegisterClan may call ShowInfo
			// again with cached clan info. That info now matches _clan, so ClanInfo is set and the
			// label is redrawn; _clan is no longer invalid, so the inference does not repeat.
			if(_clan.Invalid)
			{
				if(UserInfo.Clan.Valid && ClanInfo == null)
				{
					var oldClanId = _clan;
					_clan = UserInfo.Clan;
					_clanInferred = true;
					UserLabelUpdater.Instance.RegisterClan(UserInfo.Clan, this, oldClanId);
				}
			}
			
			if(ClanBlock != null)
				ClanBlock.SetActive(ClanInfo != null);

			if (ClanInfo == null)
				return;

			if(Clanname != null)
				Clanname.text = ClanInfo.Name.RemoveTextMeshProTags();

			if(ClanRank != null)
			{
				// Because of the inference above, this is true only while no clan could be
				// inferred.
				var unknownClan = _clan.Invalid;

				var rank = ("ClanRank." + UserInfo.ClanRank.ToString("G")).Lang();
				// The rank shows when the clan is unknown or when the user belongs to the shown
				// clan; a user in clan Y shown on a label for clan X gets an empty rank.
				ClanRank.text = unknownClan || UserInfo.Clan == ClanInfo.Id ? rank : string.Empty;
			}

			if(ClanIcon != null)
				ClanIconHelper.SetImage(ClanIcon, ClanInfo.Icon);

			FillClanLeague();
		}

		private void FillClanLeague()
		{
			if(ClanLeagueIcon != null)
			{
				// An explicit league from SetUser takes priority over ClanInfo.League; a value of
				// 0 or less hides the icon.
				var clanLeague = _clanLeague ?? (ClanInfo == null ? 0 : ClanInfo.League);
				if(clanLeague > 0)
				{
					ClanLeagueIcon.gameObject.SetActive(true);
					ClanLeagueIcon.Set(clanLeague);
				}
				else ClanLeagueIcon.gameObject.SetActive(false);
			}
		}

		public void ShowFullInfo(bool showFullInfo) { }

		public ObjectId GetUserId()
		{
			return _user;
		}

		public string GetUserName()
		{
			return Username.text;
		}

		/// <summary>
		/// Action on click to menu.
		/// </summary>
		public void OnUserLabelClick()
		{
			// Clicking the local user's own label does nothing unless SetInteractableForUser(true)
			// was called.
			if(_user == Share.Client.Auth.User && !_interactableForUser)
				return;

			// The "UserMainLabel" tag opens the full user info scene; every other label opens the
			// context menu.
			if(CompareTag("UserMainLabel")) Share.PrimaryScenes.ShowUserInfo(_user);
			else UserLabelMenuLayer.OpenUserMenu(this, ClanMember, _text);
		}

		public void SetInteractableForUser(bool value)
		{
			_interactableForUser = value;
			if(InfoImage != null)
				InfoImage.SetActive(_user != Share.Client.Auth.User || value);
		}

		private void SetDefault(ObjectId id)
		{
			// Debug builds show the raw id until the name arrives.
			Username.text = Share.IsDebug ? id.ToString() : string.Empty;
			if(Level != null) Level.text = string.Empty;
			if(LeagueIcon != null) LeagueIcon.SetLeague(0);
			if(Rating != null) Rating.text = string.Empty;
			if(ClanBlock != null) ClanBlock.SetActive(false);
			if(ClanLeagueIcon != null) ClanLeagueIcon.gameObject.SetActive(false);
		}
	}
}
