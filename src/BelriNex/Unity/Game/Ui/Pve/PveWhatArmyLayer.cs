/*
 * Window for choosing which army attacks a campaign level: the units stored at the base or the
 * units aboard the ship, each listed as weapon panels under a weight-versus-capacity label. Show
 * stores the level and three callbacks and must come before activation, since activation passes
 * _level to PveAttack. While the window is active, the base list is rebuilt on every change to the
 * city's weapons; deactivation unsubscribes and empties both lists into the UI pool. In the
 * tutorial, an arrow replaces the produce button, and choosing the ship or closing the window is
 * ignored.
 */
using System;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using Unity;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveWhatArmyLayer : UiLayerWithFrame
	{
		public TextMeshProUGUI BaseLabel;
		public TextMeshProUGUI ShipLabel;
		public Transform BaseContent;
		public Transform ShipContent;
		public GameObject BaseTip;
        public GameObject BaseNotFullArmyTip;
        public GameObject ShipTip;
        public TextMeshProUGUI ShipTipText;
		public Button ShipButton;
		public GameObject BaseButton;
    	public Image ShipButtonImage;
        public GameObject TutorialArrow;
        public GameObject BaseButtons;
        public GameObject ProduceButton;
        public GameObject ProduceButtonHighlight;

		private Action _baseSelected;
		private Action _shipSelected;
	    private Action _onClose;
		private CampaignLevel _level;

		public void Show(CampaignLevel level, Action baseSelected, Action shipSelected, Action onClose)
		{
			_level = level;
			_baseSelected = baseSelected;
			_shipSelected = shipSelected;
		    _onClose = onClose;
            Header.SetClose(BackButtonPressed);
		}

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);
		    if (value)
		    {
		        UpdateBaseArmy();
		        UpdateShipArmy();
                // Paired with the removal on deactivation, so a hidden layer is not rebuilt when
                // weapons change.
                Share.City.Weapons.Changed += UpdateBaseArmy;
                var inTutorial = QuestsUtils.InTutorial();
                TutorialArrow.SetActive(inTutorial);
                ProduceButton.SetActive(!inTutorial);
		    }
		    else
		    {
                Share.City.Weapons.Changed -= UpdateBaseArmy;
                // Both lists are emptied into the pool on hide; the next activation refills them.
                Share.Pools.UiPool.AllChildrenToPool(BaseContent.transform, true, false);
                Share.Pools.UiPool.AllChildrenToPool(ShipContent.transform, true, false);
		    }
		}

        private void UpdateShipArmy()
		{
			// di indexes regular units and then clan units in one sequence, so clan panels follow
			// the regular ones in the same container.
			var di = 0;
			// армия корабля - только отправляемые
			foreach (Weapon w in Share.User.Pve.Map.Ship.Units)
			{
				// Copies each ship unit into a new Weapon whose level argument comes from the
				// city's research for that unit id.
				var shipWeapon =  new Weapon(WeaponType.Unit, w.DescriptionId, Share.User.City.Research.LearnedLevel(WeaponType.Unit, w.DescriptionId), w.Count);
				WeaponPanelScript.Panel(ShipContent, di++)
					.SetFromWeapon(shipWeapon)
					.SetClan(false);
			}
			foreach (Weapon w in Share.User.Pve.Map.Ship.ClanUnits)
			{
				WeaponPanelScript.Panel(ShipContent, di++)
                    .SetFromWeapon(w)
					.SetClan(true);
			}
			Share.Pools.UiPool.TailChildrenToPool(ShipContent.transform, di, true, false);
            {
                var result = Share.Client.Battle.PveAttack(_level, true, false);
                // The HQ requirement is checked first, so below level 3 its message shows whatever
                // the attack check returned; every blocked case tints the button cyan and disables
                // it.
                if (Share.User.HqLevel < 3)
                {
                    ShipTip.SetActive(true);
                    ShipTipText.text = LangUtils.Lang("BuildingInfo.NeedHQ", 3);
                    ShipButtonImage.color = Color.cyan;
                    ShipButton.enabled = false;
                }
                else if (result == AttackResult.TooFar)
                {
                    ShipTip.SetActive(true);
                    ShipTipText.text = LangUtils.Lang("PveWhatArmy.BaseArmyTipFar");
                    ShipButtonImage.color = Color.cyan;
                    ShipButton.enabled = false;
                }
                else if (result == AttackResult.Sailing)
                {
                    ShipTip.SetActive(true);
                    ShipTipText.text = LangUtils.Lang("PveWhatArmy.BaseArmyTipBusy");
                    ShipButtonImage.color = Color.cyan;
                    ShipButton.enabled = false;
                }
                else
                {
                    ShipTip.SetActive(false);
                    ShipButtonImage.color = Color.white;
                    ShipButton.enabled = true;
                }
            }
            {
                var produced = Share.User.Pve.Map.Ship.UnitsWeight;
                var capacity = PveScene.GetMyShipConfig().Room;
                // A full ship keeps the label's own colour; otherwise the marker is red, or dark
                // red A00000 when the ship button is disabled, so weight 8 of 10 while sailing
                // gives A00000.
                var color = produced >= capacity ? ColorUtility.ToHtmlStringRGB(ShipLabel.color) :
                    ShipButton.enabled ? "FF0000" : "A00000";
                ShipLabel.text = LangUtils.Lang("PveWhatArmy.ShipArmy", produced, capacity, color);
            }
		}

		private void UpdateBaseArmy()
		{
			var wd = 0;
			foreach (ProducedWeapon w in Share.User.City.Weapons[WeaponType.Unit])
			{
				var baseWeapon =  new Weapon(WeaponType.Unit, w.DescriptionId, Share.User.City.Research.LearnedLevel(WeaponType.Unit, w.DescriptionId), w.Count);
				WeaponPanelScript.Panel(BaseContent, wd++)
					.SetFromWeapon(baseWeapon)
					.SetClan(false);
			}
			foreach (Weapon w in Share.User.City.Weapons.ClanUnits)
			{
				WeaponPanelScript.Panel(BaseContent, wd++)
                    .SetFromWeapon(w)
					.SetClan(true);
			}
			Share.Pools.UiPool.TailChildrenToPool(BaseContent.transform, wd, true, false);
            {
                var produced = Share.City.Weapons.ProducedWeight(WeaponType.Unit);
                var capacity = Share.City.Buildings.WeaponCapacity(WeaponType.Unit);
			    // A base below capacity always gets the red FF0000 marker, whatever the button
			    // state.
			    var color = produced >= capacity ? ColorUtility.ToHtmlStringRGB(BaseLabel.color) : "FF0000";
			    BaseLabel.text = LangUtils.Lang("PveWhatArmy.BaseArmy", produced, capacity, color);
                BaseButtons.SetActive(BaseContent.childCount > 0);
                var hasAnyUnit = BaseContent.childCount > 0;
                var notFull = produced < capacity;
                // True only outside the tutorial, below HQ 3 and with the base under capacity; the
                // not-full tip also needs at least one panel and fewer than five.
                var tooLowLevelToGetMoreWarriors = Share.User.HqLevel < 3 && notFull && !QuestsUtils.InTutorial();
                BaseTip.SetActive(!hasAnyUnit);
                BaseNotFullArmyTip.SetActive(hasAnyUnit && tooLowLevelToGetMoreWarriors && BaseContent.childCount < 5);
                // Подсвечивать кнопку, если ее нужно нажать.
                if (BaseButton.activeSelf && ProduceButton.activeSelf)
                {
                    // The highlight changes only while both buttons are shown; otherwise it keeps
                    // its last state.
                    ProduceButtonHighlight.SetActive(tooLowLevelToGetMoreWarriors);
                }
            }
		}

		public void OnBaseButton()
		{
			if (_baseSelected != null) _baseSelected();
		}

		public void OnShipButton()
		{
            // During the tutorial the ship choice is blocked, leaving only the base option.
            if (QuestsUtils.InTutorial())
                return;

			if (_shipSelected != null) _shipSelected();
		}

        protected override void BackButtonPressed()
        {
            // The tutorial also blocks closing; otherwise the scene closes before _onClose runs.
            if (QuestsUtils.InTutorial())
                return;
            
            Scene.Close();
            if (_onClose != null) _onClose();
        }

        public void OnProduceButton()
        {
            StartPvp.EnterBarracks();
        }
	}
}
