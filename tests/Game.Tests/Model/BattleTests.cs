/*
 * Runs full fights on the plain config against a default user's city. Every test builds a battle
 * with NewBattle, calls Init (and Start when it drives the fight itself), and then ticks until the
 * battle reports Stopped. The tests cover unit drops and stock, replay determinism, a scripted
 * bot, pathing round or through walls, loot caps, rating and shield formulas, and a written robot
 * wave.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.BattleBots;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Nexus;
using GameServer;
using Xunit;

namespace Game.Tests.Model
{
    public class BattleTests
    {
        /// <summary>
        /// Builds a battle with a fixed id (77) and a fixed attacker (id 1, HQ level 1, rating
        /// 100). The defender is made from the given user's city and resources. The mode decides
        /// whether the battle is played live or from recorded actions.
        /// </summary>
        private static Battle NewBattle(Config config, User defender, BattleMode mode, Weapon[] army)
        {
            return new Battle(new ObjectId(77), new BattleSerialization(ModelWorld.Log, false), config, ModelWorld.Log, mode)
            {
                Attacker = new Attacker { Id = new ObjectId(1), HqLevel = 1, Rating = 100, Weapons = army, ClanUnits = Weapon.EmptyWeapons },
                Defender = DefenderUtils.Make(defender.CreateInfo(), 1, new Victim { HqLevel = 1 }, defender.City, Weapon.EmptyWeapons, defender.City.Resources.Value, 0, false),
            };
        }

        /// <summary>
        /// The 100000-tick cap makes a fight that never ends fail the assertion instead of hanging
        /// the test run.
        /// </summary>
        private static void Play(Battle battle)
        {
            for (var i = 0; i < 100000 && !battle.Stopped; i++)
                battle.Tick();
            Assert.True(battle.Stopped);
        }

        [Fact]
        public void RaidIsScoredAndItsReplayGivesTheSameResult()
        {
            var config = ModelWorld.MakeConfig();
            var defender = ModelWorld.NewUser(config, 2);
            var army = new[] { new Weapon(WeaponType.Unit, PlainConfig.Melee, 1, 10) };
            var battle = NewBattle(config, defender, BattleMode.Battle, army);
            battle.Init();
            battle.Start();
            var hq = defender.City.Buildings.FindByDescripitionId(PlainConfig.Hq).Position;
            // The army holds 10 melee units, so the first 10 drops succeed and the eleventh
            // reports OutOfStock. Each unit is dropped 4 cells east of the HQ.
            for (var i = 0; i != 10; i++)
                Assert.Equal(BattleActionResult.Success, battle.UseWeapon(0, hq + new FVector(4f, 0f), true));
            Assert.Equal(BattleActionResult.OutOfStock, battle.UseWeapon(0, hq + new FVector(4f, 0f), true));
            Play(battle);
            Assert.True(battle.Summary.Damage > 0);
            Assert.True(battle.Summary.Stars > 0);

            // The replay uses the same config, defender and army, and receives every recorded
            // action before Init. Equal damage and stars show that the simulation gives the same
            // result from the same actions.
            var replay = NewBattle(config, defender, BattleMode.Replay, army);
            replay.Actions.AddActions(battle.Actions.ActionsAfter(0));
            replay.Init();
            replay.Start();
            Play(replay);
            Assert.Equal(battle.Summary.Damage, replay.Summary.Damage);
            Assert.Equal(battle.Summary.Stars, replay.Summary.Stars);
        }

        [Fact]
        public void RobotBotPlaysTheWholeFightInStart()
        {
            var config = ModelWorld.MakeConfig();
            var defender = ModelWorld.NewUser(config, 2);
            var battle = NewBattle(config, defender, BattleMode.Battle, new[] { new Weapon(WeaponType.Unit, PlainConfig.Melee, 1, 8), new Weapon(WeaponType.Unit, PlainConfig.Archer, 1, 8) });
            battle.FakeLevel = 2;
            battle.Init();
            // The bot plays the whole fight inside Start, so BattleDone must already have fired
            // when Start returns.
            var bot = new Bot2(battle, BotType.Robot, true, new TestParams { UseIt = true, RandomSeed = 5 });
            var done = false;
            bot.BattleDone += () => done = true;

            bot.Start();

            Assert.True(done);
            Assert.True(battle.Stopped);
            Assert.NotEqual(FVector.Zero, bot.FirstUsedSpawnPoint);
            Assert.True(battle.Summary.Damage > 0);
            Assert.Contains("wave 1", bot.Report);
        }

        /// <summary>
        /// A wall line west of the base: with a short way round its end the melee unit walks round
        /// and never strikes a wall; with the line spanning the map it breaks through.
        /// </summary>
        [Theory]
        [InlineData(18, 26, false)]
        [InlineData(1, 42, true)]
        public void UnitWalksRoundAWallOrBreaksThrough(int wallStart, int wallEnd, bool blocked)
        {
            var config = ModelWorld.MakeConfig();
            var defender = ModelWorld.NewUser(config, 2);
            // Puts one wall segment on each cell from wallStart to wallEnd, centered at x = 12.5.
            // The range 18–26 leaves open ground around both ends, while 1–42 closes the way.
            for (var y = wallStart; y <= wallEnd; y++)
                defender.City.Buildings.AddBuilding(config.Building[PlainConfig.Wall], new FVector(12.5f, y + 0.5f), 1);
            var battle = NewBattle(config, defender, BattleMode.Battle, new[] { new Weapon(WeaponType.Unit, PlainConfig.Melee, 1, 1) });
            battle.Init();
            battle.Start();
            var hits = 0;
            battle.HittingWall += p => hits++;
            // The wall count is taken before the drop. A smaller count afterwards means the unit
            // destroyed at least one segment.
            var walls = battle.Objs.Objs[(int) BattleObjectType.BldWall].Count;
            // The unit is dropped west of the wall line at y = 22.5, inside both wall ranges. The
            // check that X is greater than 13 after 800 ticks then proves it got past the line
            // either way.
            Assert.Equal(BattleActionResult.Success, battle.UseWeapon(0, new FVector(6.5f, 22.5f), true));
            for (var t = 0; t < 800; t++)
                battle.Tick();

            var unit = (BattleUnit) battle.Objs.Objs[(int) BattleObjectType.AttackerUnit][0];
            Assert.True(unit.Position.X > (FInt) 13);
            Assert.Equal(blocked, hits > 0);
            Assert.Equal(blocked, battle.Objs.Objs[(int) BattleObjectType.BldWall].Count < walls);
        }

        [Fact]
        public void AWarBaseWithItsHqPastTheLootCapTableTakesTheLastCap()
        {
            var config = ModelWorld.MakeConfig();
            // The cap table has only one entry, so a defender whose HQ is beyond it must still
            // take that entry and keep gold in its buildings.
            config.Raid.LootCaps = new[] { new LootCap { StoragePercent = 20, MaxVictim = 100, RichDefender = 1000 } };
            var defender = ModelWorld.NewUser(config, 2);
            var battle = NewBattle(config, defender, BattleMode.Battle, Weapon.EmptyWeapons);
            battle.Attacker.HqLevel = 0;
            battle.Defender = DefenderUtils.Make(defender.CreateInfo(), 0, new Victim { HqLevel = 1 }, defender.City, Weapon.EmptyWeapons, defender.City.Resources.Value, 10, false);
            battle.Init();
            Assert.Contains(battle.Defender.Buildings, b => b.Resources.Gold > 0);
        }

        [Fact]
        public void RaidRatingIsZeroSumAndShieldFollowsDamage()
        {
            var raid = ModelWorld.MakeConfig().Raid;
            int attacker, defender;
            // Each outcome's two changes add to zero: a lost raid moves 20 points to the defender,
            // and a won raid with 3 stars moves 30 points to the attacker.
            raid.RatingChange(1, 100, 1, 100, false, 0, out attacker, out defender);
            Assert.Equal(-20, attacker);
            Assert.Equal(20, defender);
            raid.RatingChange(1, 100, 1, 100, true, 3, out attacker, out defender);
            Assert.Equal(30, attacker);
            Assert.Equal(-30, defender);

            // Damage 10 gives no shield. Damage 50 gives 16 hours at the first argument's value 1,
            // and 12 hours at 5.
            Assert.Equal(System.TimeSpan.Zero, raid.ShieldTiming(1, 10));
            Assert.Equal(System.TimeSpan.FromHours(16), raid.ShieldTiming(1, 50));
            Assert.Equal(System.TimeSpan.FromHours(12), raid.ShieldTiming(5, 50));
        }

        /// <summary>
        /// As BattleService.FakeReplay writes the tutorial robots: drops, then a stop that holds
        /// until the end, so the robots fight until they fall or the base does.
        /// </summary>
        [Fact]
        public void WrittenRobotWaveIsReplayedUntilTheFightEnds()
        {
            var config = ModelWorld.MakeConfig();
            var defender = ModelWorld.NewUser(config, 2);
            var battle = NewBattle(config, defender, BattleMode.Replay, new[] { new Weapon(WeaponType.Unit, PlainConfig.Robot, 1, 2) });
            battle.FakeLevel = 1;
            // Two robot drops 5 ticks apart are written before Init, followed by a stop. A tick
            // count above 100 shows that the fight went on after the stop was read.
            battle.Actions.WriteUnit(battle.TotalTicks, 0, new FVector(1f, 21f));
            battle.Actions.WriteUnit(battle.TotalTicks - 5, 0, new FVector(1f, 23f));
            battle.Actions.WriteStop();
            battle.Init();
            battle.Start();
            var ticks = 0;
            for (; ticks < 100000 && !battle.Stopped; ticks++)
                battle.Tick();

            Assert.True(battle.Stopped);
            Assert.True(ticks > 100);
            // Both robots appear in the summary's first weapon slot.
            Assert.Equal(2, battle.Summary.UsedUnits[0].Count);
        }
    }
}
