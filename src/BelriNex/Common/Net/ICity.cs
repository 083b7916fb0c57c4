/*
 * Declares the city command surface, ICity, and a two-member callback interface, ICityEvents.
 * Every ICity method returns void, so a call itself returns nothing, and the only return channel
 * declared here is ICityEvents, with Processed taking an int command and ServerCity taking a
 * string. All but two ICity methods take a CommandHeader as their first argument; ServerCity and
 * ChangeHero take none.
 */
using BelriNex.Model.Messages;
using Common.Nexus;
using Common.Geometry;
using BelriNex.Model.Config;
using System;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TimeSpan = System.TimeSpan;

namespace BelriNex.Common.Net
{
    public interface ICity
    {
        /// <summary>
        /// type is a plain int, not an enum, so any int compiles here; position and rotation are
        /// the same FVector and Rotation pair that Move takes.
        /// </summary>
        void Build(CommandHeader header, int type, FVector position, Rotation rotation);
        void Move(CommandHeader header, int index, FVector p, Rotation rotation);
        void Collect(CommandHeader header, int index);
        void Upgrade(CommandHeader header, int index);
        void Produce(CommandHeader header, int index, int id, int count, ProducerState state);
        void Research(CommandHeader header, int index, WeaponType type, int id);
        /// <summary>
        /// ImmediateComplete, Produce and Dequeue each carry a ProducerState next to the building
        /// index.
        /// </summary>
        void ImmediateComplete(CommandHeader header, int index, ProducerState state);
        void ImmediateBuild(CommandHeader header, int index);
        void Cancel(CommandHeader header, int workerIndex);
        void Dequeue(CommandHeader header, int index, int unitIndex, int count, ProducerState state);
        void Rename(CommandHeader header, string name);
        void ChangeCountry(CommandHeader header, int country);
        void BuyResource(CommandHeader header, ResourceId resource, int count, bool featured);
        void BuyShield(CommandHeader header, TimeSpan length);
        void BuyGems(CommandHeader header, int count);
        void ClearRecentDefences(CommandHeader header);
        void DestroyWeapon(CommandHeader header, Weapon weapon, bool clan);
        void CollectGraves(CommandHeader header, int count);
        void RemoveObstacle(CommandHeader header, int index, ObstaclesInfo info);
        void ReloadTrap(CommandHeader header, int index);
        void CollectAchievement(CommandHeader header, AchievementId achievement);
        void Boost(CommandHeader header, int index, bool reuse);
        void BoostAll(CommandHeader header, int descriptionId);
        void UpdateLayout(CommandHeader header, int index, Layout layout);
        void ApplyLayout(CommandHeader header, int index);
        /// <summary>
        /// ServerCity takes a DateTime and two flags instead of a CommandHeader. ICityEvents
        /// declares a ServerCity of its own that takes a string.
        /// </summary>
        void ServerCity(DateTime when, bool full, bool obstacles);
        void Achieved(CommandHeader header, AchievementId achievement, int level);
        /// <summary>
        /// RemoveTroops and RemoveSpells share one signature: header, a DateTime and a byte array.
        /// </summary>
        void RemoveTroops(CommandHeader header, DateTime now, byte[] key);
        void RemoveSpells(CommandHeader header, DateTime now, byte[] key);
        void CollectClanWarReward(CommandHeader header);
        void ChangeTowerMode(CommandHeader header, int index, int mode);
        void GiveRobotsReward(CommandHeader header, int level);
        void UpgradeWeaponOffer(CommandHeader header, WeaponType type, int weaponId);
        void ResetShield(CommandHeader header);
        void SendToReserve(CommandHeader header, int unitId);
        void ResetSendToReserve(CommandHeader header);
        void ChangeHero(int index, int hero, int level);
        void OfferTransfer(CommandHeader header, string lastOfferId, DateTime offerLastStart);
        void OfferStart(CommandHeader header, SpecialOffer offer);
        /// <summary>
        /// The header parameter is named pushCommand here, but it has the same CommandHeader type
        /// as in the other methods.
        /// </summary>
        void ResetOffer(CommandHeader pushCommand, bool bought);
    }
    public interface ICityEvents
    {
        /// <summary>
        /// Processed receives only an int and no CommandHeader.
        /// </summary>
        void Processed(int command);
        void ServerCity(string result);
    }
}
