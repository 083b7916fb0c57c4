/*
 * Runs an automated bot against a debug test battle and reports how it went. The static factories
 * first start a test battle, either through the editor or through the battle service, against the
 * active user's city or a given user's city. They then wrap the service's current battle, or
 * clones of it, in instances that each drive their own Bot2. Callers call Init, then call Update
 * repeatedly while Active is true. The bot's BattleDone event clears Active, and Report then
 * formats the battle summary.
 */
namespace BelriNex.Unity.Game
{
    using Common;
    using Common.DebugBattle;
    using Model.Battle;
    using Model.BattleBots;
    using Model.Config;
    using Model.Types;
    using Model.User;
    using UnityEngine;

    public class DebugBotWrapper
    {
        private readonly Model.BattleBots.BotBase _bot;

        public DebugBotWrapper(Battle battle, TestParams testParams, ArmyType armyType)
        {
            Battle = battle;
            // The bot type and the robot flag both come from the army type. testParams is null
            // when the wrapper comes from CreateWrapper without test parameters.
            _bot = new Bot2(battle, ArmyTypeUtils.BotType(armyType), ArmyTypeUtils.IsRobot(armyType), testParams);
            // BattleDone removes this handler again, so the event is handled once per wrapper.
            _bot.BattleDone += BattleDone;
        }

        public Battle Battle { get; private set; }

        public bool Active { get; private set; }
        public BattleSummary Summary { get { return _bot.Battle.Summary; } }
        /// <summary>
        /// The casts here and in BotReport hold because the constructor always creates a Bot2.
        /// </summary>
        public int Seed { get { return ((Bot2) _bot).RandomSeed; } }
        public string BotReport { get { return ((Bot2) _bot).Report; } }

        private void BattleDone()
        {
            _bot.BattleDone -= BattleDone;
            Active = false;
        }

        public void Init()
        {
            Battle.Init();
            Active = true;
        }

        public void Update()
        {
            // A failing tick is only logged. Active stays true, so the caller's update loop keeps
            // ticking after an exception.
            try
            {
                _bot.Tick();
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("Bot tick failed: {0}", e);
            }
        }

        public string Report(bool full = false)
        {
            int units = 0;
            // Adds up the counts of every used-unit entry into one total.
            for (int i = 0; i < Summary.UsedUnits.Length; ++i)
            {
                units += Summary.UsedUnits[i].Count;
            }
            // The percentage uses integer division and needs a nonzero available total. For
            // example, 350 looted of 1000 available gives 35.
            string s = string.Format("bot done, stars {0}, dmg {1}, resources {2} ({3}%), used units {4}, seed {5}", 
                Summary.Stars, Summary.Damage, Summary.Resources.Total, 
                Summary.Resources.Total*100/_bot.Battle.AvailableResources.Total, 
                units, Seed);
            if (full) s += string.Format(", bot report {0}", BotReport);
            return s;   
        }

        private static Defender CreateDefender(User u)
        {
            // The defender is rebuilt from the city's JSON, and its resources are then filled from
            // the user's building config.
            var d = Defender.FromJson(u.City.ToJson());
            d.FillResources(u.Config.Building);
            return d;
        }

        public static User GetActiveUser()
        {
            // In the editor or on the home scene the signed-in user is the target. While viewing
            // another user, that user's profile is the target. Otherwise the result is null, which
            // makes CreateBattle fail.
            if (Share.Client.Editor != null || Share.PrimaryScenes.HomeScene.Active)
            {
                return Share.User;
            }
            if (Share.PrimaryScenes.SeeUser.Active)
            {
                return Share.PrimaryScenes.SeeUser.UserProfile;
            }
            return null;
        }

        private static bool CreateBattle(ArmyType armyType, Weapon[] weapons, User defenderUser)
        {
            // With no defender no battle is started, and every public factory returns null.
            if (defenderUser == null) return false;

            var attacker = new Attacker
            {
                Id = Share.User.Id,
                HqLevel = BuildingsUtils.HqLevel(Share.User.City.Buildings),
                Weapons = weapons,
                ClanUnits = Share.City.Weapons.ClanUnits.ToArray(),
            };

            // The editor path passes the city JSON and the PvE-editor flag. The normal path uses a
            // built defender plus a fake level and fake settings derived from the army type.
            if (Share.Client.Editor != null)
            {
                Share.Client.Editor.Test(defenderUser.City.ToJson(), attacker, Share.IsPveEditor);
            }
            else
            {
                var defender = CreateDefender(defenderUser);
                Share.BattleService.Test(attacker, defender, 0, ArmyTypeUtils.FakeLevel(armyType), ArmyTypeUtils.FakeSetting(armyType));
            }

            return true;
        }

        private static bool CreateBattle(ArmyType armyType, Weapon[] weapons)
        {
            return CreateBattle(armyType, weapons, GetActiveUser());
        }

        public static DebugBotWrapper CreateWrapper(ArmyType armyType, Weapon[] weapons, TestParams testParams = null)
        {
            if (!CreateBattle(armyType, weapons)) return null;

            return new DebugBotWrapper(Share.BattleService.Battle, testParams, armyType);
        }

        private static DebugBotWrapper[] CreateWrappers(ArmyType armyType, int num)
        {
            var wrappers = new DebugBotWrapper[num];
            // One randomly chosen index gets the service's live battle and the others get clones,
            // so exactly one wrapper drives the real battle.
            int real = global::Common.Nexus.Random.Next(num);
            for (int i = 0; i < num; ++i)
            {
                var battle = i == real ? Share.BattleService.Battle : Share.BattleService.Battle.Clone();
                // Each wrapper gets its own random seed so that parallel runs differ.
                TestParams testParams = new TestParams {UseIt = true, RandomSeed = global::Common.Nexus.Random.Next()};
                wrappers[i] = new DebugBotWrapper(battle, testParams, armyType);
            }
            return wrappers;
        }

        public static DebugBotWrapper[] CreateWrappers(ArmyType armyType, int num, Weapon[] weapons)
        {
            if (!CreateBattle(armyType, weapons)) return null;
            // CreateBattle must run first, because the private overload reads the battle the
            // service has just set up.
            return CreateWrappers(armyType, num);
        }

        public static DebugBotWrapper[] CreateWrappers(ArmyType armyType, int num, Weapon[] weapons, User defender)
        {
            if (!CreateBattle(armyType, weapons, defender)) return null;
            return CreateWrappers(armyType, num);
        }
    }
}
