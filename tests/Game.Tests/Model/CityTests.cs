/*
 * Drives a default user's city through building, upgrading, collecting, training, research,
 * obstacle removal and a full write-and-read round trip. xUnit creates a new instance for every
 * test, so each test starts from a fresh config and user with 1000 gold. The tests move time
 * forward with Complete, which finishes every job that is due by then.
 */
using System;
using System.Linq;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using GameServer;
using Xunit;

namespace Game.Tests.Model
{
    public class CityTests
    {
        private readonly Config _config = ModelWorld.MakeConfig();
        private readonly User _user;

        public CityTests()
        {
            _user = ModelWorld.NewUser(_config);
        }

        /// <summary>
        /// The user's current gold, read again on every access.
        /// </summary>
        private int Gold { get { return _user.City.Resources.Value[ResourceId.Gold]; } }

        /// <summary>
        /// Position in the building list of the first building with the given description id.
        /// </summary>
        private int Index(int description)
        {
            return _user.City.Buildings.IndexOf(_user.City.Buildings.FindByDescripitionId(description));
        }

        /// <summary>
        /// Builds at the given center with no rotation, asserts success, and moves time forward 3
        /// minutes. Those 3 minutes must cover the build time of every building type the tests use,
        /// or the returned building is still under construction.
        /// </summary>
        private int BuildAndFinish(int description, float x, float y)
        {
            WorkerBuilding worker;
            Assert.Equal(ChangeCityReply.Success, _user.Build(_config.Building[description], new FVector(x, y), Rotation.R0, true, out worker));
            _user.Complete(_user.Now + TimeSpan.FromMinutes(3));
            return Index(description);
        }

        [Fact]
        public void AnUpdatedSectionIsReadIntoTheConfigItReplaces()
        {
            var writer = new ByteWriter();
            // Reads the written unit section back into the same config. Lookup by id and lookup by
            // name must still return the same object after the update.
            ConfigIo.WriteUnitConfig(writer, _config.Unit);
            ConfigIo.ReadUnitConfig(new ByteReader(writer.MakeData()), _config.Unit);
            var melee = _config.Unit[PlainConfig.Melee];
            Assert.Same(melee, _config.Unit[melee.Name]);
        }

        [Fact]
        public void BuildThenUpgradeTakeGoldAndAreRefusedWithoutIt()
        {
            var index = BuildAndFinish(PlainConfig.Barracks, 30.5f, 30.5f);
            // A barracks costs 200 (1000 − 200 = 800), and its upgrade costs 400 more.
            Assert.Equal(800, Gold);
            Assert.Equal(1, _user.City.Buildings[index].Level);

            WorkerBuilding worker;
            Assert.Equal(ChangeCityReply.Success, _user.Upgrade(index, true, out worker));
            Assert.Equal(400, Gold);
            // Replies are bit flags, so the test checks for the NoResources bit and not for
            // equality. The HQ upgrade costs more than the 400 gold left.
            Assert.True((_user.Upgrade(Index(PlainConfig.Hq), false, out worker) & ChangeCityReply.NoResources) != 0);
            _user.Complete(_user.Now + TimeSpan.FromMinutes(3));
            Assert.Equal(2, _user.City.Buildings[index].Level);
        }

        [Fact]
        public void BuildOverAnotherBuildingIsRefused()
        {
            WorkerBuilding worker;
            var hq = _user.City.Buildings.FindByDescripitionId(PlainConfig.Hq).Position;
            // A barracks one and a half cells from the HQ center overlaps the HQ. A refused build
            // takes no gold, so the balance stays at 1000.
            Assert.True((_user.Build(_config.Building[PlainConfig.Barracks], hq + new FVector(1.5f, 1.5f), Rotation.R0, true, out worker) & ChangeCityReply.Overlap) != 0);
            Assert.Equal(1000, Gold);
        }

        [Fact]
        public void MineCollectsIntoStorage()
        {
            // The HQ's storage filled to the brim.
            _user.City.Resources.Add(ResourceId.Gold, 1000, ResourceChangeReason.Admin);
            // With the storage full, the mine's 10 minutes of output can't be taken in. Building a
            // gold storage adds room for it.
            _user.Complete(_user.Now + TimeSpan.FromMinutes(10));
            Assert.Equal(ChangeCityReply.StorageFilled, _user.Collect(Index(PlainConfig.GoldMine), true));
            BuildAndFinish(PlainConfig.GoldStorage, 30.5f, 30.5f);
            var gold = Gold;
            var mine = Index(PlainConfig.GoldMine);
            _user.Complete(_user.Now + TimeSpan.FromHours(1));
            Assert.Equal(ChangeCityReply.Success, _user.Collect(mine, true));
            Assert.True(Gold > gold);
            // Collecting again at once finds the mine empty.
            Assert.Equal(ChangeCityReply.NothingToCollect, _user.Collect(mine, true));
        }

        [Fact]
        public void TrainedUnitsJoinTheArmyWhenDone()
        {
            var barracks = BuildAndFinish(PlainConfig.Barracks, 30.5f, 30.5f);
            int level;
            Assert.Equal(ChangeCityReply.Success, _user.Produce(barracks, PlainConfig.Melee, 3, out level, true));
            // Three melee units cost 75 gold, 25 each. A count of 0 is refused.
            Assert.Equal(800 - 75, Gold);
            Assert.Equal(ChangeCityReply.InvalidCount, _user.Produce(barracks, PlainConfig.Melee, 0, out level, true));
            _user.Complete(_user.Now + TimeSpan.FromMinutes(5));
            // After 5 minutes all three units are trained and the unit weight is 3.
            Assert.Equal(3, _user.City.Weapons[WeaponType.Unit].Weight);
        }

        [Fact]
        public void ResearchRaisesTheLearnedLevel()
        {
            var lab = BuildAndFinish(PlainConfig.Laboratory, 30.5f, 30.5f);
            DateTime finish;
            Assert.Equal(ChangeCityReply.Success, _user.Research(lab, WeaponType.Unit, PlainConfig.Melee, true, out finish));
            DateTime busy;
            // A laboratory runs one research at a time, so a second research is refused while the
            // first is running.
            Assert.Equal(ChangeCityReply.Busy, _user.Research(lab, WeaponType.Unit, PlainConfig.Archer, true, out busy));
            // One second past the reported finish is enough to complete the research. After that,
            // melee cannot be researched again.
            _user.Complete(finish + TimeSpan.FromSeconds(1));
            Assert.Equal(2, _user.City.Research.LearnedLevel(WeaponType.Unit, PlainConfig.Melee));
            Assert.Equal(ChangeCityReply.NotAvailable, _user.Research(lab, WeaponType.Unit, PlainConfig.Melee, true, out finish));
        }

        [Fact]
        public void BuildingStateSurvivesWritingAndReadingTheCity()
        {
            // The extra gold pays for the four buildings and the jobs started below.
            _user.City.Resources.Add(ResourceId.Gold, 1000, ResourceChangeReason.Admin);
            var barracks = BuildAndFinish(PlainConfig.Barracks, 30.5f, 30.5f);
            var lab = BuildAndFinish(PlainConfig.Laboratory, 26.5f, 30.5f);
            BuildAndFinish(PlainConfig.Trap, 36.5f, 36.5f);
            var heroPlace = BuildAndFinish(PlainConfig.HeroPlace, 34.5f, 30.5f);
            int level;
            Assert.Equal(ChangeCityReply.Success, _user.Produce(barracks, PlainConfig.Melee, 2, out level, true));
            DateTime finish;
            Assert.Equal(ChangeCityReply.Success, _user.Research(lab, WeaponType.Unit, PlainConfig.Melee, true, out finish));
            _user.City.Buildings.DisarmTraps();
            ((HeroPlaceBuilding) _user.City.Buildings[heroPlace]).Set(PlainConfig.Hero, 1);
            // The original mine is kept so that its amount can be compared with the copy's.
            var mine = (MineBuilding) _user.City.Buildings[Index(PlainConfig.GoldMine)];

            // Unlike ModelWorld's users, this serialization uses real IO, because the test writes
            // the city and reads it back.
            var serialization = new UserSerialization(ModelWorld.Log, new SerializationIo(), true, false);
            var writer = new ByteWriter();
            BlockSerializationUtils.WriteAll(serialization, _user, writer);
            var copy = new User(ModelWorld.Log, serialization, _config, new ObjectId(1));
            BlockSerializationUtils.ReadAll(serialization, copy, new ByteReader(writer.MakeData()));
            // The copy's clock is set to the original's time, so values that depend on time, such
            // as the mine's available amount, can be compared directly.
            copy.ResetNow(_user.Now);

            var buildings = copy.City.Buildings;
            // The mine must be partly filled, so the comparison checks a real stored amount and
            // not an empty or capped value.
            Assert.InRange(mine.ResourceAvailable(), 1, 499);
            Assert.Equal(mine.ResourceAvailable(), ((MineBuilding) buildings[mine.Index]).ResourceAvailable());
            Assert.Equal(2, ((ProducerBuilding) buildings[barracks]).QueueUsed);
            Assert.Equal(PlainConfig.Melee, ((LaboratoryBuilding) buildings[lab]).ResearchId);
            Assert.True(buildings.OfType<TrapBuilding>().Single().Disarmed);
            Assert.Equal(PlainConfig.Hero, ((HeroPlaceBuilding) buildings[heroPlace]).Hero);
        }

        [Fact]
        public void RemovingAnObstacleTakesTheBuilderAndCountsForItsAchievement()
        {
            // Takes the last Tree in the list. If there is none, tree stays -1 and the removal
            // assertion fails.
            var count = _user.City.Obstacles.Count;
            var tree = -1;
            for (var i = 0; i != count; i++)
                if (_user.City.Obstacles[i].DescriptionId == PlainConfig.Tree)
                    tree = i;
            Assert.Equal(ChangeCityReply.Success, _user.RemoveObstacle(tree, true));
            // Removing the tree costs 100 gold.
            Assert.Equal(900, Gold);
            WorkerBuilding worker;
            // The only builder is busy with the tree, so the build is either flagged Busy or gets
            // no worker.
            Assert.True((_user.Build(_config.Building[PlainConfig.Barracks], new FVector(30.5f, 30.5f), Rotation.R0, true, out worker) & ChangeCityReply.Busy) != 0 || worker == null);
            _user.Complete(_user.Now + TimeSpan.FromMinutes(1));
            Assert.Equal(count - 1, _user.City.Obstacles.Count);

            var gems = _user.City.Resources.Value[ResourceId.Gems];
            Assert.Equal(ChangeCityReply.Success, _user.Achievements.Collect(AchievementId.Obstacles, true));
            // The obstacle achievement pays 5 gems once; a second collect is refused.
            Assert.Equal(gems + 5, _user.City.Resources.Value[ResourceId.Gems]);
            Assert.Equal(ChangeCityReply.NotAvailable, _user.Achievements.Collect(AchievementId.Obstacles, true));
        }
    }
}
