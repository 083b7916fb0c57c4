/*
 * Exercises the home screen's city view through simulated input. The Tap helpers turn a city point
 * into a screen point with the 3D camera and hold the left mouse key over a few frames. Each test
 * then presses the selection layer's buttons or a panel's handler and reads the city's resources,
 * buildings and obstacles back. Every test runs inside its own ScreenWorld, disposed at the end,
 * and some restart it to see that a change is read back on the next start.
 */
using System;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using GameServer;
using Unity.GameEngine;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Screens
{
    public class CityScreenTests
    {
        // A tap where the camera shows a point of the city.
        internal static void Tap(ScreenWorld world, Common.Geometry.FVector at) =>
            Tap(world, Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(new Vector3(at.X.ToFloat(), 0, at.Y.ToFloat())));

        // A click at a point of the screen, as the mouse gives it.
        internal static void Tap(ScreenWorld world, Vector3 point)
        {
            // The mouse position is set before the key goes down, so the press lands on the
            // intended point.
            Input.mousePosition = point;
            Input.SetKey(KeyCode.Mouse0, true);
            // The key is held for three frames and released for three more, so press and release
            // fall on separate frames and the tap is over when this returns.
            world.Frames(3);
            Input.SetKey(KeyCode.Mouse0, false);
            world.Frames(3);
        }

        [Fact]
        public void TappingAFullMineCollectsItsGoldIntoTheHqsStorage()
        {
            using (var world = ScreenWorld.Home())
            {
                var mine = (MineBuilding)Share.City.Buildings.FindByDescripitionId(PlainConfig.GoldMine);
                // Both values are read before the tap so the expected total is fixed: with, say,
                // 500 gold and 120 held, the HQ must show 620 afterwards.
                var gold = (int)Share.City.Resources.Value.Gold;
                var held = mine.ResourceAvailable();

                Tap(world, mine.Position);

                Assert.Equal(gold + held, (int)Share.City.Resources.Value.Gold);
                // Collecting empties the mine, so it can no longer be collected right away.
                Assert.False(mine.CanBeCollected);
            }
        }

        [Fact]
        public void TappingTheTreeThenRemoveClearsItOnceTheBuilderIsDone()
        {
            using (var world = ScreenWorld.Home())
            {
                // Obstacles is walked by index, through Count and the indexer, to find the first
                // tree.
                var tree = Enumerable.Range(0, Share.City.Obstacles.Count).Select(i => Share.City.Obstacles[i]).First(o => o.DescriptionId == PlainConfig.Tree);
                var home = Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                Tap(world, tree.Position);
                // The tap must select the very tree object that was found.
                Assert.Same(tree, home.SelectedCityObject);
                var gold = (int)Share.City.Resources.Value.Gold;
                var gems = (int)Share.City.Resources.Value.Gems;
                Object.FindObjectOfType<SelectionLayer>().RemoveObstacle.Button.onClick.Invoke();
                // Pressing remove takes 100 gold at once, before the builder has finished.
                Assert.Equal(gold - 100, (int)Share.City.Resources.Value.Gold);
                // A minute of skipped time is enough for the removal to finish; the tree then
                // leaves the obstacle list and pays 5 gems.
                Share.Client.Debug.SkipTime(TimeSpan.FromMinutes(1));
                Assert.DoesNotContain(tree, Enumerable.Range(0, Share.City.Obstacles.Count).Select(i => Share.City.Obstacles[i]));
                Assert.Equal(gems + 5, (int)Share.City.Resources.Value.Gems);
            }
        }

        [Fact]
        public void RemovingTheTreeShortOfGoldSaysHowMuchIsMissingAndBuysItForGems()
        {
            using (var world = ScreenWorld.Home())
            {
                var tree = Enumerable.Range(0, Share.City.Obstacles.Count).Select(i => Share.City.Obstacles[i]).First(o => o.DescriptionId == PlainConfig.Tree);
                // Gold is set to exactly 60, so the 100-gold removal is 40 short, as the message
                // says.
                Share.Client.Debug.AddResource(ResourceId.Gold, 60 - (int)Share.City.Resources.Value.Gold);
                Tap(world, tree.Position);
                Object.FindObjectOfType<SelectionLayer>().RemoveObstacle.Button.onClick.Invoke();
                var box = Object.FindObjectOfType<MessageBoxLayer>();
                Assert.Equal("You need 40 more gold. Buy it now?", box.MessageText.text);
                // The box's action buys the missing gold and goes on with the removal, so the tree
                // is gone after a minute.
                box.OnAction();
                Share.Client.Debug.SkipTime(TimeSpan.FromMinutes(1));
                Assert.DoesNotContain(tree, Enumerable.Range(0, Share.City.Obstacles.Count).Select(i => Share.City.Obstacles[i]));
            }
        }

        [Fact]
        public void TheObservatorysQuestOffersATalkInsteadOfItsRemoval()
        {
            using (var world = ScreenWorld.Home())
            {
                var home = Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                // On the first selection the observatory shows no remove button.
                home.SelectObservatory();
                world.Frames(3);
                var layer = Object.FindObjectOfType<SelectionLayer>();
                Assert.False(layer.RemoveObstacle.gameObject.activeSelf);

                // Selecting none and then the observatory again checks that a fresh selection
                // offers the talk button and still hides removal.
                home.SelectNone();
                home.SelectObservatory();
                world.Frames(3);
                Assert.True(layer.TalkButton.gameObject.activeSelf);
                Assert.False(layer.RemoveObstacle.gameObject.activeSelf);

                // The talk button opens the quest dialog on the observatory's quest.
                layer.TalkButton.Button.onClick.Invoke();
                Assert.True(Share.PrimaryScenes.QuestDialog.Active);
                Assert.Equal(PlainConfig.ObservatoryQuest, Share.PrimaryScenes.QuestDialog.Quest);
            }
        }

        [Fact]
        public void TheCrossbowsModeButtonAndTheAirSweepersRotateButtonChangeTheirModes()
        {
            using (var world = ScreenWorld.Home())
            {
                var xbow = world.Built<TowerBuilding>(PlainConfig.XBow);
                var sweeper = world.Built<TowerBuilding>(PlainConfig.AirSweeper);
                var selection = Object.FindObjectOfType<SelectionLayer>();

                // Each mode button acts on the building selected by the tap just before it, so the
                // taps and presses must keep this order.
                Tap(world, xbow.Position);
                selection.XBowModeButton.Button.onClick.Invoke();
                Tap(world, sweeper.Position);
                selection.RotateButton.Button.onClick.Invoke();
                Assert.Equal(1, xbow.Mode);
                Assert.Equal(1, sweeper.Mode);
                // The server's copy keeps them: the next start reads them back.
                world.Restart();
                // The old references are not reused: the towers are found again by index among the
                // restarted city's buildings.
                Assert.Equal(1, ((TowerBuilding)Share.City.Buildings[xbow.Index]).Mode);
                Assert.Equal(1, ((TowerBuilding)Share.City.Buildings[sweeper.Index]).Mode);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TappingADisarmedTrapThenReloadRearmsItForItsGold()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Built<TrapBuilding>(PlainConfig.Trap);
                world.Frames(1);
                // The later of two traps: its model is made frames after the first one's.
                var trap = world.Built<TrapBuilding>(PlainConfig.Trap);
                // DisarmTraps disarms the traps, and three frames pass before the gold is read.
                Share.Client.Debug.DisarmTraps();
                world.Frames(3);
                var gold = (int)Share.City.Resources.Value.Gold;

                // The tap must select the later trap itself, so the reload acts on it.
                Tap(world, trap.Position);
                Assert.Same(trap, Assert.IsType<HomeScene>(Share.Scenes.TopScene).SelectedCityObject);
                Object.FindObjectOfType<SelectionLayer>().ReloadButton.Button.onClick.Invoke();

                Assert.False(trap.Disarmed);
                // Rearming costs 10 gold.
                Assert.Equal(gold - 10, (int)Share.City.Resources.Value.Gold);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TappingAColliderWithNoParentSelectsNothing()
        {
            using (var world = ScreenWorld.Home())
            {
                // A free spot the size of a gold mine near (20, 20), away from the existing
                // buildings, is picked; the call gives a nullable point, read with Value.
                var at = BuildingPlacementUtils.FindPlaceForNewBuilding(Share.City.Buildings, Share.ConfigCity.Building[PlainConfig.GoldMine], new Common.Geometry.FVector(20, 20), null).Value;
                // A bare collider with no parent object is placed there, so the tap lands on a
                // collider that belongs to no city object.
                new GameObject("rock").AddComponent<BoxCollider>().transform.position = new Vector3(at.X.ToFloat(), 0, at.Y.ToFloat());

                Tap(world, at);

                // Hitting it must leave nothing selected and raise no exception.
                Assert.Null(Assert.IsType<HomeScene>(Share.Scenes.TopScene).SelectedCityObject);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TheBoostButtonSpeedsTheBarracksUpForItsGems()
        {
            using (var world = ScreenWorld.Home())
            {
                var barracks = world.Built<ProducerBuilding>(PlainConfig.Barracks);
                var gems = (int)Share.City.Resources.Value.Gems;
                Tap(world, barracks.Position);

                // The boost takes 5 gems and sets the barracks' boost to end one hour from now.
                Object.FindObjectOfType<SelectionLayer>().BoostButton.Button.onClick.Invoke();

                Assert.Equal(gems - 5, (int)Share.City.Resources.Value.Gems);
                // Five seconds of tolerance cover the time between the press and reading Now.
                Assert.Equal(Share.City.Now + TimeSpan.FromHours(1), barracks.BoostStop, TimeSpan.FromSeconds(5));
            }
        }

        [Fact]
        public void TheAchievementsRewardButtonPaysItsGems()
        {
            using (var world = ScreenWorld.Home())
            {
                Share.Client.Debug.AddAchievement(AchievementId.Obstacles, 1);
                var gems = (int)Share.City.Resources.Value.Gems;
                Share.PrimaryScenes.ShowAchievementsScene();
                // The achievements scene fills its panels over frames, so the test runs until the
                // obstacles panel exists before looking for it.
                world.RunUntil(() => Object.FindObjectsOfType<AchievementPanel>().Any(p => p.Id == AchievementId.Obstacles));
                var panel = Object.FindObjectsOfType<AchievementPanel>().First(p => p.Id == AchievementId.Obstacles);
                panel.OnGetRewardButton();
                Assert.Equal(gems + 5, (int)Share.City.Resources.Value.Gems);
                // The reward pays 5 gems and Collected for the achievement becomes 1.
                Assert.Equal(1, Share.User.Achievements[AchievementId.Obstacles].Collected);
            }
        }

        [Fact]
        public void TheTipTellsTheTakenQuestAndCountsATapOnIt()
        {
            using (var world = ScreenWorld.Home())
            {
                Share.Client.Debug.TakeQuest(PlainConfig.TreasureQuest);
                // The tip looks for a quest every two seconds.
                world.Frames(70);
                var tip = Object.FindObjectOfType<TipPanelController>();
                Assert.Contains("treasure", tip.TipText.text);
                // TipsClickCount is kept in local user data, so the test compares against its
                // value before the tap rather than zero.
                var clicks = UserLocalData.TipsClickCount;

                tip.OnClick();

                Assert.Equal(clicks + 1, UserLocalData.TipsClickCount);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TheDefenceReportListsTheAttackAndClosingItClearsIt()
        {
            using (var world = ScreenWorld.Home())
            {
                Share.Client.Debug.AttackMe(false);
                // The greeting layer shows some frames after the attack, so the test waits until
                // it is active.
                world.RunUntil(() => Object.FindObjectOfType<AttackedGreetingsLayer>()?.Active == true);
                var layer = Object.FindObjectOfType<AttackedGreetingsLayer>();
                // The report's rating change reads 0 for this attack.
                Assert.Equal("0", layer.RatingChange.text);
                layer.Close();
                // Closing the layer removes the attack from the user's offline events.
                Assert.Equal(0, Share.User.OfflineEvents.Count);
            }
        }

        [Fact]
        public void TheShieldTipsResetEndsTheShield()
        {
            using (var world = ScreenWorld.Home())
            {
                // A one-day shield is bought first so there is one to reset.
                Assert.Equal(ChangeCityReply.Success, Share.CityService.BuyShield(TimeSpan.FromDays(1), true));
                var shield = Object.FindObjectOfType<HomeSceneLayer>().ShieldController;
                // The controller is set, then clicked to open its tip, whose reset asks for
                // confirmation in a message box.
                shield.Set();
                shield.OnClick();
                shield.GetComponentInChildren<ShieldTipPanel>().OnResetClick();
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();
                // Once confirmed, the shield's end is no later than the city's now.
                Assert.True(Share.User.Shield <= Share.City.Now);
            }
        }

        [Fact]
        public void TheBaseEditorsRemoveAllThenLaterSavesTheEmptiedDraft()
        {
            using (var world = ScreenWorld.Home())
            {
                Share.PrimaryScenes.ShowBaseEditorScene();
                var layer = Object.FindObjectOfType<BaseEditorLayer>();
                // Removing all asks for confirmation, given through the message box.
                layer.OnRemoveAll();
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();
                // Later leaves the editor for home and keeps the emptied draft, so layout 0 no
                // longer places the gold mine.
                layer.OnLater();
                Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                Assert.False(Share.City.Layouts[0].Positioned(Share.City.Buildings.FindByDescripitionId(PlainConfig.GoldMine)));
            }
        }

        [Fact]
        public void TheBaseEditorsApplyRefusesADraftShortOfBuildingsAndPutsAWholeOneInPlace()
        {
            using (var world = ScreenWorld.Home())
            {
                Share.PrimaryScenes.ShowBaseEditorScene();
                var editor = Share.Scenes.TopScene;
                var layer = Object.FindObjectOfType<BaseEditorLayer>();
                layer.OnRemoveAll();
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();
                // An empty draft is refused: Apply leaves the editor on top.
                layer.OnApply();
                Assert.Same(editor, Share.Scenes.TopScene);

                // As Base fills the draft from the current base, which Apply then accepts after a
                // confirmation, going home.
                layer.OnAsBase();
                layer.OnApply();
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();
                Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                // Afterwards layout 0 reports itself empty.
                Assert.True(Share.City.Layouts[0].Empty());
            }
        }
    }
}
