/*
 * Checks the PvE sea map of a default user: loading units onto the ship, setting and sailing
 * paths, collecting treasure and quest rewards, safe routing around fights, exploring and
 * revealing cells, and the gem price of paid units. Time moves forward with Complete, which lands
 * the ship at the end of its path.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using GameServer;
using Xunit;

namespace Game.Tests.Model
{
    public class PveTests
    {
        private readonly Config _config = ModelWorld.MakeConfig();
        private readonly User _user;

        public PveTests()
        {
            _user = ModelWorld.NewUser(_config);
        }

        private PveMap Map { get { return _user.Pve.Map; } }

        /// <summary>
        /// Pairs a flat list x0, y0, x1, y1, … into cells. A trailing odd value is dropped by the
        /// integer division.
        /// </summary>
        private static Vector[] Cells(params int[] xy)
        {
            var cells = new Vector[xy.Length / 2];
            for (var i = 0; i != cells.Length; i++)
                cells[i] = new Vector(xy[i * 2], xy[i * 2 + 1]);
            return cells;
        }

        [Fact]
        public void ShipSailsToTheTreasureAndTheQuestPaysOnCollect()
        {
            // No path can be set before units are loaded.
            Assert.Equal(PveReply.NoUnits, Map.Path.SetPath(Cells(0, 1), _user.Now, false));
            Assert.Equal(PveReply.Success, Map.Ship.LoadUnits(new[] { new Weapon(WeaponType.Unit, PlainConfig.Archer, 1, 5) }, Weapon.EmptyWeapons, true, true));

            // A one-step path to (1, 0) crosses an island, and a jump straight to (1, 1) is not a
            // valid move. Only the four-cell route around them is accepted.
            Assert.Equal(PveReply.CrossIsle, Map.Path.SetPath(Cells(1, 0), _user.Now, false));
            Assert.Equal(PveReply.InvalidMove, Map.Path.SetPath(Cells(1, 1), _user.Now, false));
            Assert.Equal(PveReply.Success, Map.Path.SetPath(Cells(0, 1, 1, 1, 2, 1, 2, 0), _user.Now, true));
            Assert.True(Map.Path.Sailing);

            // Thirty minutes covers the whole route. On arrival the treasure cell is emptied into
            // the hold (100 gold) and the quest is marked complete.
            _user.Complete(_user.Now + TimeSpan.FromMinutes(30));
            Assert.Equal(PlainConfig.PveTreasure, Map.Path.Position);
            Assert.Null(Map[PlainConfig.PveTreasure].Content);
            Assert.Equal(100, Map.Ship.Hold.Gold.Value);

            var quest = _config.Quest[PlainConfig.TreasureQuest];
            Assert.True(_user.Pve.Quests.IsComplete(quest.Id));
            var gems = _user.City.Resources.Value[ResourceId.Gems];
            // The quest reward of 3 gems can be collected only once.
            Assert.Equal(PveReply.Success, _user.Pve.Quests.CollectReward(quest, true));
            Assert.Equal(gems + 3, _user.City.Resources.Value[ResourceId.Gems]);
            Assert.Equal(PveReply.NotAvailable, _user.Pve.Quests.CollectReward(quest, true));
        }

        [Fact]
        public void SafePathAvoidsAFightTheShipCannotWin()
        {
            Map.Ship.LoadUnits(new[] { new Weapon(WeaponType.Unit, PlainConfig.Melee, 1, 1) }, Weapon.EmptyWeapons, true, true);
            var fight = (PveFight) Map[PlainConfig.PveFight].Content;
            Assert.False(Map.CouldDefeat(fight));

            var path = new System.Collections.Generic.List<Vector>();
            // The target is (0, 2). The shortest path goes through the fight cell, while the safe
            // path to (1, 2), with no extra cells excluded, avoids it. There is no path to (0, 3)
            // at all.
            Assert.True(Map.FindPath(path, PlainConfig.PveHq, new Vector(0, 3 - 1 + 0)));
            Assert.Contains(PlainConfig.PveFight, path);
            Assert.True(Map.FindSafePath(path, PlainConfig.PveHq, new Vector(1, 2), new Vector[0]));
            Assert.DoesNotContain(PlainConfig.PveFight, path);
            Assert.False(Map.FindPath(path, PlainConfig.PveHq, new Vector(0, 3)));
        }

        [Fact]
        public void HiddenCellOpensOnlyAfterTheShipExploresNextToIt()
        {
            var hidden = new Vector(1, 3);
            var revealed = new System.Collections.Generic.List<Vector>();
            // The handler records each reveal, so the test can check that exactly one event fired.
            Map.CellRevealed += revealed.Add;
            Assert.False(Map.Revealed(hidden));
            Assert.Equal(PveReply.NotExplored, Map.Reveal(hidden, true));
            Map.Ship.LoadUnits(new[] { new Weapon(WeaponType.Unit, PlainConfig.Archer, 1, 5) }, Weapon.EmptyWeapons, true, true);
            // A path can't end on a cell that is not revealed. Sailing to (1, 2), next to it,
            // explores the cell instead.
            Assert.Equal(PveReply.NotRevealed, Map.Path.SetPath(Cells(0, 1, 1, 1, 1, 2, 1, 3), _user.Now, false));
            Assert.Equal(PveReply.Success, Map.Path.SetPath(Cells(0, 1, 1, 1, 1, 2), _user.Now, true));
            _user.Complete(_user.Now + TimeSpan.FromMinutes(30));
            Assert.True(Map.Explored(hidden));
            Assert.Equal(PveReply.Success, Map.Reveal(hidden, true));
            Assert.True(Map.Revealed(hidden));
            Assert.Equal(new[] { hidden }, revealed);
            // Revealing a cell that is already revealed is refused.
            Assert.Equal(PveReply.NotAvailable, Map.Reveal(hidden, true));
        }

        [Fact]
        public void PaidUnitsCostNoLessGemsThanTheirGoldAtTheShop()
        {
            var gems = _user.City.Resources.Value[ResourceId.Gems];
            Assert.Equal(PveReply.Success, Map.Ship.LoadUnits(new[] { new Weapon(WeaponType.Unit, PlainConfig.Melee, 1, 10) }, Weapon.EmptyWeapons, true, true));
            var gold = _config.Unit[PlainConfig.Melee].Level(1).Cost.Value * 10;
            // The upper bound of int.MaxValue turns this into an "at least" check: the gems spent
            // must be no fewer than the shop's gem price for the units' gold cost (10 × the level
            // 1 cost).
            Assert.InRange(gems - _user.City.Resources.Value[ResourceId.Gems], _config.Shop.ResourcePrice(gold, ResourceId.Gold), int.MaxValue);
        }

        [Fact]
        public void ShipArmyRules()
        {
            // The ship can't take 21 archers but can take 5.
            Assert.Equal(PveReply.NoRoom, Map.Ship.LoadUnits(new[] { new Weapon(WeaponType.Unit, PlainConfig.Archer, 1, 21) }, Weapon.EmptyWeapons, true, false));
            Assert.Equal(PveReply.Success, Map.Ship.LoadUnits(new[] { new Weapon(WeaponType.Unit, PlainConfig.Archer, 1, 5) }, Weapon.EmptyWeapons, true, true));

            var level = _config.Campaign[PlainConfig.Campaign].FindById(1);
            CampaignLevelStatus status;
            // Campaign level 1 is out of reach from the home cell. Once the ship is sailing, the
            // attack is refused for that reason instead, and loading or unloading away from home
            // is refused.
            Assert.Equal(AttackResult.TooFar, _user.Pve.CheckAttack(level, true, out status, true));
            Assert.Equal(PveReply.Success, Map.Path.SetPath(Cells(0, 1, 1, 1, 2, 1), _user.Now, true));
            Assert.Equal(AttackResult.Sailing, _user.Pve.CheckAttack(level, true, out status, true));
            Assert.Equal(PveReply.NotHome, Map.Ship.LoadUnits(new[] { new Weapon(WeaponType.Unit, PlainConfig.Archer, 1, 1) }, Weapon.EmptyWeapons, true, false));
            Assert.Equal(PveReply.NotHome, Map.Ship.UnloadHold(false));
        }
    }
}
