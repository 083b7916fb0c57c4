/*
 * Clan war screen tests that run a client and server together in a ScreenWorld. They press the
 * real layers found in the scene and check both the client's shared state and what the server
 * returns to a second player's connection. Each test holds the world in a using block so it is
 * disposed at the end, advances it with RunUntil or a fixed number of frames, and finishes by
 * asserting that no exceptions were logged. The war-end test depends on WarOver, which reaches the
 * server's wars by reflection, and the reserve test uses Tap to press a unit panel as a finger
 * would.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using BelriNex.Model.Clan;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components.ClanWar;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.ClanWar;
using BelriNex.Unity.Game.Ui.Home;
using Game.Tests.Services;
using GameServer;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Screens
{
    public class ClanWarServerTests
    {
        [Fact]
        public void AWarAttackGoesIntoTheWarWithTheClansPointsAndTakesOneOfTheAttackersAttacks()
        {
            using (var world = ScreenWorld.Home())
            {
                // other is the enemy's own client: its user is the expected defender, and its
                // connection later asks the server for profiles.
                var other = SocialScreenTests.AtWar(world);
                // Melee units go into the clan bunker so the war battle has troops to land.
                world.Client.Debug.AddClanUnits(Share.ConfigCity.Unit[PlainConfig.Melee], 1, 20);
                var scene = Share.PrimaryScenes.BattleScene;
                // The enemy's shield picks his clan, with the hint to pick a member; his island shows on
                // screen, and its icon's tap or the island's own opens his menu, whose attack fights him.
                var attack = Object.FindObjectOfType<ClanWarsAttackLayer>();
                // Index 1 is the enemy's shield and index 0 is ours, whose rating is read after
                // the battle.
                var shield = attack.ClanShields.GetComponentsInChildren<ClanShieldPanel>()[1];
                // The name fills in only once the war reaches the client, so it is waited for.
                world.RunUntil(() => shield.Name.text == "Grey Owl");
                // Opened on its overview: the empty enemy slots pick no clan, so the shield stays seen.
                var islands = Object.FindObjectOfType<ClanWarVictimIslands>().IslandPositions;
                // The frames let the camera start its move to the islands' overview; waiting for a
                // still camera straight away could end before the move begins.
                world.Frames(30);
                world.RunUntil(() => !Share.Graphics.Camera3D.Moving);
                Assert.Equal(islands.CameraPosition, Share.Graphics.Camera3D.CameraTransform.position);
                // An alpha of 1 means the shield has not faded on the overview.
                Assert.Equal(1, shield.Alpha);
                shield.OnButtonClick();
                // Picking the clan hides the clan hint and shows the player hint in its place.
                Assert.True(attack.HintPlayer.gameObject.activeSelf && !attack.HintClan.gameObject.activeSelf);
                world.RunUntil(() => !Share.Graphics.Camera3D.Moving);
                // Exactly one user icon is active, the enemy's; Single fails the test on none or
                // several.
                var icon = Object.FindObjectsOfType<ClanWarUserIcon>().Single(i => i.gameObject.activeInHierarchy);
                // The icon must lie on screen, because the later tap at its position is what
                // reaches the island.
                Assert.True(new Rect(0, 0, Screen.width, Screen.height).Contains(icon.transform.position));
                icon.GetComponent<Button>().onClick.Invoke();
                Assert.NotNull(Object.FindObjectOfType<ClanMemberMenuLayer>());
                // Closing the menu first makes the next lookup find the one the island tap opens,
                // not the icon's.
                ClanMemberMenuLayer.Close();
                Assert.Null(Object.FindObjectOfType<ClanMemberMenuLayer>());
                CityScreenTests.Tap(world, icon.transform.position);
                Object.FindObjectOfType<ClanMemberMenuLayer>().OnAttackButtonClick();
                world.RunUntil(() => scene.Battle != null);
                Assert.Equal(other.User.Id, scene.Battle.Defender.Id);
                BattleServiceTests.Fight(world, world.Client, scene.Battle);
                // Both clients must have heard from the server: our user has spent one attack, and
                // the enemy's copy of the war shows points for participant 0.
                world.RunUntil(() => Share.User.ClanWarAttacks == 1 && other.Clan.War.ParticipantPoints(0) > 0);

                Assert.True(scene.Battle.Summary.Stars > 0);
                // The user's war end is taken from the war he attacked in.
                Assert.Equal(Share.Client.Clan.War.End, Share.User.ClanWarEnd);
                Assert.True(Share.Client.Clan.War.ParticipantPoints(0) > 0);
                // Profiles are fetched on the enemy's connection, so they show what the server
                // stored rather than this client's copy.
                User profile = null;
                other.Info.RequestUserProfile(Share.User.Id, u => profile = u);
                BelriNex.Model.ClanWar.ClanWar war = null;
                other.Info.RequestClanWarProfile(other.Clan.War.Id, w => war = w);
                world.RunUntil(() => profile != null && war != null);
                Assert.Equal(1, profile.ClanWarAttacks);
                // The war holds exactly one battle, and we are its attacker.
                Assert.Equal(Share.User.Id, Assert.Single(war.Battles.Value).Attacker);

                // Back on the war screen its shield and its ratings show the clan's points.
                world.RunUntil(() => Share.Scenes.TopScene is LayeredScene<BattleCompleteLayer>);
                Object.FindObjectOfType<BattleCompleteLayer>().OnCloseClick();
                var points = Share.Client.Clan.War.ParticipantPoints(0).ToString();
                // Our shield's rating is waited on because the points reach it only after the
                // screen reopens.
                world.RunUntil(() => attack.ClanShields.GetComponentsInChildren<ClanShieldPanel>()[0].Rating.text == points);
                attack.OnRatingsButtonClick();
                var panel = Object.FindObjectOfType<ClanWarsRatingsLayer>().WarInfoPanel;
                // The ratings panel fills over time, so its first clan row is waited for as well.
                world.RunUntil(() => panel.Clans[0].Row.Points.text == points);
                Assert.Equal("Red Fox", panel.Clans[0].Row.Name.text);
                // The reward shown is the key of GetClanWarReward(0, 1).
                Assert.Equal(Share.ConfigCity.Raid.GetClanWarReward(0, 1).Key.ToString(), panel.Clans[0].Reward.text);
                // Our clan has one member, so its scroll holds a single row, and that row's attack
                // rating is the clan's points.
                var row = panel.Scroll.GetComponentsInChildren<ClanWarsMemeber>().Single();
                Assert.Equal(points, row.AttackRating.text);
                // The defender's row in his clan opens the battles menu with the battle.
                panel.Clans.First(c => c.Clan == other.User.Clan).GetComponent<Button>().onClick.Invoke();
                panel.Scroll.GetComponentsInChildren<ClanWarsMemeber>().Single().GetComponent<Button>().onClick.Invoke();
                var menu = Object.FindObjectOfType<ClanBattlesMenuLayer>();
                // Only the first of the menu's battle entries is active, matching the one battle
                // fought.
                Assert.Equal(new[] { true, false }, menu.Battles.Take(2).Select(b => b.gameObject.activeSelf));
                Assert.Empty(world.Exceptions);
            }
        }

        /// <summary>
        /// The reserve needs a clan and a built bunker before the no-war layer can open it.
        /// </summary>
        [Fact]
        public void AUnitSentToTheReserveGoesIntoTheClansReserveAndAChosenPriorityHoldsAtTheNextStart()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                // Clan creation replies later, so the user's clan is waited on before the bunker
                // is built.
                world.RunUntil(() => Share.User.Clan.Valid);
                SocialScreenTests.BunkerBuilt(world);
                // The message box is instantiated before the clan-war button is pressed, and its
                // action is taken after; that action leads on to the no-war layer.
                var dialog = MessageBoxLayer.Instantiate();
                Object.FindObjectOfType<HomeClanWarsBlock>().OnClanBattle();
                dialog.OnAction();
                world.RunUntil(() => Object.FindObjectOfType<ClanWarsNoWarLayer>() != null);
                Object.FindObjectOfType<ClanWarsNoWarLayer>().OnReserveButtonClick();
                var reserve = Object.FindObjectOfType<ClanWarsReserveLayer>();
                // The first base army panel is the melee unit, which the reserve then holds as its
                // only entry.
                Tap(reserve.BaseArmyContent.GetChild(0).GetComponent<WeaponPanelScript>());
                // War may still be null until the server replies, hence the null-conditional
                // check.
                world.RunUntil(() => Share.Client.Clan.War?.Reserve != null);
                Assert.Equal(PlainConfig.Melee, Assert.Single(Share.Client.Clan.War.Reserve).DescriptionId);

                reserve.PrefsButtonClick();
                // Choosing the first unit in the preferences sets a non-zero priority value on the
                // user.
                reserve.PrefsPanel.UnitsContent.GetChild(0).GetComponent<WeaponPanelScript>().ThisButton.onClick.Invoke();
                var priorities = Share.User.ClanReservePriorities;
                Assert.NotEqual(0, priorities);
                // The settings' debug button empties the reserve.
                Share.PrimaryScenes.HomeScene.Layer.OnSettings();
                // The reserve is emptied before the restart, so the priorities are shown to be
                // kept apart from the reserve's contents.
                Object.FindObjectOfType<SettingsLayer>().OnResetReserve();
                world.RunUntil(() => Share.Client.Clan.War.Reserve == null);
                // Restart starts the game again over the same world, and the priorities must come
                // back unchanged.
                world.Restart();

                Assert.Equal(priorities, Share.User.ClanReservePriorities);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void AtAWarsEndEachMemberIsOfferedTheRewardAndTheClanBetweenWarsHasItsReserveAndTheWarAsAPastWar()
        {
            using (var world = ScreenWorld.Home())
            {
                // A clan out of wars, the first one held, stays out of the war.
                var third = world.Another();
                third.Clan.Create(new ClanOptions { Name = "Blue Jay", Icon = 1 }, r => { });
                world.RunUntil(() => third.User.Clan.Valid);
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2, War = true }, r => { });
                var other = world.Another();
                other.Clan.Create(new ClanOptions { Name = "Grey Owl", Icon = 3 }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid && other.User.Clan.Valid);
                // The second clan opts in by changing its options, after which our clan is in a
                // war.
                other.Clan.ChangeOptions(new ClanOptions { Name = "Grey Owl", Icon = 3, War = true }, r => { });
                world.RunUntil(() => Share.Client.Clan.WarNow);
                // The war's id is kept so it can be found among the past wars later.
                var war = Share.Client.Clan.War.Id;
                Assert.False(third.Clan.WarNow);
                // The ratings seen during the war, from the war screen, title it the current war.
                Object.FindObjectOfType<HomeClanWarsBlock>().OnClanBattle();
                var scene = Share.PrimaryScenes.ClanWars;
                world.RunUntil(() => scene.MyClanWar != null);
                Object.FindObjectOfType<ClanWarsAttackLayer>().OnRatingsButtonClick();
                var panel = Object.FindObjectOfType<ClanWarsRatingsLayer>().WarInfoPanel;
                // During the war the panel's date text is the localized current-war string.
                world.RunUntil(() => panel.DateText.text == "ClanWar.CurrentWar".Lang());
                Object.FindObjectOfType<ClanWarsRatingsLayer>().OnCloseClick();

                // The war screen shows the between-wars layer as soon as the end's status comes.
                WarOver(world);
                world.RunUntil(() => !Share.Client.Clan.War.Id.Valid);
                Assert.Null(Object.FindObjectOfType<ClanWarsAttackLayer>());
                Assert.NotNull(Object.FindObjectOfType<ClanWarsNoWarLayer>());
                // Closing the war screen lets the home offer the war reward in the resources
                // layer.
                scene.Close();
                world.RunUntil(() => Object.FindObjectOfType<GetResourcesLayer>() != null);
                // Gems are read before OK so the collected reward can be measured.
                var gems = (int)Share.City.Resources.Value.Gems;
                Object.FindObjectOfType<GetResourcesLayer>().OnOkButtonClick();
                User profile = null;
                // Asked on the collecting player's own connection, so after the collect.
                world.Client.Info.RequestUserProfile(Share.User.Id, u => profile = u);
                // The enemy's city also has a reward waiting, which shows that each member is
                // offered one.
                world.RunUntil(() => profile != null && other.User.City.Resources.ClanWarReward != null);

                // Collecting adds the reward's key to gems and clears the reward both here and in
                // the server's profile.
                Assert.Equal(gems + Share.ConfigCity.Raid.GetClanWarReward(0, 1).Key, (int)Share.City.Resources.Value.Gems);
                Assert.Null(Share.City.Resources.ClanWarReward);
                Assert.Null(profile.City.Resources.ClanWarReward);
                Assert.Equal(1, Share.Client.Clan.War.TotalWars);
                Assert.Equal(new[] { war }, Share.Client.Clan.War.PastWars);
                // Out of wars after one without points, the clan joins again from the home's button;
                // no other clan is in wars, so its reserve opens and stays.
                var dialog = MessageBoxLayer.Instantiate();
                Object.FindObjectOfType<HomeClanWarsBlock>().OnClanBattle();
                dialog.OnAction();
                world.RunUntil(() => Object.FindObjectOfType<ClanWarsNoWarLayer>() != null);
                Object.FindObjectOfType<ClanWarsNoWarLayer>().OnReserveButtonClick();
                // Two frames let the reserve layer become the top scene before its header closes
                // it.
                world.Frames(2);
                Assert.IsType<LayeredScene<ClanWarsReserveLayer>>(Share.Scenes.TopScene).Layer.Header.OnClose();

                // The ratings show it, once the screen has loaded it, as a past war of its day, and once only.
                BelriNex.Model.ClanWar.ClanWar past = null;
                // The past war's end is read from the server, on the enemy's connection, to work
                // out the date shown.
                other.Info.RequestClanWarProfile(war, w => past = w);
                world.RunUntil(() => past != null);
                Object.FindObjectOfType<ClanWarsNoWarLayer>().OnRatingsButtonClick();
                // The ratings panel is reused; it shows the past war only after PastWarsInfos has
                // loaded its first entry.
                world.RunUntil(() => ClanWarClientUtils.PastWarsInfos[0].Key != null);
                // The date is the end less twelve hours, in short date form. For example, an end
                // at 06:00 falls back to 18:00 the day before, so that day's date shows.
                Assert.Equal((past.Info.End - TimeSpan.FromHours(12)).ToString("d", CultureUtils.CultureInfo), panel.DateText.text);
                Assert.True(panel.WarInfoRoot.activeSelf);
                // Neither arrow shows, because there is only one past war.
                Assert.False(panel.LeftButton.activeSelf || panel.RightButton.activeSelf);
                Assert.Empty(world.Exceptions);
            }
        }

        /// <summary>
        /// Presses and releases the panel's button with one pointer event, calling its down and up
        /// handlers directly rather than its onClick.
        /// </summary>
        private static void Tap(WeaponPanelScript panel)
        {
            var tap = new PointerEventData(EventSystem.current);
            panel.ThisButton.OnPointerDown(tap);
            panel.ThisButton.OnPointerUp(tap);
        }

        // The war's day over on the server, as its passing leaves the war; the clans' war end stays
        // ahead, as the client's clock may be when the end comes.
        private static void WarOver(ScreenWorld world)
        {
            // Field reads a named instance field, public or not. If the name is not found,
            // GetField returns null and the read throws.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            object Field(object of, string name) => of.GetType().GetField(name, flags).GetValue(of);
            // The server world is reached through the ScreenWorld's private _server field.
            var server = Field(Field(world, "_server"), "World");
            // The ends are changed under a lock on the server world object, so code locking that
            // object sees them all change together.
            lock (server)
            {
                // _wars is read through the non-generic IDictionary because the field is only
                // known here as an object; each value is cast to ClanWar.
                foreach (BelriNex.Model.ClanWar.ClanWar war in ((IDictionary)Field(server, "_wars")).Values)
                    war.Info.End = DateTime.UtcNow;
            }
        }
    }
}
