using System.Linq;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Common.Geometry;
using GameServer;
using TMPro;
using Unity.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Screens
{
    public class HomeScreenTests
    {
        [Fact]
        public void TheTutorialsCannonStepBuildsTheShopsCannonAndFinishingItTakesTheNextStep()
        {
            using (var world = ScreenWorld.NewPlayer())
            {
                var dialog = Share.PrimaryScenes.QuestDialog;
                world.RunUntil(() => dialog.Active);
                // Past the intro, which its own test plays.
                world.Client.Debug.CompleteQuest(PlainConfig.TutorialStart);
                world.RunUntil(() => dialog.Active && dialog.Quest == QuestsUtils.TutorialAfterIntroQuest);
                // Its last line stays up while the shop's arrow shows the way.
                var layer = Share.PrimaryScenes.HomeScene.Layer;
                world.RunUntil(() => layer.ShopTutorialArrow.activeSelf);
                var count = Share.City.Buildings.Count;

                layer.OnShop();
                Object.FindObjectOfType<ShopLayer>().CategoryContent.content.GetComponentsInChildren<ShopButton>().Single(b => b.TutorialArrow.activeSelf).OnClick();
                var selection = Object.FindObjectOfType<SelectionLayer>();
                selection.BuildButton.Button.onClick.Invoke();
                world.RunUntil(() => Share.City.Buildings.Count > count);
                selection.ImmediateButton.Button.onClick.Invoke();
                world.RunUntil(() => dialog.Quest != QuestsUtils.TutorialAfterIntroQuest);

                Assert.Equal(PlainConfig.Cannon, Share.City.Buildings[count].DescriptionId);
                Assert.Equal(1, Share.City.Buildings[count].Level);
                Assert.True(dialog.Active);
                Assert.Equal(100040, dialog.Quest);
                Assert.Empty(world.Exceptions);
            }
        }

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
                var cell = home.SelectedObjectPosition;
                Object.FindObjectOfType<SelectionLayer>().BuildButton.Button.onClick.Invoke();
                world.RunUntil(() => Share.City.Buildings.Count > count);

                var built = Share.City.Buildings[count];
                Assert.Same(cannon, built.Description);
                Assert.Equal(cell, built.Position);
                Assert.Same(built, home.SelectedCityObject);
                Assert.Empty(world.Exceptions);
            }
        }

        [Theory]
        [InlineData(PlainConfig.Barracks)]
        [InlineData(PlainConfig.SpellFactory)]
        public void TheArmyScreensTrainButtonQueuesTheWeaponInItsProducer(int producer)
        {
            using (var world = ScreenWorld.Home())
            {
                var building = world.Built<ProducerBuilding>(producer);

                Share.PrimaryScenes.ShowArmy(building);
                world.Frames(3);
                var layer = Assert.IsType<ArmyScene>(Share.Scenes.TopScene).Layer;
                var train = layer.ProducerView.ProductionList.GetChild(0).GetComponent<WeaponPanelScript>().ThisButton;
                var press = new PointerEventData(EventSystem.current);
                train.OnPointerDown(press);
                train.OnPointerUp(press);

                Assert.Equal(1, building.QueueCount);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TheSpellFactorysScreenOpensByTapsAfterTheBarracks()
        {
            using (var world = ScreenWorld.Home())
            {
                var barracks = world.Built<ProducerBuilding>(PlainConfig.Barracks);
                var factory = world.Built<ProducerBuilding>(PlainConfig.SpellFactory);
                CityScreenTests.Tap(world, barracks.Position);
                Object.FindObjectOfType<SelectionLayer>().ProduceButton.Button.onClick.Invoke();
                world.Frames(3);
                Assert.IsType<ArmyScene>(Share.Scenes.TopScene).Layer.Header.OnClose();
                world.Frames(3);

                CityScreenTests.Tap(world, factory.Position);
                Object.FindObjectOfType<SelectionLayer>().ProduceButton.Button.onClick.Invoke();
                world.Frames(3);

                Assert.IsType<ArmyScene>(Share.Scenes.TopScene);
                Assert.Empty(world.Exceptions);
            }
        }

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
                Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TheLabsResearchButtonStartsResearchingTheChosenUnit()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Built<ProducerBuilding>(PlainConfig.Barracks);
                var lab = world.Built<LaboratoryBuilding>(PlainConfig.Laboratory);

                Share.PrimaryScenes.ShowLaboratory(lab);
                var layer = Object.FindObjectOfType<LabLayer>();
                layer.WeaponList.transform.GetChild(0).GetComponent<WeaponPanelScript>().OnButton();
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
                var title = Object.FindObjectOfType<LabLayer>().Header.gameObject.FindRecursive("Text").GetComponent<TextMeshProUGUI>();

                Assert.Equal("Laboratory", title.text);
            }
        }
    }
}
