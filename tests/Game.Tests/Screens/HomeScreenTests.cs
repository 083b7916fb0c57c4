/*
 * Home screen tests that drive a ScreenWorld's client through its real layers and buttons, as a
 * player's taps would. They then check the city, the tutorial's progress or the text shown. Each
 * test opens a world in a using block, starting from either a new player or a built home. After
 * each press it finds layers with FindObjectOfType and lets frames pass, with Frames or RunUntil,
 * wherever a layer or server reply takes time to appear. The tutorial test records each tutorial
 * step and every dialog text seen, then restarts the game to look for a tip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.OPve;
using BelriNex.Unity.Game.Ui.Pve;
using Common.Geometry;
using GameServer;
using TMPro;
using Unity.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Screens
{
    public class HomeScreenTests
    {
        /// <summary>
        /// Runs the whole tutorial from a new player's first start, then restarts to check the
        /// robot waves tip.
        /// </summary>
        [Fact]
        public void ANewPlayerGoesThroughTheTutorialByTapsAndTheNextStartShowsTheRobotWavesTip()
        {
            using (var world = ScreenWorld.NewPlayer())
            {
                var dialog = Share.PrimaryScenes.QuestDialog;
                var layer = Share.PrimaryScenes.HomeScene.Layer;
                // steps keeps each tutorial quest value in the order met, and texts gathers every
                // dialog line shown.
                var steps = new List<int>();
                var texts = new HashSet<string>();
                // What a step shows is tapped once it shows, each dialog's button tapped meanwhile.
                void Tap(Func<bool> shown, Action tap)
                {
                    // Each pass records a changed step and clicks away any open dialog, so a
                    // dialog standing over the wanted control never blocks it.
                    world.RunUntil(() =>
                    {
                        // A value is added only when it differs from the last one recorded, so a
                        // step seen over many passes counts once.
                        if (steps.LastOrDefault() != QuestsUtils.TutorialQuest())
                            steps.Add(QuestsUtils.TutorialQuest());
                        if (dialog.Active)
                        {
                            texts.UnionWith(dialog.GetComponentsInChildren<QuestDialogLayerElement>().Select(e => e.Text.text));
                            dialog.OnClick();
                        }
                        return shown();
                    });
                    // The tap runs once, after the wait has ended.
                    tap();
                }
                SystemScreenTests.Intro(world);

                // The cannon: the shop's arrow, its arrowed cannon, the build and immediate buttons.
                Tap(() => layer.ShopTutorialArrow.activeSelf, layer.OnShop);
                // Single fails unless exactly one shop button shows its tutorial arrow.
                Object.FindObjectOfType<ShopLayer>().CategoryContent.content.GetComponentsInChildren<ShopButton>().Single(b => b.TutorialArrow.activeSelf).OnClick();
                var selection = Object.FindObjectOfType<SelectionLayer>();
                selection.BuildButton.Button.onClick.Invoke();
                Tap(() => selection.ImmediateButton.TutorialArrow.activeSelf, selection.ImmediateButton.Button.onClick.Invoke);
                // The robots' cove: the battle button's arrow, the sea choice's, the campaign's icon
                // and level, the base army's arrow, then a tap a unit where the battle's hand points.
                Tap(() => layer.BattleTutorialArrow.activeSelf, layer.OnBattle);
                Tap(() => Object.FindObjectOfType<PvpOrPveLayer>()?.TutorialArrowPve.activeSelf == true, () => Object.FindObjectOfType<PvpOrPveLayer>().OnPve());
                var sea = Share.PrimaryScenes.PveScene;
                Tap(() => Share.Scenes.TopScene == sea && Share.PveAnimator.EditMode && !Share.Graphics.Camera3D.Moving,
                    () => Object.FindObjectsOfType<PveIcon>().Single(i => i.name.StartsWith("PveCampaing")).OnClickButton());
                Tap(() => sea.InCampaignLayer, () => Object.FindObjectOfType<OPveLevel>().Pressed());
                Tap(() => Share.PrimaryScenes.PveWhatArmyScene.Layer.TutorialArrow.activeSelf, Share.PrimaryScenes.PveWhatArmyScene.Layer.OnBaseButton);
                var battle = Share.PrimaryScenes.BattleScene;
                // The hand's point is tapped again on each pass until every battle weapon's count
                // is zero.
                Tap(() => Object.FindObjectOfType<UnitSpawnPrimerScript>() != null, () => world.RunUntil(() =>
                {
                    CityScreenTests.Tap(world, ConfigTutorial.TutorialBattleHand[0]);
                    return battle.Battle.Weapons.All(w => w.Count == 0);
                }));
                Tap(() => Object.FindObjectOfType<BattleCompleteLayer>()?.Active == true, () => Object.FindObjectOfType<BattleCompleteLayer>().OnCloseClick());
                // Home from the sea's arrow, where the robots attack, and the last lines.
                Tap(() => sea.Layer.BackButtonTutorialArrow.activeSelf, sea.Layer.OnClickButtonGoHome);
                // Nothing is tapped here; this only runs, clicking dialogs, until the tutorial is
                // over.
                Tap(() => !QuestsUtils.InTutorial(), () => { });

                // The exact order of steps recorded, ending with the completion value; a skipped,
                // extra or reordered step fails it.
                Assert.Equal(new[] { 100025, 100040, 100045, 100050, 100055, 100070, 100168, 100170, PlainConfig.TutorialComplete }, steps);
                Assert.False(QuestsUtils.InTutorial());
                // No dialog line shown may begin with tutorial_.
                Assert.DoesNotContain(texts, t => t.StartsWith("tutorial_"));
                Assert.Empty(world.Exceptions);
                // Restart starts the game again, and the tip must then appear on the robot waves
                // panel with some text.
                world.Restart();
                world.RunUntil(() => Share.PrimaryScenes.HomeScene.Layer.RoboWaves.GetComponentInChildren<TipPanelController>() != null);
                Assert.NotEmpty(Share.PrimaryScenes.HomeScene.Layer.RoboWaves.GetComponentInChildren<TipPanelController>().TipText.text);
            }
        }

        /// <summary>
        /// Builds a cannon through the shop's flow and checks it stands on the cell chosen when
        /// placing began.
        /// </summary>
        [Fact]
        public void TheBuildButtonBuildsTheShopsChoiceWhereItWasPlaced()
        {
            using (var world = ScreenWorld.Home())
            {
                var home = Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                // A tower: its range rings show while it is placed and selected.
                var cannon = Share.ConfigCity.Building[PlainConfig.Cannon];
                var count = Share.City.Buildings.Count;

                home.OnBeginBuild(cannon);
                // The cell is read right after OnBeginBuild, before the build button commits it.
                var cell = home.SelectedObjectPosition;
                Object.FindObjectOfType<SelectionLayer>().BuildButton.Button.onClick.Invoke();
                world.RunUntil(() => Share.City.Buildings.Count > count);

                // The new building is appended, so it sits at the index of the old count.
                var built = Share.City.Buildings[count];
                Assert.Same(cannon, built.Description);
                Assert.Equal(cell, built.Position);
                // After building, the new cannon is the selected object.
                Assert.Same(built, home.SelectedCityObject);
                Assert.Empty(world.Exceptions);
            }
        }

        /// <summary>
        /// Runs once for the barracks and once for the spell factory.
        /// </summary>
        [Theory]
        [InlineData(PlainConfig.Barracks)]
        [InlineData(PlainConfig.SpellFactory)]
        public void TheArmyScreensTrainButtonQueuesTheWeaponInItsProducer(int producer)
        {
            using (var world = ScreenWorld.Home())
            {
                var building = world.Built<ProducerBuilding>(producer);

                Share.PrimaryScenes.ShowArmy(building);
                // Three frames let the army layer and its list be built before they are read.
                world.Frames(3);
                var layer = Assert.IsType<ArmyScene>(Share.Scenes.TopScene).Layer;
                var train = layer.ProducerView.ProductionList.GetChild(0).GetComponent<WeaponPanelScript>().ThisButton;
                // The train button acts on a pointer down and up pair, both sent with one event.
                var press = new PointerEventData(EventSystem.current);
                train.OnPointerDown(press);
                train.OnPointerUp(press);

                // One press queues exactly one item.
                Assert.Equal(1, building.QueueCount);
                Assert.Empty(world.Exceptions);
            }
        }

        /// <summary>
        /// Opens the barracks' army screen and closes it, then checks that the spell factory's tap
        /// and produce button still reach an army screen.
        /// </summary>
        [Fact]
        public void TheSpellFactorysScreenOpensByTapsAfterTheBarracks()
        {
            using (var world = ScreenWorld.Home())
            {
                var barracks = world.Built<ProducerBuilding>(PlainConfig.Barracks);
                var factory = world.Built<ProducerBuilding>(PlainConfig.SpellFactory);
                // Tapping the building's position selects it, which shows the produce button.
                CityScreenTests.Tap(world, barracks.Position);
                Object.FindObjectOfType<SelectionLayer>().ProduceButton.Button.onClick.Invoke();
                world.Frames(3);
                Assert.IsType<ArmyScene>(Share.Scenes.TopScene).Layer.Header.OnClose();
                // Frames after the close let the home become top again before the next tap.
                world.Frames(3);

                CityScreenTests.Tap(world, factory.Position);
                Object.FindObjectOfType<SelectionLayer>().ProduceButton.Button.onClick.Invoke();
                world.Frames(3);

                Assert.IsType<ArmyScene>(Share.Scenes.TopScene);
                Assert.Empty(world.Exceptions);
            }
        }

        /// <summary>
        /// The HQ's upgrade goes through two buttons: the selection layer's button opens the info
        /// window, and the window's own button starts the work.
        /// </summary>
        [Fact]
        public void TheUpgradeWindowsButtonStartsUpgradingTheSelectedBuilding()
        {
            using (var world = ScreenWorld.Home())
            {
                var home = Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                home.SelectHq();
                var hq = (Building)home.SelectedCityObject;

                Object.FindObjectOfType<SelectionLayer>().UpgradeButton.Button.onClick.Invoke();
                Object.FindObjectOfType<BuildingInfoScript>().UpgradeButton.OnClick();

                Assert.True(hq.UnderConstruction);
                // The home stays top after the upgrade starts.
                Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TheLabsResearchButtonStartsResearchingTheChosenUnit()
        {
            using (var world = ScreenWorld.Home())
            {
                // A barracks is built too, and the test expects the melee unit to be the lab's
                // first listed weapon.
                world.Built<ProducerBuilding>(PlainConfig.Barracks);
                var lab = world.Built<LaboratoryBuilding>(PlainConfig.Laboratory);

                Share.PrimaryScenes.ShowLaboratory(lab);
                var layer = Object.FindObjectOfType<LabLayer>();
                layer.WeaponList.transform.GetChild(0).GetComponent<WeaponPanelScript>().OnButton();
                // Passing true includes inactive children in the search for the unit info.
                layer.UnitInfoContainer.GetComponentInChildren<UnitInfoScript>(true).ResearchCostButton.OnClick();

                Assert.Equal(WeaponType.Unit, lab.ResearchType);
                Assert.Equal(PlainConfig.Melee, lab.ResearchId);
            }
        }

        [Fact]
        public void TheLabsTitleIsItsTextFromTheEnglishFile()
        {
            using (var world = ScreenWorld.Home())
            {
                var lab = world.Built<LaboratoryBuilding>(PlainConfig.Laboratory);

                Share.PrimaryScenes.ShowLaboratory(lab);
                // The header's Text child is found by name anywhere beneath it.
                var title = Object.FindObjectOfType<LabLayer>().Header.gameObject.FindRecursive("Text").GetComponent<TextMeshProUGUI>();

                Assert.Equal("Laboratory", title.text);
            }
        }
    }
}
