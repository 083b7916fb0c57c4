/*
 * Journal row for a battle report, as attack or defence. ApplyContent works out the defence flag
 * from the message type and calls Fill, which reads the BattleSummaryEx body to show loot, damage,
 * stars, rating change, units used and replay availability. The revenge button stays hidden until
 * the sender's user info arrives in OnLoadUserInfo. The replay, share and revenge handlers check
 * their conditions again when clicked, because replay availability is measured against the current
 * city time.
 */
using System.Linq;
using Common.Nexus;
using Model.Messages;
using Model.Types;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Scroll;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class JournalBattlePanelElements : JournalMessageItem
	{
		public Image Background;
		public TimeAgoScript TimeAgo;
		public ResourceAmount GoldStolen;
		public ResourceAmount SteamStolen;
		public TextMeshProUGUI DestroyedPercent;
		public Transform Stars;
		public TextMeshProUGUI RatingChange;
		public Button ReplayButton;
		public Button RevengeButton;
		public GameObject ShareButton;
		public GameObject NoReplay;
		public GameObject UnitsContent;
		public UserLabelScript UserLabel;
		public TextMeshProUGUI EnemyRating;
		public TextMeshProUGUI BattleOutcome;

		private Message _message;
		private ObjectId _battleId;
		private BattleSummary _summary;
		private bool _revengeAvailable;
		private bool _isDefence;

		public void Fill(Message msg, bool isDefence)
		{
			_isDefence = isDefence;
			_message = msg;
			ObjectId from = _message.Header.From;
			var body = (BattleSummaryEx)_message.Body;
			// Revenge can only apply to defence reports.
			_revengeAvailable = isDefence && body.RevengeAvailable;
			// Hidden until OnLoadUserInfo has the sender's clan.
			RevengeButton.gameObject.SetActive(false);
			UserLabel.SetUser(from, null, OnLoadUserInfo);
			TimeAgo.SetTime(_message.Time);
			_summary = body.Summary;
			_battleId = body.Id;
			GoldStolen.SetAmount((int)_summary.Resources.Gold);
			SteamStolen.SetAmount((int)_summary.Resources.Steam);
			DestroyedPercent.text = _summary.Damage + "%";

			int i = 0;
			foreach (Transform star in Stars)
			{
				// Icons before the star count get sprite 1 and the rest sprite 0: with 2 stars
				// over 3 icons, two get sprite 1 and one gets sprite 0.
				star.GetComponent<Image>().sprite = Share.PrefabLinks.UiLinks.Sprites.SmallStars[i++ >= _summary.Stars ? 0 : 1];
			}

			// Attack reports use the attacker's change and defence reports the negated defender
			// change, which is flipped again when the sender is the attacker: a defence sent by
			// the attacker with DefenderRatingChange 12 gives -12, then +12.
			int ratingChange = !isDefence ? _summary.AttackerRatingChange : -_summary.DefenderRatingChange;
			if (body.Attacker == from)
			{
				ratingChange = -ratingChange;
			}
			// Format gives "+12", "-12" or "0".
			RatingChange.text = ratingChange.ToString("+#;-#;0");

			// Rows are reused, so earlier unit panels go back to the pool before new ones are
			// added.
			Share.Pools.UiPool.AllChildrenToPool(UnitsContent.transform, true);
			foreach (Weapon w in _summary.UsedUnits)
			{
				// Weapons with a zero count are skipped, here and for clan units, which are
				// additionally marked as clan.
				if (w.Count > 0)
				{
					GameObject unit = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab, 3);
					WeaponPanelScript unitInfo = unit.GetComponent<WeaponPanelScript>();
					unitInfo.SetFromWeapon(w);
					unit.transform.SetParent(UnitsContent.transform, false);
				}
			}

			foreach (Weapon w in _summary.ClanUnits)
			{
				if (w.Count > 0)
				{
					GameObject unit = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab, 3);
					WeaponPanelScript unitInfo = unit.GetComponent<WeaponPanelScript>();
					unitInfo.SetFromWeapon(w).SetClan(true);
					unit.transform.SetParent(UnitsContent.transform, false);
				}
			}

			EnemyRating.text = global::Unity.Localization.TimeUtils.ToStringWithSpaces(!isDefence ? body.Summary.DefenderRating : body.Summary.AttackerRating);
			// The key reads like "Journal.Attack.Won"; a change of zero counts as Lost, and the
			// background below turns red too.
			BattleOutcome.text = global::Unity.Localization.LangUtils.Lang(string.Format("Journal.{0}.{1}", (!isDefence ? "Attack" : "Defence"), ratingChange > 0 ? "Won" : "Lost"));

			Background.color = ratingChange > 0 ? ConfigGraphics.UiGradientGreenColor : ConfigGraphics.UiGradientRedColor;
			bool replayAvailable = _summary.ReplayAvailable(Share.ConfigCity.Signs, Share.City.Now);
			ActivateReplayButtons(replayAvailable);
		}

		private void OnLoadUserInfo(UserInfo user, ClanInfo clan)
		{
			// Shown when revenge is available and the player either has no clan or the opponent is
			// in another clan.
			RevengeButton.gameObject.SetActive(_revengeAvailable && (Share.User.Clan == ObjectId.None || user.Clan != Share.User.Clan));
		}

		public void OnReplay()
		{
			// Checked again against the current time, and the buttons switch to the no-replay
			// state if the replay has expired.
			bool replayAvailable = _summary != null && _summary.ReplayAvailable(Share.ConfigCity.Signs, Share.City.Now);
			if (replayAvailable)
			{
				StatisticUtils.Replay(_isDefence, _summary.Stars, _summary.Damage);
				Share.PrimaryScenes.ShowBattleScene().Replay(_battleId);
			}
			else
			{
				ActivateReplayButtons(false);
			}
		}

        public void OnRevenge()
        {
            DoOnRevenge(false);
        }

		private void DoOnRevenge(bool skipConfirm)
		{
			// Ignored unless the journal scene is active, which also covers a confirmation
			// callback that arrives later.
			if (!Share.PrimaryScenes.JournalScene.Active)
			{
				return;
			}

			// Runs again when the shield confirmation re-enters with skipConfirm true.
			AttackResult result = Share.BattleService.Attack(false, _message.Header.From, false, _message.Id);
			if (result == AttackResult.Success)
			{
				// With an active shield, if ConfirmShield returns true the method stops here and
				// its callback re-enters with skipConfirm true.
				if (Share.User.Shield > Share.City.Now && !skipConfirm && StartPvp.ConfirmShield(() => DoOnRevenge(true)))
				{
					return;
				}

				// The UI is frozen before the battle scene takes over.
				Share.UiEngine.Freezer.Freeze(1, true);

				Share.PrimaryScenes.BattleScene.Revenge(_message.Header.From, _message.Id);
			}
			else if (result == AttackResult.NoUnits)
			{
				StartPvp.MessageNoUnits();
			}
			else
			{
				MessageBoxLayer.ShowCantAttack(result);
			}
		}

		public void OnShare()
		{
			bool replayAvailable = _summary != null && _summary.ReplayAvailable(Share.ConfigCity.Signs, Share.City.Now);
			if (replayAvailable)
			{
				MessageBoxLayer.ShowInputTextDialog(global::Unity.Localization.LangUtils.Lang("Journal.ShareReplay.Header"),
					global::Unity.Localization.LangUtils.Lang("Journal.ShareReplay.Placeholder"), text => Share.Client.Clan.ChatReplay(text, _battleId),
					global::Unity.Localization.LangUtils.Lang("Journal.ShareReplay.ActionText"));
			}
			else
			{
				ActivateReplayButtons(false);
			}
		}

		private void ActivateReplayButtons(bool replayAvailable)
		{
			ReplayButton.gameObject.SetActive(replayAvailable);
			// Sharing goes to clan chat, so it also requires clan membership.
			ShareButton.SetActive(replayAvailable && !Share.User.Clan.Empty);
			NoReplay.SetActive(!replayAvailable);
		}

		protected override void ApplyContent()
		{
			base.ApplyContent();
			if (Content.Message != null)
			{
				// Only MailDefence messages count as defence; every other type is shown as an
				// attack.
				Fill(Content.Message.Value, Content.Message.Value.Header.MessageType() == MessageType.MailDefence);
			}
		}
	}
}
