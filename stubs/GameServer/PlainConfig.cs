// Stands in for the config data that the game's server holds and sends as ConfigItem data: one
// plain working config made with the project's own Config classes, a few entries of each kind.
// The server stand-in and the model tests read this same config.
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace GameServer
{
    public static class PlainConfig
    {
        // Building ids.
        public const int Hq = 1, GoldMine = 2, GoldStorage = 3, Barracks = 4, SpellFactory = 5, Laboratory = 6,
            Camp = 7, Mortar = 8, Wall = 9, Trap = 10, ClanBunker = 11, Cannon = 12, Builder = 13, Ship = 14,
            HeroPlace = 15;
        public const int XBow = 16, AirSweeper = 17, Sniper = 18;
        // Unit, spell, hero, obstacle, quest and campaign ids.
        public const int Melee = 1, Archer = 2, Robot = 10, HeroUnit = 19, Explosion = 1, Hero = 1;
        public const int Grave = 1, Tree = 3, Observatory = 27;
        public const int BuildBarracksQuest = 1, TreasureQuest = 2;
        public const int TutorialStart = 100020, TutorialComplete = 100200, FirstRobotsQuest = 200055, ObservatoryQuest = 300110;
        public const int Campaign = 1;
        // PvE map cells.
        public static readonly Vector PveHq = new Vector(0, 0);
        public static readonly Vector PveTreasure = new Vector(2, 0), PveFight = new Vector(0, 2), PveMine = new Vector(1, 1),
            PveWork = new Vector(2, 2), PveCampaign = new Vector(3, 0), PveIsle = new Vector(1, 0);
        public static readonly Vector PveRemoteTreasure = new Vector(3, 1);
        // An hour at double speed for a few gems, for the mine and the barracks.
        private static readonly BoostConfig Boost = new BoostConfig { Duration = TimeSpan.FromHours(1), Power = 2, Cost = new Cost(ResourceId.Gems, 5) };

        public static Config Make(LogMaker.Factory logFactory, IIoProvider ioProvider)
        {
            var config = new Config(logFactory, ioProvider);
            Buildings(config.Building);
            config.Unit.Descriptions = new[]
            {
                Unit(Melee, "melee", DamageBits.Ground, 1, 1, 60, 40, 10, Barracks),
                Unit(Archer, "archer", DamageBits.Ground, 1, 4, 30, 20, 8, Barracks),
                // The tutorial's robots attack with this unit; nothing produces it.
                Unit(Robot, "robot", DamageBits.Ground, 1, 1, 80, 30, 0, 0),
                Unit(HeroUnit, "hero", DamageBits.Ground, 0, 1, 400, 80, 50, 0),
            };
            config.Spell.Descriptions = new[] { Spell() };
            var hero = new HeroDescription { Id = Hero, Name = "hero", UnitDescription = HeroUnit };
            hero.Levels = new[] { new HeroLevel { RepairTime = TimeSpan.FromMinutes(10), SuperShotRange = (FInt) 3, SuperShot = Shooter(100, DamageBits.Ground, 3) } };
            config.Hero.Descriptions = new[] { hero };
            config.Research.Set(WeaponType.Unit, new[]
            {
                new KeyValuePair<int, IList<ResearchInfo>>(Melee, new[]
                {
                    default(ResearchInfo),
                    default(ResearchInfo),
                    new ResearchInfo { RequiredLaboratoryLevel = 1, ResearchCost = new Cost(ResourceId.Gold, 200), ResearchTime = TimeSpan.FromMinutes(10) },
                }),
            });
            Obstacles(config.Obstacle);
            Shop(config.Shop);
            Misc(config.Misc);
            Raid(config.Raid);
            Pve(config.Pve);
            config.Achievement.Achievements = new AchievementLevel[EnumUtils.MapSize<AchievementId>()][];
            for (var i = 0; i != config.Achievement.Achievements.Length; ++i)
                config.Achievement.Achievements[i] = new[] { new AchievementLevel() };
            // Entry n is level n; level 0 is the start.
            config.Achievement.Achievements[(int) AchievementId.Obstacles] = new[]
            {
                new AchievementLevel(),
                new AchievementLevel { Value = 1, Gems = 5, Exp = 10 },
                new AchievementLevel { Value = 5, Gems = 10, Exp = 20 },
            };
            config.Quest.Quests = new[]
            {
                new Quest { Id = BuildBarracksQuest, Name = "build_barracks", Points = new Vector[0], ExtraData = string.Empty,
                    CompleteCondition = new BuildCondition(new[] { Barracks }, 1, 1), Reward = new Resources { Gems = 7 }, RewardType = RewardType.Base,
                    EndDialogue = new Dialog { Items = new[] { new DialogItem("pirate", "barracks_built", null) } } },
                new Quest { Id = TreasureQuest, Name = "treasure", Points = new[] { PveTreasure }, ExtraData = string.Empty,
                    CompleteCondition = TakeTreasureCondition.Instance, FinishAction = new GiveArtifactAction(1), Reward = new Resources { Gems = 3 }, RewardType = RewardType.Delayed },
                // The tutorial (QuestsUtils), each step taken once the one before is complete: the intro
                // closes the first, the cannon the next, the campaign's first level, won on the sea
                // ("(pve)") with the army its step gives, the third, the robots' attack (a replay on the
                // city) the fifth; a tap on its dialog ("tap") closes each of the others. A battle's end
                // closes the robots' step if it is current (BattleScene.OnBattleStopped), so a line
                // comes between the campaign and the robots.
                Talk(TutorialStart, "tutorial_intro", 0, TapCloseCondition.Instance),
                Talk(100025, "tutorial_cannon", TutorialStart, new BuildCondition(new[] { Cannon }, 1, 1)),
                Talk(100040, "tutorial_campaign", 100025, new CompleteCampaignLevelCondition(Campaign, 1), "(pve)", new GiveUnitsAction(Melee, 0, 10)),
                Talk(100045, "tutorial_after_campaign", 100040, TapCloseCondition.Instance, "tap"),
                Talk(100050, "tutorial_robots", 100045, TapCloseCondition.Instance, "(robots attack!)"),
                Talk(100055, "tutorial_after_robots", 100050, TapCloseCondition.Instance, "tap"),
                Talk(100070, "tutorial_after_revenge", 100055, TapCloseCondition.Instance, "tap"),
                Talk(100168, "tutorial_sail_home", 100070, TapCloseCondition.Instance, "tap"),
                Talk(100170, "tutorial_preparations", 100168, TapCloseCondition.Instance, "tap"),
                Talk(TutorialComplete, "tutorial_complete", 100170, TapCloseCondition.Instance, "tap"),
                // After the tutorial, the robot waves (HomeSceneLayer.HaveRoboWaves) until the first is beaten.
                Talk(FirstRobotsQuest, "first_robots", TutorialComplete, new ZorgWaveCondition(100)),
                // The observatory's talk (QuestObservatory), each a dialog, never taken: at HQ levels 1
                // and 2, then of traps (none built, or first at HQ 3), at HQ 3 and 4, of spells (no
                // spell factory, or first at HQ 5), and past that.
                ObservatoryTalk(ObservatoryQuest, "observatory"), ObservatoryTalk(300120, "observatory_traps"), ObservatoryTalk(300130, "observatory_hq"),
                ObservatoryTalk(300140, "observatory_spells"), ObservatoryTalk(300150, "observatory_done"),
            };
            config.Campaign.Descriptions = new[] { CampaignOne() };
            return config;
        }

        /// <summary>
        /// A quest whose start dialog is one line, taken once the quest before it is complete
        /// (0: at once).
        /// </summary>
        private static Quest Talk(int id, string name, int after, IQuestCondition complete, string extraData = "", IQuestCondition start = null)
        {
            return new Quest
            {
                Id = id, Name = name, Points = new Vector[0], ExtraData = extraData, CompleteCondition = complete,
                StartCondition = after == 0 ? null : new CompleteQuestCondition(new[] { after }), StartAction = start,
                StartDialogue = new Dialog { Items = new[] { new DialogItem("pirate", name, null) } },
                // A step on the sea says it in the city too, sending the player there.
                ExtraDialog = extraData.Contains("(pve)") ? new Dialog { Items = new[] { new DialogItem("pirate", name, null) } } : default(Dialog),
            };
        }

        private static Quest ObservatoryTalk(int id, string name)
        {
            return new Quest { Id = id, Name = name, Points = new Vector[0], ExtraData = string.Empty, StartCondition = NeverCondition.Instance,
                StartDialogue = new Dialog { Items = new[] { new DialogItem("pirate", name, null) } } };
        }

        private static void Buildings(BuildingConfig config)
        {
            config.CitySize = new FSize(44, 44, false);
            config.InitialResources = new Resources { Gems = 100, Gold = 1000, Steam = 1000 };
            config.ImmediateCosts = new[] { new ImmediateCost { Time = TimeSpan.Zero, Price = 0 }, new ImmediateCost { Time = TimeSpan.FromHours(1), Price = 20 } };
            config.ImmediateCostsSail = config.ImmediateCosts;
            config.BuilderCosts = new[] { 0, 250, 500 };
            config.ClanBunkerPosition = new FVector(5.5f, 5.5f);
            config.Descriptions = new[]
            {
                // The HQ stores gold and steam, so a new city has room for both.
                Building(Hq, "hq", "Storage", 4, 1, 5, 500, 2000, l => { ((StorageLevel) l).Capacities = new[] { new ResourceCapacity { Resource = ResourceId.Gold, Capacity = 2000 }, new ResourceCapacity { Resource = ResourceId.Steam, Capacity = 2000 } }; return l; }),
                Building(GoldMine, "gold_mine", "Mine", 3, 3, 2, 150, 400, l => { ((MineLevel) l).ProductionResource = ResourceId.Gold; ((MineLevel) l).Production = 360; ((MineLevel) l).Capacity = 500; ((MineLevel) l).Boost = Boost; return l; }),
                Building(GoldStorage, "gold_storage", "Storage", 3, 2, 2, 300, 600, l => { ((StorageLevel) l).Capacities = new[] { new ResourceCapacity { Resource = ResourceId.Gold, Capacity = 5000 } }; return l; }),
                Building(Barracks, "barracks", "Producer", 3, 2, 2, 200, 500, l => { ((ProducerLevel) l).ProduceType = WeaponType.Unit; ((ProducerLevel) l).QueueLength = 20; ((ProducerLevel) l).Boost = Boost; return l; }),
                Building(SpellFactory, "spell_factory", "Producer", 3, 1, 1, 500, 500, l => { ((ProducerLevel) l).ProduceType = WeaponType.Spell; ((ProducerLevel) l).QueueLength = 2; return l; }),
                Building(Laboratory, "laboratory", "Laboratory", 3, 1, 2, 400, 500, l => l),
                Building(Camp, "camp", "Camp", 3, 2, 2, 100, 400, l => { ((CampLevel) l).Capacity = 20; return l; }),
                Building(Mortar, BuildingConfig.TurretMortarName, "Tower", 3, 1, 1, 600, 600, l => Tower(l, 8, 3, 40)),
                Building(Wall, "wall", "Wall", 1, 25, 2, 10, 300, l => l),
                Building(Trap, "trap", "Trap", 1, 2, 1, 50, 1, l => { var t = (TrapLevel) l; t.ActivationRange = (FInt) 1; t.ReloadCost = new Cost(ResourceId.Gold, 10); t.ShooterDesc = Shooter(100, DamageBits.Ground, 2); return l; }),
                Building(ClanBunker, BuildingConfig.ClanBunkerName, "ClanBunker", 3, 1, 1, 1000, 500, l => { ((ClanBunkerLevel) l).UnitCapacity = 10; ((ClanBunkerLevel) l).Capacities = new ResourceCapacity[0]; return l; }),
                Building(Cannon, BuildingConfig.TurretCannonName, "Tower", 3, 2, 2, 250, 700, l => Tower(l, 7, 0, 30)),
                Building(Builder, "builder", "Builder", 2, 2, 1, 0, 250, l => l),
                Building(Ship, "ship", "Ship", 4, 1, 1, 0, 800, l => { var s = (ShipLevel) l; s.Hold = 1000; s.Room = 20; s.ClanRoom = 10; return l; }),
                Building(HeroPlace, BuildingConfig.HeroPlaceName, "HeroPlace", 3, 1, 1, 1000, 600, l => { ((HeroPlaceLevel) l).MaxHeroLevel = 5; ((HeroPlaceLevel) l).Range = (FInt) 6; return l; }),
                // The towers with a mode: the crossbow's target kind and the air sweeper's direction.
                Building(XBow, BuildingConfig.TurretXBowName, "Tower", 3, 1, 1, 400, 800, l => Tower(l, 9, 0, 20)),
                Building(AirSweeper, BuildingConfig.TurretAirSweeperName, "Tower", 3, 1, 1, 300, 600, l => { Tower(l, 6, 1, 150); ((TowerLevel) l).ShooterDesc.DamageBits = DamageBits.Air; return l; }),
                // The sniper tower, which the robots' check at HQ level 2 counts (HomeSceneLayer).
                Building(Sniper, BuildingConfig.TurretSniperName, "Tower", 3, 1, 1, 500, 600, l => Tower(l, 11, 0, 60)),
            };
        }

        /// <summary>
        /// Level n costs n times the base gold and takes n minutes, from HQ level n - 1.
        /// </summary>
        private static BuildingDescription Building(int id, string name, string type, int size, int count, int levels, int cost, int hitPoints, Func<BuildingLevel, BuildingLevel> fill)
        {
            // The buildings a city has several of (mines, storages, camps, towers, walls, traps)
            // count more at each HQ level, so each level unlocks some to build.
            var more = id != Hq && Array.IndexOf(new[] { "Mine", "Storage", "Camp", "Tower", "Wall", "Trap" }, type) >= 0 ? count : 0;
            var description = new BuildingDescription(BuildingDescriptionIo.TypeByName(type))
            {
                Id = id, Name = name, Width = (FInt) size, Height = (FInt) size,
                // Index is the HQ level (up to the HQ's 5): none at 0, count from HQ level 1.
                AvailableCounts = new[] { 0, count, count + more, count + 2 * more, count + 3 * more, count + 4 * more },
            };
            var list = new List<BuildingLevel>();
            for (var n = 1; n <= levels; ++n)
            {
                var level = description.CreateLevel();
                level.Cost = new Cost(ResourceId.Gold, cost * n);
                level.BuildTime = TimeSpan.FromMinutes(cost == 0 ? 0 : n);
                level.RequiresHq = Math.Max(1, n - 1);
                level.HitPoints = hitPoints * n;
                level.Colliders = new[] { FRect.FromCenterAndSize(FVector.Zero, new FSize(size, size, false)) };
                level.CollidersUnderConstruction = level.Colliders;
                list.Add(fill(level));
            }
            description.Levels = list;
            return description;
        }

        private static BuildingLevel Tower(BuildingLevel level, int range, int minRange, int damage)
        {
            var tower = (TowerLevel) level;
            tower.Range = (FInt) range;
            tower.MinRange = (FInt) minRange;
            tower.ShooterDesc = Shooter(damage, DamageBits.Ground, minRange);
            return tower;
        }

        private static ShooterDescription Shooter(int damage, DamageBits bits, int splash)
        {
            return new ShooterDescription
            {
                Damage = damage, Cooldown = 1000, HitTime = 200, DamageBits = bits, MaxWeight = 100,
                ModelBulletSpeed = (FInt) 8, ModelSplashRange = (FInt) splash, BulletType = default(BulletType),
                // Splash shots land where they were aimed; the others follow their target.
                Targeting = splash == 0,
            };
        }

        private static UnitDescription Unit(int id, string name, DamageBits bits, int weight, int range, int hitPoints, int damage, int pvePower, int producer)
        {
            var unit = new UnitDescription
            {
                Id = id, Name = name, ReceiveDamageBits = bits, Weight = weight, Producer = producer, ProducerLevel = 1,
                ProduceTime = TimeSpan.FromSeconds(20), ModelSpeed = (FInt) 1, ModelRange = (FInt) range, RealShotRange = (FInt) range,
                PrimaryTarget = 112, PrimaryTargetDamageMuliplier = (FInt) 1,
            };
            unit.Levels = new[]
            {
                new UnitLevel { HitPoints = hitPoints, PvePower = pvePower, Cost = new Cost(ResourceId.Gold, 25), ShooterDesc = Shooter(damage, DamageBits.Ground, 0) },
                new UnitLevel { HitPoints = hitPoints * 6 / 5, PvePower = pvePower * 6 / 5, Cost = new Cost(ResourceId.Gold, 40), ShooterDesc = Shooter(damage * 6 / 5, DamageBits.Ground, 0) },
            };
            return unit;
        }

        private static SpellDescription Spell()
        {
            var spell = new SpellDescription
            {
                Id = Explosion, Name = "explosion", Radius = (FInt) 3, DamageBits = DamageBits.Ground, HitTime = 500,
                Producer = SpellFactory, ProducerLevel = 1, ProduceTime = TimeSpan.FromMinutes(5),
            };
            spell.Levels = new[] { new SpellLevel { Damage = 300, Cost = new Cost(ResourceId.Steam, 150) } };
            return spell;
        }

        private static void Obstacles(ObstacleConfig config)
        {
            config.Descriptions = new[]
            {
                new ObstacleDescription { Id = Grave, Name = "grave", Width = (FInt) 1, Height = (FInt) 1, CollectCost = new Cost(ResourceId.Gold, 0), CollectTime = TimeSpan.Zero, RewardResource = ResourceId.Gold, Group = (int) BelriNex.Model.User.ObstacleGroup.Graves, Weight = 1, Rewards = Reward(10) },
                new ObstacleDescription { Id = 2, Name = "ice_king_tower", Width = (FInt) 2, Height = (FInt) 2, CollectCost = new Cost(ResourceId.Gold, 500), CollectTime = TimeSpan.FromMinutes(5), RewardResource = ResourceId.Gems, Group = (int) BelriNex.Model.User.ObstacleGroup.Airplanes, Weight = 1, Rewards = Reward(5) },
                new ObstacleDescription { Id = Tree, Name = "tree", Width = (FInt) 2, Height = (FInt) 2, CollectCost = new Cost(ResourceId.Gold, 100), CollectTime = TimeSpan.FromSeconds(10), RewardResource = ResourceId.Gems, Group = (int) BelriNex.Model.User.ObstacleGroup.Airplanes, Weight = 1, Rewards = Reward(5) },
                new ObstacleDescription { Id = Observatory, Name = "observatory", Width = (FInt) 2, Height = (FInt) 2, CollectCost = new Cost(ResourceId.Gold, 1000), CollectTime = TimeSpan.FromSeconds(10), RewardResource = ResourceId.Gems, Group = (int) BelriNex.Model.User.ObstacleGroup.Airplanes, Weight = 1, Rewards = Reward(5) },
            };
            config.Groups = new[] { new ObstacleGroupConfig(), new ObstacleGroupConfig() };
            config.InitialObstaclesVersion = 1;
            config.InitialObstacles = new[] { new InitialObstacle { Description = Tree, Position = new FVector(10, 30) }, new InitialObstacle { Description = Observatory, Position = new FVector(34, 10) } };
        }

        // The whole count at every HQ level: a removal's roll is below 100.
        private static ObstacleReward[] Reward(int count)
        {
            return new[] { new ObstacleReward { Count = count, Probability = 100 } };
        }

        private static void Shop(ShopConfig config)
        {
            config.Categories = new Dictionary<string, int[]>
            {
                { "resources", new[] { GoldMine, GoldStorage, Builder } }, { "army", new[] { Barracks, SpellFactory, Laboratory, Camp } },
                { "defence", new[] { Cannon, Mortar, Wall, Trap, XBow, AirSweeper, Sniper } },
            };
            config.Shield = new Dictionary<TimeSpan, ShieldInfo> { { TimeSpan.FromDays(1), new ShieldInfo { Price = 100, Cooldown = TimeSpan.FromDays(2) } } };
            config.Treasure = new[] { new TreasureInfo { Percent = 10, Resource = ResourceId.Gold }, new TreasureInfo { Percent = 10, Resource = ResourceId.Steam } };
            // Up to a count beyond any storage's, as a fill to capacity asks (DebugBuild).
            config.ResourcePrices = new[] { new ResourcePrice { Count = 1, Price = 1 }, new ResourcePrice { Count = 1000, Price = 10 }, new ResourcePrice { Count = 100000, Price = 500 } };
            config.RealGoods = new[]
            {
                // A gem pack is sold at any time; the others are offers.
                new RealGood { Id = "gems_100", Amount = 100, Price = 99, Limit = TimeSpan.MaxValue },
                // The pack the debug base builder buys its gems with (DebugBuild).
                new RealGood { Id = "gems5", Amount = 10000, Price = 100, Limit = TimeSpan.MaxValue },
                new RealGood { Id = "builder_pack", Amount = 50, Price = 199, Extra = RealGoodExtra.Builder },
                // The builder offers the client makes (Offers.ClientOfferChoose).
                new RealGood { Id = "builder1", Amount = 50, Price = 199, Extra = RealGoodExtra.Builder, Limit = TimeSpan.FromDays(1) },
                // The builder1 offer as the client sells it where offers are cheap (PaymentUtils.PatchOffer).
                new RealGood { Id = "builder1plus", Amount = 80, Price = 199, Extra = RealGoodExtra.Builder, Limit = TimeSpan.FromDays(1) },
                new RealGood { Id = "builder2", Amount = 100, Price = 299, Extra = RealGoodExtra.Builder },
                // The gem offers the server picks for paying players (Offers.ServerOfferChoose).
                new RealGood { Id = "gems1plus", Amount = 150, Price = 2, Limit = TimeSpan.FromDays(1) },
                new RealGood { Id = "gems2plus", Amount = 600, Price = 5, Limit = TimeSpan.FromDays(1) },
                new RealGood { Id = "gems3plus", Amount = 1300, Price = 10, Limit = TimeSpan.FromDays(1) },
                new RealGood { Id = "gems4plus", Amount = 2800, Price = 20, Limit = TimeSpan.FromDays(1) },
                new RealGood { Id = "gems5plus", Amount = 7500, Price = 50, Limit = TimeSpan.FromDays(1) },
            };
        }

        private static void Misc(MiscConfig config)
        {
            config.ClanCost = new Cost(ResourceId.Gold, 100);
            config.NameSumAward = new KeyValuePair<string, string>[0];
            config.ClanGifts = 5;
            config.RichCountries = new int[0];
        }

        private static void Raid(RaidConfig config)
        {
            // Indexed by HQ level.
            var cap = new LootCap { StoragePercent = 20, Limit = 100000, MaxVictim = 100, MulVictim = 100 };
            config.LootCaps = new[] { cap, cap, cap, cap, cap, cap };
            config.MineLootCap = 50;
            config.AttackCosts = new[] { new Cost(ResourceId.Gold, 10), new Cost(ResourceId.Gold, 10), new Cost(ResourceId.Gold, 20) };
            config.ShieldTimings = new[] { new ShieldTiming { Destroyed = 30, Duration = TimeSpan.FromHours(12), DurationLo = TimeSpan.FromHours(16) } };
            config.LootMultiplierBase = 100;
            config.LootMultipliers = new[] { 100, 100, 100 };
            // Thirteen leagues, 1000 rating points apart, in tiers of three (MyLeagueTabScript); the
            // last has no ceiling to speak of.
            var tiers = new[] { "bronze", "silver", "gold", "super", "electric" };
            config.Leagues = new LeagueInfo[13];
            for (var i = 0; i != config.Leagues.Length; ++i)
                config.Leagues[i] = new LeagueInfo { Name = tiers[i / 3], Min = i * 1000, Max = i == 12 ? 100000 : i * 1000 + 1000, Reward = 100 * (i + 1) };
            config.RatingGain = new RatingGain { Damage = 20, Hq = 5, Rating = 1 };
            config.RevengeMultiplier = 1.5f;
            config.FakeDefenceIntervals = new KeyValuePair<TimeSpan, TimeSpan>[0];
            config.BotArmies = new BotArmy[0];
            // The wave after HQ level 1's.
            config.RoboWaves = new[] { new RoboWave { Id = 100, Reward = new Resources { Gems = 5 }, Army = new[] { new Weapon(WeaponType.Unit, Robot, 1, 3) } } };
            // Indexed by stars: the attacker's and the defender's shares of the defender's points, in 1/10000.
            config.ClanWarRewardPoints = new[] { new KeyValuePair<int, int>(0, 0), new KeyValuePair<int, int>(3000, 1000), new KeyValuePair<int, int>(6000, 2000), new KeyValuePair<int, int>(10000, 3000) };
            // Four places for each league 0..5: the gems, and the gold (as much steam) in 1/1000 of the gold mine's capacity.
            config.ClanWarReward = new KeyValuePair<int, int>[24];
            for (var i = 0; i != config.ClanWarReward.Length; ++i)
                config.ClanWarReward[i] = new KeyValuePair<int, int>((i / 4 + 1) * (4 - i % 4) * 10, (i / 4 + 1) * (4 - i % 4) * 50);
        }

        private static void Pve(PveConfig config)
        {
            var cells = new MapCell[4][];
            for (var y = 0; y != cells.Length; ++y)
            {
                cells[y] = new MapCell[4];
                for (var x = 0; x != 4; ++x)
                    cells[y][x] = new MapCell { SailTime = TimeSpan.FromMinutes(1), ExploreTime = y == 3 ? TimeSpan.FromMinutes(2) : TimeSpan.Zero };
            }
            Put(cells, PveIsle).Isle = true;
            Put(cells, PveTreasure).Content = new PveTreasure { Id = 1, Resources = new Resources { Gold = 100 }, Quest = TreasureQuest };
            Put(cells, PveRemoteTreasure).Content = new PveTreasure { Id = 2, Resources = new Resources { Gold = 50 }, Remote = true };
            Put(cells, PveFight).Content = new PveFight { Id = 1, Monsters = new[] { new KeyValuePair<int, int>(1, 2) } };
            Put(cells, PveMine).Content = new PveMine { Id = 1, Resources = new Resources { Steam = 80 } };
            Put(cells, PveWork).Content = new PveWork { Id = 1, Name = "wreck", Time = TimeSpan.FromMinutes(3), Reward = new Resources { Gold = 60 } };
            Put(cells, PveCampaign).Content = new PveCampaign("campaign");
            var map = new PveMapConfig
            {
                Hq = PveHq, CollectInterval = TimeSpan.FromHours(1), Islands = new Dictionary<string, Vector[]>(),
                SpeedDrop = new[] { new PveSpeedDrop { Percent = 0, Value = 100 }, new PveSpeedDrop { Percent = 50, Value = 50 } },
                Cells = cells, Areas = new Dictionary<int, PveMapArea>(),
            };
            config.Map1 = map;
            config.Map2 = map;
            config.Monsters = new PveMonsterConfig
            {
                VulnerabilityMultiplier = 150, LoseMultiplier = 50, VulnerabilityLoseMultiplier = 25, RewardCount = new KeyValuePair<int, int>[0],
                Monsters = new[] { new PveMonster { Id = 1, Name = "crab", Power = 20, FightTime = TimeSpan.FromMinutes(1), Vulnerability = new[] { Archer }, Reward = new Resources { Gold = 30 } } },
            };
        }

        private static ref MapCell Put(MapCell[][] cells, Vector cell)
        {
            return ref cells[cell.Y][cell.X];
        }

        private static BelriNex.Model.Config.Campaign CampaignOne()
        {
            var campaign = new BelriNex.Model.Config.Campaign { Id = Campaign, Name = "campaign", HqId = Hq };
            campaign.Levels = new[]
            {
                new CampaignLevel { Id = 1, Name = "cove", Resources = new Resources { Gold = 300 }, Parents = new int[0],
                    Defender = new Defender { Buildings = new[]
                    {
                        new DefenderBuilding { DescriptionId = Hq, Level = 1, Position = new FVector(22, 22) },
                        new DefenderBuilding { DescriptionId = GoldMine, Level = 1, Position = new FVector(16.5f, 22.5f) },
                        new DefenderBuilding { DescriptionId = Cannon, Level = 1, Position = new FVector(27.5f, 22.5f) },
                    }, Obstacles = new DefenderObstacle[0], ClanUnits = new Weapon[0], HqLevel = 1, Level = 1 } },
            };
            return campaign;
        }
    }
}
