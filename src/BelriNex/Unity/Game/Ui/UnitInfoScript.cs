/*
 * Fills the weapon info panel for one unit or spell. SetInfo shows the learned level from the city
 * config, while SetResearch shows a given level beside the next one, with research cost and time.
 * Both call Reset first, which restores the default visibility of every row; SetUnitBase or
 * SetSpellBase then fill the bars and text rows and turn on only the optional rows that apply.
 * PlusLevel and MinusLevel are editor controls that change the learned level of the shown weapon
 * and ask the army scene to redraw the panel.
 */
namespace BelriNex.Unity.Game.Ui
{
	using System;
	using global::Unity.Localization;
	using Model.Config;
	using Model.Types;
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class UnitInfoScript : MonoBehaviour
	{
		/// <summary>
		/// Set by SetInfo or SetResearch and read by PlusLevel and MinusLevel, so one of the first
		/// two has to run first.
		/// </summary>
		public IWeaponDescription WeaponDescription { get; private set; }

		public Image Img;
		public UnitRenderRawImage ImageModel;
		/// <summary>
		/// Units fill bars 0 to 3 and spells 0 and 1, so the array needs at least four entries;
		/// bars left unused stay hidden after Reset.
		/// </summary>
		public ParameterBar[] Bars;

		public TextMeshProUGUI Favorite;
		public TextMeshProUGUI DamageTypeName;
		public TextMeshProUGUI DamageType;
		public TextMeshProUGUI Targets;
		public TextMeshProUGUI Distance;
		public TextMeshProUGUI Placement;
		public TextMeshProUGUI Duration;
		public TextMeshProUGUI TrainingTime;
		public TextMeshProUGUI Speed;
		public TextMeshProUGUI DescText;
		public TextMeshProUGUI FuryDamageBonus;

		public GameObject ResearchCostBlock;
		public CostButton ResearchCostButton;
		public TextMeshProUGUI ResearchNeedTime;
		public GameObject ResearchWarning;

		public GameObject LevelControlPanel;

		/// <summary>
		/// Set only by SetResearch and cleared by Reset, so after SetInfo it is null.
		/// </summary>
		Action _researchOk;

		/// <summary>
		/// Keyed by the unit's PrimaryTarget; a value with no entry leaves the Favorite row hidden.
		/// </summary>
		private static readonly Dictionary<int, string> FavouriteStrs = new Dictionary<int, string>
		{
			{ 16, "WeaponInfo.Favorites.Towers" },
			{ 32, "WeaponInfo.Favorites.Resource" },
			{ 8, "WeaponInfo.Favorites.Walls" },
		};

		/// <summary>
		/// Passes withUpg false, so the upgrade part of every bar is zero. A weapon type other than
		/// unit or spell gets no fill, only Reset's defaults. LevelControlPanel is not touched when
		/// withLevelControl is false, so it keeps its earlier state, and when true it is shown only
		/// in the editor.
		/// </summary>
		public void SetInfo(WeaponType w, int id, bool withLevelControl = false)
		{
			Reset();
			WeaponDescription = Share.ConfigCity.GetWeaponDescription(w, id);
			if(w == WeaponType.Unit)
			{
				SetUnitBase((UnitDescription)WeaponDescription, ShareUtils.LearnedLevel(WeaponDescription), false);
			}
			else if(w == WeaponType.Spell)
			{
				SetSpellBase((SpellDescription)WeaponDescription, ShareUtils.LearnedLevel(WeaponDescription), false);
			}
			ResearchCostBlock.SetActive(false);
			if (withLevelControl)
			{
				LevelControlPanel.SetActive(Share.IsEditor);
			}
		}

		/// <summary>
		/// Uses as-casts, so a description of another type fills nothing but the research block.
		/// Each bar shows lvl plus the gain up to lvl + 1.
		/// </summary>
		public void SetResearch(IWeaponDescription desc, int lvl, Action okAction, bool busy)
		{
			Reset();
			WeaponDescription = desc;
			_researchOk = okAction;
			var ud = desc as UnitDescription;
			var sd = desc as SpellDescription;
			if(ud != null)
			{
				SetUnitBase(ud, lvl, true);
			}
			else if(sd != null)
			{
				SetSpellBase(sd, lvl, true);
			}
			var ri = desc.GetActualResearchInfo();
			// When busy, the button shows the cost but gets no handler and is disabled with the
			// Lab.Busy text, and the warning is shown.
			if(busy)
			{
				ResearchWarning.SetActive(true);
				ResearchCostButton.Set(ri.ResearchCost, null);
				ResearchCostButton.SetDisabled(true, LangUtils.Lang("Lab.Busy"));
			}
			else
			{
				ResearchCostButton.Set(ri.ResearchCost, OnResearchOk);
				ResearchCostButton.SetDisabled(false);
			}
			ResearchNeedTime.transform.parent.gameObject.SetActive(true);
			ResearchNeedTime.text = ri.ResearchTime.ToUiString();
			ResearchCostBlock.SetActive(true);
			LevelControlPanel.SetActive(false);
			DescText.gameObject.SetActive(false);
		}

		private void SetUnitBase(UnitDescription desc, int lvl, bool withUpg)
		{
			Img.gameObject.SetActive(false);
			// With an upgrade, the model shown is the one for the next level, lvl + 1.
			ImageModel.Set(desc.Id, !withUpg ? lvl : lvl + 1);
			var curdesc = desc.Level(lvl);
			var updesc = !withUpg ? curdesc : desc.Level(lvl + 1);
			var maxdesc = desc.Level(desc.MaxLevel);
			// A negative Dps marks a healer, and the signs are flipped so the bar shows a positive
			// heal per second: Dps -50 becomes 50 and, after the 0.1 factor, 5.
			if(curdesc.ShooterDesc.Dps < 0)
			{
				SetBar(0, Share.PrefabLinks.UiLinks.Sprites.HPIcon, LangUtils.Lang("WeaponInfo.HealPerSecond"), -maxdesc.ShooterDesc.Dps, -curdesc.ShooterDesc.Dps, -updesc.ShooterDesc.Dps, 0.1f);
			}
			else
			{
				SetBar(0, Share.PrefabLinks.UiLinks.Sprites.DamageIcon, LangUtils.Lang("WeaponInfo.Dps"), maxdesc.ShooterDesc.Dps, curdesc.ShooterDesc.Dps, updesc.ShooterDesc.Dps, 0.1f);
			}
			SetBar(1, Share.PrefabLinks.UiLinks.Sprites.HPIcon, LangUtils.Lang("WeaponInfo.HP"), maxdesc.HitPoints, curdesc.HitPoints, updesc.HitPoints, 0.1f);
			SetBar(2, Share.PrefabLinks.UiLinks.Sprites.SteamMineIcon, LangUtils.Lang("WeaponInfo.TrainingCost"), maxdesc.Cost.Value, curdesc.Cost.Value, updesc.Cost.Value);
			SetBar(3, Share.PrefabLinks.UiLinks.Sprites.DamageIcon, LangUtils.Lang("WeaponInfo.PvePower"), maxdesc.PvePower / 100, curdesc.PvePower / 100, updesc.PvePower / 100);
			if(FavouriteStrs.ContainsKey(desc.PrimaryTarget))
			{
				var text = FavouriteStrs[desc.PrimaryTarget].Lang();
				if(desc.PrimaryTargetDamageMuliplier > 1)
				{
					text += LangUtils.Lang("WeaponInfo.FavoriteX", desc.PrimaryTargetDamageMuliplier.IntValue);
				}
				Favorite.text = text;
				Favorite.transform.parent.gameObject.SetActive(true);
			}
			DamageTypeName.text = !desc.IsHealer() ? LangUtils.Lang("WeaponInfo.DamageType") : LangUtils.Lang("WeaponInfo.HealingType");
			DamageType.text = curdesc.ShooterDesc.ModelSplashRange == 0 ? LangUtils.Lang("WeaponInfo.DamageType.Single") : LangUtils.Lang("WeaponInfo.DamageType.Splash");
			// Only an exact single-target value picks Ground or Air; any other bit mix shows Both.
			switch(curdesc.ShooterDesc.DamageBits)
			{
				case BattleTargetType.SurfaceShootTarget:
					Targets.text = LangUtils.Lang("WeaponInfo.Targets.Ground");
					break;
				case BattleTargetType.AirShootTarget:
					Targets.text = LangUtils.Lang("WeaponInfo.Targets.Air");
					break;
				default:
					Targets.text = LangUtils.Lang("WeaponInfo.Targets.Both");
					break;
			}
			Placement.text = desc.Weight.ToString();
			TrainingTime.text = desc.ProduceTime.ToUiString();
			Speed.text = desc.ModelSpeed.ToFloat().ToString("N1");
			DescText.text = ShareUtils.DescriptionTxt(desc);
			if(desc.IsBabyDragon())
			{
				FuryDamageBonus.text = "x2";
				FuryDamageBonus.transform.parent.gameObject.SetActive(true);
			}
		}

		private void SetSpellBase(SpellDescription desc, int lvl, bool withUpg)
		{
			ImageModel.gameObject.SetActive(false);
			Img.gameObject.SetActive(true);
			// Unlike units, the image always shows the current level, even with an upgrade.
			Share.ImageManager.LoadWeaponSprite(WeaponType.Spell, desc.Id, lvl, Img);
			var curdesc = desc.Level(lvl);
			var updesc = !withUpg ? curdesc : desc.Level(lvl + 1);
			if(desc.Id == 2) //we don't have other heal spells, so I don't add magic number for other cases
			{
				SetBar(0, Share.PrefabLinks.UiLinks.Sprites.HPIcon, LangUtils.Lang("WeaponInfo.Heal"), desc.Level(desc.MaxLevel).Damage, curdesc.Damage, updesc.Damage, 0.1f);
			}
			else
			{
				SetBar(0, Share.PrefabLinks.UiLinks.Sprites.DamageIcon, LangUtils.Lang("WeaponInfo.Damage"), desc.Level(desc.MaxLevel).Damage, curdesc.Damage, updesc.Damage, 0.1f);
			}
			SetBar(1, Share.PrefabLinks.UiLinks.Sprites.SteamMineIcon, LangUtils.Lang("WeaponInfo.TrainingCost"), desc.Level(desc.MaxLevel).Cost.Value, curdesc.Cost.Value, updesc.Cost.Value);
			DamageTypeName.text = !desc.IsHealer ? LangUtils.Lang("WeaponInfo.DamageType") : LangUtils.Lang("WeaponInfo.HealingType");
			DamageType.text = LangUtils.Lang("WeaponInfo.DamageType.Splash");
			switch(desc.DamageBits)
			{
				case BattleTargetType.SurfaceShootTarget:
					Targets.text = LangUtils.Lang("WeaponInfo.Targets.Ground");
					break;
				case BattleTargetType.AirShootTarget:
					Targets.text = LangUtils.Lang("WeaponInfo.Targets.Air");
					break;
				default:
					Targets.text = LangUtils.Lang("WeaponInfo.Targets.Both");
					break;
			}
			Placement.text = desc.Weight.ToString();
			if(desc.HasDuration)
			{
				Duration.text = curdesc.Duration.ToUiString();
				Duration.transform.parent.gameObject.SetActive(true);
			}
			TrainingTime.text = desc.ProduceTime.ToUiString();
			Speed.transform.parent.gameObject.SetActive(false);
			DescText.text = ShareUtils.DescriptionTxt(desc);
		}

		/// <summary>
		/// Calls the handler stored by SetResearch; with no handler stored the call throws
		/// NullReferenceException, and SetResearch binds it to the button only when not busy.
		/// </summary>
		public void OnResearchOk()
		{
			_researchOk();
		}

		public void PlusLevel()
		{
			var learnedLevel = ShareUtils.LearnedLevel(WeaponDescription);
			var editorService = Share.Client.Editor;
			// An invalid research entry for the next level means there is no next level, so the
			// weapon counts as already at maximum.
			var info = Share.City.Config.Research.Get(WeaponDescription.Type, WeaponDescription.Id, learnedLevel + 1);
			if (!info.Valid)
			{
				MessageBoxLayer.Warning("The weapon already has maximum level");
				return;
			}
			// The call with false runs first, and only its Success reply leads to the call with
			// true; the reply of the second call is not checked.
			var reply = editorService.ChangeUnitLevel(WeaponDescription.Type, WeaponDescription.Id, learnedLevel + 1, false);
			if (reply == Model.User.ChangeCityReply.Success)
			{
				MessageBoxLayer.Warning($"Level has been changed from {learnedLevel} to {learnedLevel + 1}");
				editorService.ChangeUnitLevel(WeaponDescription.Type, WeaponDescription.Id, learnedLevel + 1, true);
				Share.PrimaryScenes.ArmyScene.Layer.UpdateUnitInfoPanel();
			}
			else
			{
				MessageBoxLayer.Warning($"Failed to change level: {reply}");
			}
		}

		public void MinusLevel()
		{
			var learnedLevel = ShareUtils.LearnedLevel(WeaponDescription);
			var editorService = Share.Client.Editor;
			// Level 1 is the floor; no call is made below it.
			if (learnedLevel == 1)
			{
				MessageBoxLayer.Warning("The weapon already has minimum level");
				return;
			}
			var reply = editorService.ChangeUnitLevel(WeaponDescription.Type, WeaponDescription.Id, learnedLevel - 1, false);
			if (reply == Model.User.ChangeCityReply.Success)
			{
				MessageBoxLayer.Warning($"Level has been changed from {learnedLevel} to {learnedLevel - 1}");
				editorService.ChangeUnitLevel(WeaponDescription.Type, WeaponDescription.Id, learnedLevel - 1, true);
				Share.PrimaryScenes.ArmyScene.Layer.UpdateUnitInfoPanel();
			}
			else
			{
				MessageBoxLayer.Warning($"Failed to change level: {reply}");
			}
		}

		private void SetBar(int ind, Sprite icon, string txt, int max, int val, int next, float mul = 1.0f)
		{
			// Next becomes the gain over val before scaling, and scaling cuts to int: max 400, val
			// 200 and next 250 with mul 0.1 give 40, 20 and 5.
			next -= val;
			if(mul != 1.0f)
			{
				max = (int)(max * mul);
				val = (int)(val * mul);
				next = (int)(next * mul);
			}
			Bars[ind].Set(icon, txt, 0, max, val, next);
			Bars[ind].gameObject.SetActive(true);
		}

		/// <summary>
		/// Rows that both weapon kinds use are shown here and optional rows hidden, so each setter
		/// only has to turn on the extras it needs.
		/// </summary>
		private void Reset()
		{
			_researchOk = null;
			ResearchCostBlock.SetActive(false);
			ResearchWarning.SetActive(false);
			ResearchNeedTime.transform.parent.gameObject.SetActive(false);
			Favorite.transform.parent.gameObject.SetActive(false);
			DamageType.transform.parent.gameObject.SetActive(true);
			Distance.transform.parent.gameObject.SetActive(false);
			Placement.transform.parent.gameObject.SetActive(true);
			Duration.transform.parent.gameObject.SetActive(false);
			Speed.transform.parent.gameObject.SetActive(true);
			FuryDamageBonus.transform.parent.gameObject.SetActive(false);
			DescText.gameObject.SetActive(true);
			for(int i = 0; i < Bars.Length; ++i)
			{
				Bars[i].gameObject.SetActive(false);
			}
		}
	}
}
