/*
 * Shows the clan war divisions screen. It has a per-division list, the user's own clan with its
 * division reward, and an info panel with rules and the top reward. Set registers the clan id with
 * UserLabelUpdater and shows defaults, and the ClanInfo that arrives later in ShowInfo picks
 * between the info panel and the own-clan panel. The info and own-clan panels are always toggled
 * as opposites, and each real change is reported through the callback given to Init. The rule
 * texts are built once when the panel is enabled and are refreshed on language changes.
 */
using System;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.ImageLoader;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Common.Nexus;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
	public class ClanWarsDivisionsPanel : MonoBehaviour, IUserLabel
	{
		public ClanDivisionScript[] Divisions;
		public GameObject MyClanPanel;
		public ClanDivisionScript MyClan;
		public TextMeshProUGUI DivisionRewardTitle;
		public TextMeshProUGUI DivisionRewardText;
		public GameObject InfoButton;

		public GameObject InfoPanel;
		public Image NpcImage;
		public TextMeshProUGUI InfoDevisionRewardTitle;
		public TextMeshProUGUI InfoDevisionRewardText;
		public Image[] AllClanImages;

		public Transform RulesContainer;
		public GameObject RulePanelPrefab;

		private Action _onStateChanged;
		private ClanInfo _clanInfo;

		/// <summary>
		/// Starts as None so the first Set passes None as the previous id.
		/// </summary>
		private ObjectId _clanId = ObjectId.None;

		public bool InfoState
		{
			get { return InfoPanel.activeSelf; }
		}

		public int MyClanDivision
		{
			get
			{
				// 0 stands for no division: either no clan info has arrived yet or the clan is not
				// in the war.
				return _clanInfo == null || !_clanInfo.War ? 0 : _clanInfo.League;
			}
		}

		public void Awake()
		{
			global::Unity.Localization.Lang.Instance.LanguageChanged += LangChanged;
		}

		private static readonly string[]_rulesLangIds = {
			"Loader.Hint37",
			"ClanWar.NoWarInfoReward",
			"Loader.Hint38",
			"Loader.Hint39",
			"Loader.Hint40",
			"Loader.Hint41"
		};

		public void ShowInfoBlock(bool value)
		{
			// Acting only on a real change keeps the state callback from firing for repeated calls
			// with the same value.
			if (InfoState != value)
			{
				InfoPanel.SetActive(value);
				MyClanPanel.SetActive(!value);
				if (_onStateChanged != null)
				{
					_onStateChanged();
				}
			}
		}

		public void Init(Action onStateChanged)
		{
			_onStateChanged = onStateChanged;
			FillInfoBlock();
		}

		private void FillInfoBlock()
		{
			// The info panel always shows the reward for division 5, written as a Roman numeral.
			InfoDevisionRewardTitle.text = LangUtils.Lang("ClanWar.DevisionMaxReward", TimeUtils.ToRoman(5));
			FillReward(InfoDevisionRewardText, ClanWarClientUtils.GetClanWarRewardResources(5, 1));
		}

		public void OnInfoButtonClick()
		{
			ShowInfoBlock(true);
		}

		public void Set(ObjectId clanId)
		{
			ObjectId prevClanId = _clanId;
			_clanId = clanId;
			// The defaults hide the own-clan block and clear the reward text until the clan info
			// arrives through ShowInfo.
			SetDefault();
			UserLabelUpdater.Instance.RegisterClan(_clanId, this, prevClanId);
		}

		private void SetDefault()
		{
			MyClan.gameObject.SetActive(false);
			DivisionRewardTitle.text = string.Empty;
			DivisionRewardText.text = string.Empty;
			InfoButton.SetActive(false);

			FillDivisionsInfo(null);
		}

		public void ShowInfo(UserInfo userInfo, ClanInfo info)
		{
			_clanInfo = info;
			if (MyClanDivision == 0)
			{
				ShowInfoBlock(true);
			}
			else
			{
				ShowInfoBlock(false);
				InfoButton.SetActive(true);
				// The league is capped at 5 for the reward title and amount, but MyClan gets the
				// uncapped value. For example, league 7 shows "V" and the division 5 reward.
				int league = Math.Min(_clanInfo.League, 5);
				MyClan.ShowInfo(_clanInfo, _clanInfo.League);
				DivisionRewardTitle.text = LangUtils.Lang("ClanWar.DevisionMaxReward", TimeUtils.ToRoman(league));
				FillReward(DivisionRewardText, ClanWarClientUtils.GetClanWarRewardResources(league, 1));
			}

			// Runs in both branches, so the division list also updates for clans outside the war.
			FillDivisionsInfo(_clanInfo);
		}

		public void FillDivisionsInfo(ClanInfo clanInfo)
		{
			for (var i = 0; i < Divisions.Length; i++)
			{
				Divisions[i].ShowInfo(clanInfo, i + 1);
			}
		}

		public void Close()
		{
			Share.ImageManager.UnloadSpriteFromImage(NpcImage);
			for (var i = 0; i < AllClanImages.Length; i++)
			{
				Share.ImageManager.UnloadClanIconImages(AllClanImages[i]);
			}
		}

		public void LoadImages(Action onLoad)
		{
			SyncImageLoader loader = Share.ImageManager.SyncLoader();
			for (var i = 0; i < AllClanImages.Length; i++)
			{
				Share.ImageManager.AddClanIconImageToLoader(loader, AllClanImages[i]);
				Share.ImageManager.AddNpcSpriteToLoader(loader, NpcImage, "helperexplain_1");
			}
			loader.Commit(onLoad);
		}

		private void OnEnable()
		{
			// The rules are built only into an empty container, so enabling the panel again does
			// not duplicate them.
			if (RulesContainer != null && RulesContainer.childCount == 0)
			{
				CreateRules();
			}
		}

		private void FillReward(TextMeshProUGUI label, Model.Types.Resources reward)
		{
			if (label != null)
			{
				label.text = reward.ToRewardStringWithSpaces();
			}
		}

		private void CreateRules()
		{
			if (RulePanelPrefab != null && RulesContainer != null)
			{
				for (int i = 0; i < _rulesLangIds.Length; i++)
				{
					GameObject instance = Instantiate(RulePanelPrefab);
					instance.transform.SetParent(RulesContainer, false);
					var scrollText = instance.GetComponentInChildren<TextMeshProUGUI>();
					if (scrollText != null)
					{
						scrollText.text = _rulesLangIds[i].Lang();
					}
				}
			}
		}

		private void UpdateRulesTexts()
		{
			if (RulesContainer != null)
			{
				// Only as many children as there are rule ids are relabelled, matched by position
				// in the container.
				int count = Mathf.Min(RulesContainer.childCount, _rulesLangIds.Length);
				for (int i = 0; i < count; i++)
				{
					Transform child = RulesContainer.GetChild(i);
					TextMeshProUGUI label = child.GetComponentInChildren<TextMeshProUGUI>();
					if (label != null)
					{
						label.text = _rulesLangIds[i].Lang();
					}
				}
			}
		}

		private void LangChanged()
		{
			UpdateRulesTexts();
		}

		public void ResetState()
		{
			// Returns to the info panel when the clan has no division and to the own-clan panel
			// otherwise.
			ShowInfoBlock(MyClanDivision == 0);
		}
	}
}
