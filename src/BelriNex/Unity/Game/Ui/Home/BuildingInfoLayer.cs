/*
 * Shows a framed window that either describes a building (BindInfo) or offers its upgrade
 * (BindUpg), plus editor-only controls for changing level, cycling the hero and removing the
 * building. BuildingInfoScene creates the layer in its constructor and forwards its Bind calls, so
 * callers bind through the scene. Both Bind methods store the building in _bld, which the editor
 * buttons read later. BindUpg also stores the upgrade callback, which runs from the window's
 * upgrade button or from the Return key registered while the layer is active. Tutorial and
 * statistics events are sent on opening and closing.
 */
namespace BelriNex.Unity.Game.Ui.Home {
	using System;
	using Client;
	using Model;
	using Model.Config;
	using Model.User;
	using global::Common.Nexus;
	using global::Unity.GameEngine;
	using global::Unity.Localization;
	using global::Unity.Utils;
	using UnityEngine;
	using UnityEngine.Events;

	/// <summary>
	/// Displays information about building.
	/// </summary>
	public class BuildingInfoLayer : UiLayerWithFrame {
        /// <summary>
        /// Shown only in the editor, and only in info mode.
        /// </summary>
        public GameObject LevelControlPanel;
        /// <summary>
        /// Shown in info mode only for a HeroPlaceBuilding, whose cast the Hero* methods depend on.
        /// </summary>
        public GameObject HeroControlPanel;

		private BuildingInfoScript _info;
		private Building _bld;
		/// <summary>
		/// Set by BindUpg and cleared by BindInfo, so Return does nothing in info mode.
		/// </summary>
		private UnityAction _upgAction;

		/// <summary>
		/// Looks up the child components once, using a null _info as the flag, and wires the
		/// header's close button. Each Bind method calls this first.
		/// </summary>
		private void FindComponents() {
			if (_info==null) {
				_info = global::Unity.Utils.Utils.FindComponentRecursive<BuildingInfoScript>(gameObject);
				Header = global::Unity.Utils.Utils.FindComponentRecursive<WindowHeader>(gameObject);
				Header.SetClose(Close);
			}
		}

		public void Close() {
			// During the tutorial, closing the upgrade window for the highlighted building reports
			// a close event.
			if (QuestsUtils.InTutorial() && QuestsUtils.TutorialNeedUpgradeHighlight(_bld)) {
				Share.Statistic.SendEvent("1st_wnd_improve_town_hall_close",true);
				Share.Statistic.SendRepeatingEvent("wnd_improve_town_hall_close",null,true,true);
			}
			Scene.Close();
		}

		public void BindInfo(Building bld) {
			BindInfo(bld,Share.User);
		}

		public void BindInfo(Building bld,User user) {
			FindComponents();
			_upgAction = null;
			_bld = bld;
			int level = BuildingUtils.DisplayLevel(bld);
			// Example: a display level of 3 appends a space and the localized level text for 3. A
			// display level of 0 or below shows the name alone.
			Header.SetText(ShareUtils.DisplayName(bld.Description) + (level <= 0 ? string.Empty : " "+LangUtils.Lang("BuildingInfo.InfoHeaderLevel",level)));
			_info.SetInfo(bld, user);
			LevelControlPanel.SetActive(Share.IsEditor);
		    HeroControlPanel.SetActive(bld is HeroPlaceBuilding);
			if (!QuestsUtils.InTutorial()) {
				StatisticUtils.BuildingInfoWindow(bld,0);
			}
		}

		public void BindUpg(Building bld,UnityAction upgrade,int amount=1) {
			FindComponents();
			_upgAction = upgrade;
			_bld = bld;
			// Example: an amount of 3 gives " (x3)". An amount of 1 or less adds nothing.
			string amountPlus = amount <= 1 ? string.Empty : string.Format(" (x{0})",amount);
			// Level 0 shows the repair header. Otherwise the header names the next level, e.g.
			// level 4 shows 5.
			string levelInfo = bld.Level <= 0 ? LangUtils.Lang("BuildingInfo.RepairHeader") : LangUtils.Lang("BuildingInfo.UpgradeHeaderLevel",bld.Level+1);
			Header.SetText(ShareUtils.DisplayName(bld.Description) + amountPlus+" "+levelInfo);
			// Passes the private Upgrade method rather than the raw callback, so an upgrade also
			// closes the window. The returned index is reported to statistics.
			int closedCommentIndex = _info.SetUpgrade(bld,Upgrade,amount);
			LevelControlPanel.SetActive(false);
		    HeroControlPanel.SetActive(false);
			// Inside the tutorial, only the highlighted building sends events. Other tutorial
			// upgrades send nothing.
			if (QuestsUtils.InTutorial() && QuestsUtils.TutorialNeedUpgradeHighlight(bld)) {
				Share.Statistic.SendEvent("1st_wnd_improve_town_hall_open",true);
				Share.Statistic.SendRepeatingEvent("wnd_improve_town_hall_open",null,true,true);
			} else if (!QuestsUtils.InTutorial()) {
				StatisticUtils.BuildingInfoWindow(bld,closedCommentIndex);
			}
		}

        public void PlusLevel()
        {
            var level = _bld.Level;
            if (level == _bld.Description.MaxLevel)
            {
                MessageBoxLayer.Warning("The building already has maximum level", true);
                return;
            }

            // The second ChangeLevel call, with true, runs only after the first returns Success.
            // BindInfo then refreshes the header and details.
            var status = Share.Client.Editor.ChangeLevel(_bld.Index, level + 1);
            if (status == ChangeCityReply.Success)
            {
                Share.Client.Editor.ChangeLevel(_bld.Index, level + 1, true);
                BindInfo(_bld);
            }
            else
            {
                MessageBoxLayer.Warning("Failed to change level: " + status, true);
            }

        }

        public void MinusLevel()
        {
            var level = _bld.Level;
            // Level 1 is the floor here.
            if (level == 1)
            {
                MessageBoxLayer.Warning("The building already has minimum level", true);
                return;
            }

            var status = Share.Client.Editor.ChangeLevel(_bld.Index, level - 1);
            if (status == ChangeCityReply.Success)
            {
                Share.Client.Editor.ChangeLevel(_bld.Index, level - 1, true);
                BindInfo(_bld);
            }
            else
            {
                MessageBoxLayer.Warning("Failed to change level: " + status, true);
            }
        }

        public void HeroNext()
        {
            var heroPlace = (HeroPlaceBuilding)_bld;
            // Cycles hero types modulo MaxType. Example: with MaxType 4, hero 3 wraps to 0, which
            // clears the hero while keeping its HeroLevel.
            var heroType = (heroPlace.Hero+1) % Share.ConfigCity.Hero.MaxType;
            if (heroType == 0)
            {
                Share.Client.City.ChangeHero(_bld.Index, 0, heroPlace.HeroLevel);
                MessageBoxLayer.Warning("no hero", false);
            }
            else
            {
                var heroDescr = Share.ConfigCity.Hero[heroType];
                // Keeps the current hero level, clamped into the range 1 to MaxLevel of the new
                // hero type.
                var level = MathUtils.Clamp(heroPlace.HeroLevel, 1, heroDescr.MaxLevel);
                Share.Client.City.ChangeHero(_bld.Index, heroType, level);
                MessageBoxLayer.Warning(string.Format(@"hero: {0} ({1})", heroPlace.HeroUnit(Share.ConfigCity).Name, level), false);
            }

        }

        public void HeroPlus()
        {
            var heroPlace = (HeroPlaceBuilding)_bld;
            var heroType = heroPlace.Hero;
            if (heroType==0)
            {
                MessageBoxLayer.Warning("no hero, press nxt", true);
                return;
            }

            var heroDescr = Share.ConfigCity.Hero[heroType];
            // Example: at level 5 with MaxLevel 5, the clamp keeps the level at 5.
            var level = MathUtils.Clamp(heroPlace.HeroLevel + 1, heroType == 0 ? 0 : 1, heroDescr.MaxLevel);
            Share.Client.City.ChangeHero(_bld.Index, heroType, level);
            MessageBoxLayer.Warning(string.Format(@"hero: {0} ({1})", heroPlace.HeroUnit(Share.ConfigCity).Name, level), false);
        }

        public void HeroMinus()
        {
            var heroPlace = (HeroPlaceBuilding)_bld;
            var heroType = heroPlace.Hero;
            if (heroType == 0)
            {
                MessageBoxLayer.Warning("no hero, press nxt", true);
                return;
            }

            var heroDescr = Share.ConfigCity.Hero[heroType];
            // Example: at level 1, the clamp keeps the level at 1.
            var level = MathUtils.Clamp(heroPlace.HeroLevel - 1, heroType == 0 ? 0 : 1, heroDescr.MaxLevel); 
            Share.Client.City.ChangeHero(_bld.Index, heroType, level);
            MessageBoxLayer.Warning(string.Format(@"hero: {0} ({1})", heroPlace.HeroUnit(Share.ConfigCity).Name, level), false);
        }

        public void RemoveBuilding()
		{
            // An HQ can be removed only while another HQ building exists in the city.
            if (_bld.Description.SpecialType == SpecialBuilding.Hq)
            {
                var otherHqExists = false;
                foreach (var building in Share.City.Buildings) {
                    if (building!=_bld && building.Description.SpecialType == SpecialBuilding.Hq) {
                        otherHqExists = true;
                        break;
                    }
                }
                if (!otherHqExists) {
                    MessageBoxLayer.Warning("Can't remove HQ", true);
                    return;
                }
            }

            // Level -1 removes the building, using the same two-step ChangeLevel sequence as the
            // level buttons.
            var status = Share.Client.Editor.ChangeLevel(_bld.Index, -1);
            if (status == ChangeCityReply.Success)
            {
                MessageBoxLayer.Warning("The building has been removed", true);
                var editor = Share.Client.Editor;

                editor.ChangeLevel(_bld.Index, -1, true);
                Close();
            }
            else
            {
                MessageBoxLayer.Warning("Failed to remove the building: " + status, true);
            }
        }

	    /// <summary>
	    /// Shared by the upgrade button and the Return hotkey. It closes the window only when a
	    /// callback is bound.
	    /// </summary>
	    private void Upgrade() {
			if (_upgAction != null) {
				_upgAction.Invoke();
				Close();
			}
		}

		/// <summary>
		/// The hotkey is bound to this layer's gameObject, so RemoveAllForLayer drops it when the
		/// layer hides. The images are unloaded at the same time.
		/// </summary>
		protected override void ActiveChanged(bool value) {
			base.ActiveChanged(value);
			if (value) {
				Share.Hotkeys.AddListenerKeyDown(KeyCode.Return,Upgrade,gameObject);
			} else {
				Share.Hotkeys.RemoveAllForLayer(gameObject);
				_info.UnloadImages();
			}
		}
	}

	public class BuildingInfoScene : SceneBase {
		private readonly BuildingInfoLayer _layer;

		/// <summary>
		/// Registered under the name "BuildingInfo" with a transparent backing.
		/// </summary>
		public BuildingInfoScene() : base("BuildingInfo",BackingSceneMode.Transparent) {
			_layer = InstantiateLayer<BuildingInfoLayer>(Share.UiLayerManager,LayerUiMode.Base,true);
		}

		public void BindInfo(Building bld) {
			BindInfo(bld,Share.User);
		}

		public void BindInfo(Building bld,User user) {
			_layer.BindInfo(bld,user);
		}

		public void BindUpg(Building bld,UnityAction upgrade,int amount=1) {
			_layer.BindUpg(bld,upgrade,amount);
		}

		protected override void Init() {
		}

		protected override IInputState CreateInputState(System.Collections.Generic.IList<global::Unity.GameEngine.Touch> touches) {
			return null;
		}

		protected override void BackButtonPressed() {
			Close();
		}

		/// <summary>
		/// Disables BuildingRendererHelper before the base deactivation runs.
		/// </summary>
		protected override void OnDeactivated() {
			BuildingRendererHelper.Disable();
			base.OnDeactivated();
		}
	}
}
