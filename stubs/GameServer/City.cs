// Stands in for the game's server: the city and sea commands, each acknowledged in order and done
// on the player's copy at the command's time with the model action the client's CityService and
// PveService call for it.
using System;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Nexus;

namespace GameServer
{
    internal sealed partial class World
    {
        /// <summary>
        /// An ICity call as CityProxy writes it. Every one but ServerCity (26) and ChangeHero (37)
        /// starts with its header.
        /// </summary>
        private void CityCommand(Connection connection, User user, int ordinal, ByteReader reader)
        {
            if (ordinal == 37)
                ((HeroPlaceBuilding)user.City.Buildings[reader.Read7BitEncodedInt()]).Set(reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt());
            if (ordinal == 26 || ordinal == 37)
                return;
            Processed(connection, user, reader);
            Log.Info("City command {0} on the server's copy: {1}", ordinal, ordinal == 35 ? SendToReserve(connection.Player, reader.Read7BitEncodedInt()) : City(user, ordinal, reader));
        }

        /// <summary>
        /// An IPve call as PveProxy writes it: its header follows its leading arguments;
        /// CollectReward's quest follows the header, and SetSeenPath (8) has none.
        /// </summary>
        private void PveCommand(Connection connection, User user, int ordinal, ByteReader reader)
        {
            if (ordinal == 8)
            {
                user.Pve.Map.Path.SetSeen(new SeenPath { Point = reader.Read7BitEncodedInt(), Return = reader.ReadBool() });
                return;
            }
            Func<PveReply> action;
            switch (ordinal)
            {
                case 1:
                    var path = reader.ReadList(r => r.ReadVector());
                    action = () => user.Pve.Map.Path.SetPath(path, user.Now, true);
                    break;
                case 2:
                    action = () => user.Pve.Map.Path.ResetPath(true);
                    break;
                case 3:
                    var revealed = reader.ReadVector();
                    action = () => user.Pve.Map.Reveal(revealed, true);
                    break;
                case 4:
                    var collected = reader.ReadVector();
                    action = () => user.Pve.Map.Collect(collected, true);
                    break;
                case 5:
                    var clanUnits = reader.ReadArray(r => r.ReadWeapon());
                    var units = reader.ReadArray(r => r.ReadWeapon());
                    var paid = reader.ReadBool();
                    action = () => user.Pve.Map.Ship.LoadUnits(units, clanUnits, paid, true);
                    break;
                case 6:
                    var unit = user.Config.Unit[reader.Read7BitEncodedInt()];
                    var level = reader.Read7BitEncodedInt();
                    var count = reader.Read7BitEncodedInt();
                    var clan = reader.ReadBool();
                    action = () => user.Pve.Map.Ship.SinkUnits(unit, level, count, clan, true);
                    break;
                case 7:
                    action = () => user.Pve.Map.Path.ClearEvents(true);
                    break;
                case 9:
                    var quest = reader.Read7BitEncodedInt();
                    action = () => user.Pve.Quests.TapClose(quest, true);
                    break;
                case 10:
                    var worked = reader.ReadVector();
                    action = () => user.Pve.Map.Work(worked, true);
                    break;
                case 11:
                    action = () => user.Pve.Map.Ship.UnloadHold(true);
                    break;
                case 12:
                    var exploring = reader.ReadBool();
                    action = () => user.Pve.Map.Path.ImmediateComplete(exploring, true);
                    break;
                default:
                    // CollectReward: its quest follows the header.
                    action = () => user.Pve.Quests.CollectReward(user.Config.Quest[reader.Read7BitEncodedInt()], true);
                    break;
            }
            Processed(connection, user, reader);
            Log.Info("PvE command {0} on the server's copy: {1}", ordinal, action());
        }

        // A donation, done on both copies as each client does it: the asker gets the unit, the
        // donor pays for it, or gives it up with Unlock.
        private static void Donated(Player donor, Player asker, int unit, bool paid)
        {
            asker.User.City.Weapons.ChangeClanUnit(WeaponType.Unit, unit, donor.User.City.Research.UnitLevel(unit), 1);
            var cost = donor.User.City.UnitCost(unit);
            if (paid && cost != null)
                donor.User.City.Resources.Take(cost.Value, ResourceChangeReason.SendHelp);
        }

        private static void Unlocked(User user, ByteReader reader)
        {
            reader.Read7BitEncodedInt();
            Complete(user, reader.ReadArray(r => r.ReadDateTime()));
            user.City.Weapons.Change(WeaponType.Unit, reader.Read7BitEncodedInt(), -1, null, false);
        }

        // A command's header: it is acknowledged, and the copy is brought to each of its ticks.
        private static void Processed(Connection connection, User user, ByteReader reader)
        {
            var command = reader.Read7BitEncodedInt();
            connection.Send(16, 1, 3255964743u, w => w.Write7BitEncodedInt(command));
            Complete(user, reader.ReadArray(r => r.ReadDateTime()));
        }

        private static void Complete(User user, DateTime[] ticks)
        {
            foreach (var tick in ticks ?? new DateTime[0])
                user.Complete(tick);
        }

        private static ChangeCityReply City(User user, int ordinal, ByteReader r)
        {
            var config = user.Config;
            WorkerBuilding worker;
            Cost cost;
            int count;
            switch (ordinal)
            {
                case 1:
                    return user.Build(config.Building[r.Read7BitEncodedInt()], r.ReadFVector(), (Rotation)r.Read7BitEncodedInt(), true, out worker);
                case 2:
                    return user.Move(r.Read7BitEncodedInt(), r.ReadFVector(), (Rotation)r.Read7BitEncodedInt(), true);
                case 3:
                    return user.Collect(r.Read7BitEncodedInt(), true);
                case 4:
                    return user.Upgrade(r.Read7BitEncodedInt(), true, out worker);
                case 5:
                    return user.Produce(r.Read7BitEncodedInt(), r.Read7BitEncodedInt(), r.Read7BitEncodedInt(), out count, true);
                case 6:
                    return user.Research(r.Read7BitEncodedInt(), (WeaponType)r.Read7BitEncodedInt(), r.Read7BitEncodedInt(), true, out _);
                case 7:
                    return user.ImmediateComplete(r.Read7BitEncodedInt(), true);
                case 8:
                    return user.ImmediateBuild(r.Read7BitEncodedInt(), true, out _);
                case 9:
                    return user.Cancel(r.Read7BitEncodedInt(), true);
                case 10:
                    return user.Dequeue(r.Read7BitEncodedInt(), r.Read7BitEncodedInt(), r.Read7BitEncodedInt(), out count, out _, true);
                case 11:
                    return user.Rename(r.ReadString(), true);
                case 12:
                    return user.ChangeCountry(r.Read7BitEncodedInt(), true);
                case 13:
                    var resource = (ResourceId)r.Read7BitEncodedInt();
                    return user.BuyResource(r.Read7BitEncodedInt(), resource, r.ReadBool(), true);
                case 14:
                    return user.BuyShield(r.ReadTimeSpan(), true);
                case 15:
                    user.City.Resources.Add(ResourceId.Gems, r.Read7BitEncodedInt(), ResourceChangeReason.BuyGems);
                    break;
                case 16:
                    user.ClearOfflineEvents();
                    break;
                case 17:
                    return user.DestroyWeapon(r.ReadWeapon(), r.ReadBool(), true);
                case 18:
                    count = r.Read7BitEncodedInt();
                    return user.CollectGraves(ref count, true);
                case 19:
                    return user.RemoveObstacle(r.Read7BitEncodedInt(), true);
                case 20:
                    return user.ReloadTrap(r.Read7BitEncodedInt(), out cost, true);
                case 21:
                    return user.Achievements.Collect((AchievementId)r.Read7BitEncodedInt(), true);
                case 22:
                    return user.Boost(r.Read7BitEncodedInt(), r.ReadBool(), true);
                case 23:
                    return user.BoostAll(config.Building[r.Read7BitEncodedInt()], out cost, true);
                case 24:
                    // As CityService.UpdateLayout: the list is padded up to the index.
                    var index = r.Read7BitEncodedInt();
                    var layout = new Layout();
                    r.ReadList(layout.Position, x => x.ReadFVector());
                    r.ReadDictionary(layout.Modes, x => x.Read7BitEncodedInt(), x => x.Read7BitEncodedInt());
                    while (index >= user.City.Layouts.Count)
                        user.City.Layouts.Add(new Layout());
                    user.City.Layouts[index] = layout;
                    break;
                case 25:
                    return user.ApplyLayout(r.Read7BitEncodedInt(), true);
                case 27:
                    return user.Achievements.ClientSetLevel((AchievementId)r.Read7BitEncodedInt(), r.Read7BitEncodedInt());
                case 28:
                    return user.WatchAdSkipTime(r.ReadDateTime());
                case 29:
                    return user.WatchAdGiveGems(r.ReadDateTime());
                case 30:
                    return user.CollectClanWarReward(true);
                case 31:
                    return user.ChangeTowerMode(r.Read7BitEncodedInt(), r.Read7BitEncodedInt(), true);
                case 32:
                    return user.GiveRobotsReward(r.Read7BitEncodedInt(), true);
                case 33:
                    return user.UpgradeWeaponOffer((WeaponType)r.Read7BitEncodedInt(), r.Read7BitEncodedInt(), true);
                case 34:
                    user.ResetShield();
                    break;
                case 36:
                    return user.ResetClanReserveCounter(true);
                case 38:
                    user.Offers.InitFromClient(config.Shop, r.ReadString(), r.ReadDateTime());
                    break;
                case 39:
                    user.Offers.SetByClient(r.ReadSpecialOffer(), user.Now, config.Shop);
                    break;
                case 40:
                    user.Offers.ResetOffer(user.Now, r.ReadBool());
                    break;
            }
            return ChangeCityReply.Success;
        }
    }
}
