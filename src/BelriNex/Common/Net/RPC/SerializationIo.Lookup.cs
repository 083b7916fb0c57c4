/*
 * Builds three type-keyed tables of serializer delegates for each instance and hands them out by
 * generic type, so calling code can read or write a model type without naming the specific static
 * method. The constructor fills three tables: an update-read table (Action<ByteReader, T>, which
 * assigns into an existing object), a create-read table (Func<ByteReader, T>, which returns a new
 * value) and a write table (Action<ByteWriter, T>). Each entry is found by reflection, using the
 * method name and exact parameter types, and is bound with Delegate.CreateDelegate to the matching
 * generic delegate type. A getter returns the registered delegate cast to its delegate type, or
 * null when that table has no entry for the type.
 */
using System;
using Common.Nexus;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using System.Collections.Generic;
using Common.Geometry;

namespace BelriNex.Common.Net.RPC
{
    public sealed partial class SerializationIo: IVersionedIoProvider
    {
        /// <summary>
        /// Maps a model type to an Action&lt;ByteReader, T&gt; that reads a versioned record into
        /// an instance the caller already holds.
        /// </summary>
        Dictionary<Type, Delegate> _implReadUpdateVersioned;
        /// <summary>
        /// Maps a model type to a Func&lt;ByteReader, T&gt; that reads a versioned record and
        /// returns a new value, or null or the type's default for a 0 version.
        /// </summary>
        Dictionary<Type, Delegate> _implReadVersioned;
        /// <summary>
        /// Maps a type to an Action&lt;ByteWriter, T&gt;. Unlike the two read tables, it also holds
        /// entries for primitive and helper types such as Int32, Int64, DateTime, UInt32, ObjectId
        /// and Vector.
        /// </summary>
        Dictionary<Type, Delegate> _implWriteVersioned;

        /// <summary>
        /// Every lookup runs here in the constructor, so renaming, removing or re-signing a
        /// registered Versioned method fails at run time rather than at compile time: GetMethod
        /// then returns null, and Delegate.CreateDelegate throws.
        /// </summary>
        public SerializationIo()
        {
            // The three tables do not depend on each other, so the order of these calls does not
            // matter. All three must run before any getter is used, because the getters
            // dereference the fields without a null check.
            InitReadUpdateVersioned();
            InitReadVersioned();
            InitWriteVersioned();
        }

        /// <summary>
        /// Registers the update readers, which are the two-argument Read...Versioned(ByteReader, T)
        /// overloads.
        /// </summary>
        void InitReadUpdateVersioned()
        {
            _implReadUpdateVersioned = new Dictionary<Type, Delegate>();
            // Type.GetMethod(string, Type[]) finds only public methods, so each registered method
            // has to stay public. Each must also stay static, because CreateDelegate is given no
            // target object.
            Type _ioType = typeof(SerializationIo);
            // Passing both parameter types picks the update overload where a type also has a
            // create reader of the same name. That applies to CampaignStatus here and to Victim,
            // ClanWarInfo, ClanWarStatus and ClanWarBattle below.
            var _wrapper_BelriNex_Model_Pve_CampaignStatus = _ioType.GetMethod("ReadCampaignStatusVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.Pve.CampaignStatus) });
            // The delegate type must match the method's signature exactly, including the void
            // return; a mismatch makes CreateDelegate throw.
            var _type_BelriNex_Model_Pve_CampaignStatus = typeof(Action<ByteReader, BelriNex.Model.Pve.CampaignStatus>);
            // Dictionary.Add throws on a duplicate key, so each type can be registered only once
            // per table.
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.Pve.CampaignStatus), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_CampaignStatus, _wrapper_BelriNex_Model_Pve_CampaignStatus));
            // Notifications, Payments, PveMap, PveShip, PvePath and Quests are registered here but
            // not in the create table. GetReadVersioned therefore returns null for them, and
            // callers must supply an instance to fill.
            var _wrapper_BelriNex_Model_User_Notifications = _ioType.GetMethod("ReadNotificationsVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.User.Notifications) });
            var _type_BelriNex_Model_User_Notifications = typeof(Action<ByteReader, BelriNex.Model.User.Notifications>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.User.Notifications), Delegate.CreateDelegate(_type_BelriNex_Model_User_Notifications, _wrapper_BelriNex_Model_User_Notifications));
            var _wrapper_BelriNex_Model_User_Payments = _ioType.GetMethod("ReadPaymentsVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.User.Payments) });
            var _type_BelriNex_Model_User_Payments = typeof(Action<ByteReader, BelriNex.Model.User.Payments>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.User.Payments), Delegate.CreateDelegate(_type_BelriNex_Model_User_Payments, _wrapper_BelriNex_Model_User_Payments));
            var _wrapper_BelriNex_Model_Pve_PveMap = _ioType.GetMethod("ReadPveMapVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.Pve.PveMap) });
            var _type_BelriNex_Model_Pve_PveMap = typeof(Action<ByteReader, BelriNex.Model.Pve.PveMap>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.Pve.PveMap), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_PveMap, _wrapper_BelriNex_Model_Pve_PveMap));
            var _wrapper_BelriNex_Model_Pve_PveShip = _ioType.GetMethod("ReadPveShipVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.Pve.PveShip) });
            var _type_BelriNex_Model_Pve_PveShip = typeof(Action<ByteReader, BelriNex.Model.Pve.PveShip>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.Pve.PveShip), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_PveShip, _wrapper_BelriNex_Model_Pve_PveShip));
            var _wrapper_BelriNex_Model_Pve_PvePath = _ioType.GetMethod("ReadPvePathVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.Pve.PvePath) });
            var _type_BelriNex_Model_Pve_PvePath = typeof(Action<ByteReader, BelriNex.Model.Pve.PvePath>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.Pve.PvePath), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_PvePath, _wrapper_BelriNex_Model_Pve_PvePath));
            var _wrapper_BelriNex_Model_Pve_Quests = _ioType.GetMethod("ReadQuestsVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.Pve.Quests) });
            var _type_BelriNex_Model_Pve_Quests = typeof(Action<ByteReader, BelriNex.Model.Pve.Quests>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.Pve.Quests), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_Quests, _wrapper_BelriNex_Model_Pve_Quests));
            var _wrapper_BelriNex_Model_Types_Victim = _ioType.GetMethod("ReadVictimVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.Types.Victim) });
            var _type_BelriNex_Model_Types_Victim = typeof(Action<ByteReader, BelriNex.Model.Types.Victim>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.Types.Victim), Delegate.CreateDelegate(_type_BelriNex_Model_Types_Victim, _wrapper_BelriNex_Model_Types_Victim));
            // ReadClanWarInfoVersioned has two public overloads. Without the Type[] argument,
            // GetMethod would throw AmbiguousMatchException; with it, this line binds the overload
            // that fills an existing ClanWarInfo.
            var _wrapper_BelriNex_Model_ClanWar_ClanWarInfo = _ioType.GetMethod("ReadClanWarInfoVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.ClanWar.ClanWarInfo) });
            var _type_BelriNex_Model_ClanWar_ClanWarInfo = typeof(Action<ByteReader, BelriNex.Model.ClanWar.ClanWarInfo>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarInfo), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarInfo, _wrapper_BelriNex_Model_ClanWar_ClanWarInfo));
            // ClanWarStatus is keyed under the BelriNex.Model.Clan namespace, not ClanWar, and
            // lookups hit only for that exact type.
            var _wrapper_BelriNex_Model_Clan_ClanWarStatus = _ioType.GetMethod("ReadClanWarStatusVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.Clan.ClanWarStatus) });
            var _type_BelriNex_Model_Clan_ClanWarStatus = typeof(Action<ByteReader, BelriNex.Model.Clan.ClanWarStatus>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.Clan.ClanWarStatus), Delegate.CreateDelegate(_type_BelriNex_Model_Clan_ClanWarStatus, _wrapper_BelriNex_Model_Clan_ClanWarStatus));
            // ClanWarBattles has an update reader but no create reader, so only
            // GetReadUpdateVersioned serves it.
            var _wrapper_BelriNex_Model_ClanWar_ClanWarBattles = _ioType.GetMethod("ReadClanWarBattlesVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.ClanWar.ClanWarBattles) });
            var _type_BelriNex_Model_ClanWar_ClanWarBattles = typeof(Action<ByteReader, BelriNex.Model.ClanWar.ClanWarBattles>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarBattles), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarBattles, _wrapper_BelriNex_Model_ClanWar_ClanWarBattles));
            // ClanWarBattle is registered for update as well, although ReadClanWarBattlesVersioned
            // reads its elements through the create form; both forms share one layout.
            var _wrapper_BelriNex_Model_ClanWar_ClanWarBattle = _ioType.GetMethod("ReadClanWarBattleVersioned", new Type[]{ typeof(ByteReader), typeof(BelriNex.Model.ClanWar.ClanWarBattle) });
            var _type_BelriNex_Model_ClanWar_ClanWarBattle = typeof(Action<ByteReader, BelriNex.Model.ClanWar.ClanWarBattle>);
            _implReadUpdateVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarBattle), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarBattle, _wrapper_BelriNex_Model_ClanWar_ClanWarBattle));
        }

        /// <summary>
        /// Looks up the update reader for TValue by its exact runtime Type, so an entry registered
        /// for a base class or interface is not found for a derived TValue.
        /// </summary>
        public Action<ByteReader, TValue> GetReadUpdateVersioned<TValue>()
        {
            Delegate result;
            // TryGetValue keeps a miss from throwing, so an unregistered type costs one hash
            // lookup and yields null.
            if(_implReadUpdateVersioned.TryGetValue(typeof(TValue), out result))
                return (Action<ByteReader, TValue>)(object)result;
            // Null here means the type has no update reader. For example,
            // GetReadUpdateVersioned<Payment>() returns null because Payment has only a create
            // reader.
            return null;
        }

        /// <summary>
        /// Registers the create readers, which are the one-argument Read...Versioned(ByteReader)
        /// overloads that return a new value.
        /// </summary>
        void InitReadVersioned()
        {
            _implReadVersioned = new Dictionary<Type, Delegate>();
            Type _ioType = typeof(SerializationIo);
            // A single ByteReader parameter selects the create overload; for CampaignStatus, that
            // form returns null for version 0 and otherwise a status with a freshly read Levels
            // dictionary.
            var _wrapper_BelriNex_Model_Pve_CampaignStatus = _ioType.GetMethod("ReadCampaignStatusVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_Pve_CampaignStatus = typeof(Func<ByteReader, BelriNex.Model.Pve.CampaignStatus>);
            // The key is the model type, not the method, because GetReadVersioned<T>() matches
            // against typeof(T).
            _implReadVersioned.Add(typeof(BelriNex.Model.Pve.CampaignStatus), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_CampaignStatus, _wrapper_BelriNex_Model_Pve_CampaignStatus));
            // CampaignLevelStatus, MineFullEvent, Payment, PveEvent, SeenPath, QuestEvent,
            // RecentDefence, ReceivedDonation, ClanWarParticipant and ClanWarDefender have only
            // this create form, so only GetReadVersioned returns a reader for them.
            var _wrapper_BelriNex_Model_Pve_CampaignLevelStatus = _ioType.GetMethod("ReadCampaignLevelStatusVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_Pve_CampaignLevelStatus = typeof(Func<ByteReader, BelriNex.Model.Pve.CampaignLevelStatus>);
            _implReadVersioned.Add(typeof(BelriNex.Model.Pve.CampaignLevelStatus), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_CampaignLevelStatus, _wrapper_BelriNex_Model_Pve_CampaignLevelStatus));
            var _wrapper_BelriNex_Model_User_MineFullEvent = _ioType.GetMethod("ReadMineFullEventVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_User_MineFullEvent = typeof(Func<ByteReader, BelriNex.Model.User.MineFullEvent>);
            _implReadVersioned.Add(typeof(BelriNex.Model.User.MineFullEvent), Delegate.CreateDelegate(_type_BelriNex_Model_User_MineFullEvent, _wrapper_BelriNex_Model_User_MineFullEvent));
            var _wrapper_BelriNex_Model_User_Payment = _ioType.GetMethod("ReadPaymentVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_User_Payment = typeof(Func<ByteReader, BelriNex.Model.User.Payment>);
            _implReadVersioned.Add(typeof(BelriNex.Model.User.Payment), Delegate.CreateDelegate(_type_BelriNex_Model_User_Payment, _wrapper_BelriNex_Model_User_Payment));
            var _wrapper_BelriNex_Model_Pve_PveEvent = _ioType.GetMethod("ReadPveEventVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_Pve_PveEvent = typeof(Func<ByteReader, BelriNex.Model.Pve.PveEvent>);
            _implReadVersioned.Add(typeof(BelriNex.Model.Pve.PveEvent), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_PveEvent, _wrapper_BelriNex_Model_Pve_PveEvent));
            var _wrapper_BelriNex_Model_Pve_SeenPath = _ioType.GetMethod("ReadSeenPathVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_Pve_SeenPath = typeof(Func<ByteReader, BelriNex.Model.Pve.SeenPath>);
            _implReadVersioned.Add(typeof(BelriNex.Model.Pve.SeenPath), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_SeenPath, _wrapper_BelriNex_Model_Pve_SeenPath));
            var _wrapper_BelriNex_Model_User_QuestEvent = _ioType.GetMethod("ReadQuestEventVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_User_QuestEvent = typeof(Func<ByteReader, BelriNex.Model.User.QuestEvent>);
            _implReadVersioned.Add(typeof(BelriNex.Model.User.QuestEvent), Delegate.CreateDelegate(_type_BelriNex_Model_User_QuestEvent, _wrapper_BelriNex_Model_User_QuestEvent));
            var _wrapper_BelriNex_Model_User_RecentDefence = _ioType.GetMethod("ReadRecentDefenceVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_User_RecentDefence = typeof(Func<ByteReader, BelriNex.Model.User.RecentDefence>);
            _implReadVersioned.Add(typeof(BelriNex.Model.User.RecentDefence), Delegate.CreateDelegate(_type_BelriNex_Model_User_RecentDefence, _wrapper_BelriNex_Model_User_RecentDefence));
            // Victim appears in both read tables, so a caller can either get a new Victim or
            // refresh an existing one from the same stream layout.
            var _wrapper_BelriNex_Model_Types_Victim = _ioType.GetMethod("ReadVictimVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_Types_Victim = typeof(Func<ByteReader, BelriNex.Model.Types.Victim>);
            _implReadVersioned.Add(typeof(BelriNex.Model.Types.Victim), Delegate.CreateDelegate(_type_BelriNex_Model_Types_Victim, _wrapper_BelriNex_Model_Types_Victim));
            var _wrapper_BelriNex_Model_User_ReceivedDonation = _ioType.GetMethod("ReadReceivedDonationVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_User_ReceivedDonation = typeof(Func<ByteReader, BelriNex.Model.User.ReceivedDonation>);
            _implReadVersioned.Add(typeof(BelriNex.Model.User.ReceivedDonation), Delegate.CreateDelegate(_type_BelriNex_Model_User_ReceivedDonation, _wrapper_BelriNex_Model_User_ReceivedDonation));
            // This is the same overload pair as in the update table; here the one-argument form,
            // which returns null for a 0 version, is chosen.
            var _wrapper_BelriNex_Model_ClanWar_ClanWarInfo = _ioType.GetMethod("ReadClanWarInfoVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_ClanWar_ClanWarInfo = typeof(Func<ByteReader, BelriNex.Model.ClanWar.ClanWarInfo>);
            _implReadVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarInfo), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarInfo, _wrapper_BelriNex_Model_ClanWar_ClanWarInfo));
            var _wrapper_BelriNex_Model_ClanWar_ClanWarParticipant = _ioType.GetMethod("ReadClanWarParticipantVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_ClanWar_ClanWarParticipant = typeof(Func<ByteReader, BelriNex.Model.ClanWar.ClanWarParticipant>);
            _implReadVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarParticipant), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarParticipant, _wrapper_BelriNex_Model_ClanWar_ClanWarParticipant));
            var _wrapper_BelriNex_Model_ClanWar_ClanWarDefender = _ioType.GetMethod("ReadClanWarDefenderVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_ClanWar_ClanWarDefender = typeof(Func<ByteReader, BelriNex.Model.ClanWar.ClanWarDefender>);
            _implReadVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarDefender), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarDefender, _wrapper_BelriNex_Model_ClanWar_ClanWarDefender));
            var _wrapper_BelriNex_Model_Clan_ClanWarStatus = _ioType.GetMethod("ReadClanWarStatusVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_Clan_ClanWarStatus = typeof(Func<ByteReader, BelriNex.Model.Clan.ClanWarStatus>);
            _implReadVersioned.Add(typeof(BelriNex.Model.Clan.ClanWarStatus), Delegate.CreateDelegate(_type_BelriNex_Model_Clan_ClanWarStatus, _wrapper_BelriNex_Model_Clan_ClanWarStatus));
            // ClanWarBattle's create reader returns null for version 0, and that is how
            // ReadClanWarBattlesVersioned gets null list elements.
            var _wrapper_BelriNex_Model_ClanWar_ClanWarBattle = _ioType.GetMethod("ReadClanWarBattleVersioned", new Type[]{ typeof(ByteReader) });
            var _type_BelriNex_Model_ClanWar_ClanWarBattle = typeof(Func<ByteReader, BelriNex.Model.ClanWar.ClanWarBattle>);
            _implReadVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarBattle), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarBattle, _wrapper_BelriNex_Model_ClanWar_ClanWarBattle));
        }

        /// <summary>
        /// Uses the same exact-type lookup as GetReadUpdateVersioned, but over the create table. It
        /// returns null for types registered only for update, such as PveMap or ClanWarBattles.
        /// </summary>
        public Func<ByteReader, TValue> GetReadVersioned<TValue>()
        {
            Delegate result;
            if(_implReadVersioned.TryGetValue(typeof(TValue), out result))
                return (Func<ByteReader, TValue>)(object)result;
            return null;
        }

        /// <summary>
        /// Registers the writers, one Write...Versioned(ByteWriter, T) method per type; since no
        /// writer name is overloaded, the parameter types only make a signature change fail here.
        /// </summary>
        void InitWriteVersioned()
        {
            _implWriteVersioned = new Dictionary<Type, Delegate>();
            Type _ioType = typeof(SerializationIo);
            // CampaignStatus's writer emits 0 for a null status and version 1 otherwise.
            var _wrapper_BelriNex_Model_Pve_CampaignStatus = _ioType.GetMethod("WriteCampaignStatusVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Pve.CampaignStatus) });
            var _type_BelriNex_Model_Pve_CampaignStatus = typeof(Action<ByteWriter, BelriNex.Model.Pve.CampaignStatus>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Pve.CampaignStatus), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_CampaignStatus, _wrapper_BelriNex_Model_Pve_CampaignStatus));
            // Int32, Int64, DateTime, UInt32, ObjectId, Weapon, Vector and ICellContent have
            // writers here but no entry in either read table. GetReadVersioned<int>() therefore
            // returns null even though ReadInt32Versioned exists.
            var _wrapper_Int32 = _ioType.GetMethod("WriteInt32Versioned", new Type[]{ typeof(ByteWriter), typeof(Int32) });
            var _type_Int32 = typeof(Action<ByteWriter, Int32>);
            _implWriteVersioned.Add(typeof(Int32), Delegate.CreateDelegate(_type_Int32, _wrapper_Int32));
            var _wrapper_BelriNex_Model_Pve_CampaignLevelStatus = _ioType.GetMethod("WriteCampaignLevelStatusVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Pve.CampaignLevelStatus) });
            var _type_BelriNex_Model_Pve_CampaignLevelStatus = typeof(Action<ByteWriter, BelriNex.Model.Pve.CampaignLevelStatus>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Pve.CampaignLevelStatus), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_CampaignLevelStatus, _wrapper_BelriNex_Model_Pve_CampaignLevelStatus));
            var _wrapper_BelriNex_Model_User_Notifications = _ioType.GetMethod("WriteNotificationsVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.User.Notifications) });
            var _type_BelriNex_Model_User_Notifications = typeof(Action<ByteWriter, BelriNex.Model.User.Notifications>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.User.Notifications), Delegate.CreateDelegate(_type_BelriNex_Model_User_Notifications, _wrapper_BelriNex_Model_User_Notifications));
            var _wrapper_Int64 = _ioType.GetMethod("WriteInt64Versioned", new Type[]{ typeof(ByteWriter), typeof(Int64) });
            var _type_Int64 = typeof(Action<ByteWriter, Int64>);
            _implWriteVersioned.Add(typeof(Int64), Delegate.CreateDelegate(_type_Int64, _wrapper_Int64));
            var _wrapper_BelriNex_Model_User_MineFullEvent = _ioType.GetMethod("WriteMineFullEventVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.User.MineFullEvent) });
            var _type_BelriNex_Model_User_MineFullEvent = typeof(Action<ByteWriter, BelriNex.Model.User.MineFullEvent>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.User.MineFullEvent), Delegate.CreateDelegate(_type_BelriNex_Model_User_MineFullEvent, _wrapper_BelriNex_Model_User_MineFullEvent));
            var _wrapper_BelriNex_Model_User_Payments = _ioType.GetMethod("WritePaymentsVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.User.Payments) });
            var _type_BelriNex_Model_User_Payments = typeof(Action<ByteWriter, BelriNex.Model.User.Payments>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.User.Payments), Delegate.CreateDelegate(_type_BelriNex_Model_User_Payments, _wrapper_BelriNex_Model_User_Payments));
            var _wrapper_BelriNex_Model_User_Payment = _ioType.GetMethod("WritePaymentVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.User.Payment) });
            var _type_BelriNex_Model_User_Payment = typeof(Action<ByteWriter, BelriNex.Model.User.Payment>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.User.Payment), Delegate.CreateDelegate(_type_BelriNex_Model_User_Payment, _wrapper_BelriNex_Model_User_Payment));
            var _wrapper_BelriNex_Model_Pve_PveMap = _ioType.GetMethod("WritePveMapVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Pve.PveMap) });
            var _type_BelriNex_Model_Pve_PveMap = typeof(Action<ByteWriter, BelriNex.Model.Pve.PveMap>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Pve.PveMap), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_PveMap, _wrapper_BelriNex_Model_Pve_PveMap));
            // The DateTime writer is a direct wrapper over WriteDateTime, the same encoding used
            // for date fields written inline elsewhere.
            var _wrapper_System_DateTime = _ioType.GetMethod("WriteDateTimeVersioned", new Type[]{ typeof(ByteWriter), typeof(System.DateTime) });
            var _type_System_DateTime = typeof(Action<ByteWriter, System.DateTime>);
            _implWriteVersioned.Add(typeof(System.DateTime), Delegate.CreateDelegate(_type_System_DateTime, _wrapper_System_DateTime));
            var _wrapper_BelriNex_Model_Pve_PveShip = _ioType.GetMethod("WritePveShipVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Pve.PveShip) });
            var _type_BelriNex_Model_Pve_PveShip = typeof(Action<ByteWriter, BelriNex.Model.Pve.PveShip>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Pve.PveShip), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_PveShip, _wrapper_BelriNex_Model_Pve_PveShip));
            // Weapon writing is handed to WeaponIo through WriteWeaponVersioned, so this entry
            // produces the same bytes as the Weapon elements inside battles, statuses and ships.
            var _wrapper_BelriNex_Model_Types_Weapon = _ioType.GetMethod("WriteWeaponVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Types.Weapon) });
            var _type_BelriNex_Model_Types_Weapon = typeof(Action<ByteWriter, BelriNex.Model.Types.Weapon>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Types.Weapon), Delegate.CreateDelegate(_type_BelriNex_Model_Types_Weapon, _wrapper_BelriNex_Model_Types_Weapon));
            var _wrapper_BelriNex_Model_Pve_PvePath = _ioType.GetMethod("WritePvePathVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Pve.PvePath) });
            var _type_BelriNex_Model_Pve_PvePath = typeof(Action<ByteWriter, BelriNex.Model.Pve.PvePath>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Pve.PvePath), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_PvePath, _wrapper_BelriNex_Model_Pve_PvePath));
            // global:: is needed because inside BelriNex.Common.Net.RPC the name Common would
            // resolve to BelriNex.Common instead of the top-level Common.Geometry namespace.
            var _wrapper_Common_Geometry_Vector = _ioType.GetMethod("WriteVectorVersioned", new Type[]{ typeof(ByteWriter), typeof(global::Common.Geometry.Vector) });
            var _type_Common_Geometry_Vector = typeof(Action<ByteWriter, global::Common.Geometry.Vector>);
            _implWriteVersioned.Add(typeof(global::Common.Geometry.Vector), Delegate.CreateDelegate(_type_Common_Geometry_Vector, _wrapper_Common_Geometry_Vector));
            var _wrapper_BelriNex_Model_Pve_PveEvent = _ioType.GetMethod("WritePveEventVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Pve.PveEvent) });
            var _type_BelriNex_Model_Pve_PveEvent = typeof(Action<ByteWriter, BelriNex.Model.Pve.PveEvent>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Pve.PveEvent), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_PveEvent, _wrapper_BelriNex_Model_Pve_PveEvent));
            var _wrapper_BelriNex_Model_Pve_SeenPath = _ioType.GetMethod("WriteSeenPathVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Pve.SeenPath) });
            var _type_BelriNex_Model_Pve_SeenPath = typeof(Action<ByteWriter, BelriNex.Model.Pve.SeenPath>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Pve.SeenPath), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_SeenPath, _wrapper_BelriNex_Model_Pve_SeenPath));
            var _wrapper_UInt32 = _ioType.GetMethod("WriteUInt32Versioned", new Type[]{ typeof(ByteWriter), typeof(UInt32) });
            var _type_UInt32 = typeof(Action<ByteWriter, UInt32>);
            _implWriteVersioned.Add(typeof(UInt32), Delegate.CreateDelegate(_type_UInt32, _wrapper_UInt32));
            // ICellContent is an interface key. Because lookups use typeof(TValue) exactly, a
            // caller must ask for GetWriteVersioned<ICellContent>(); asking with a concrete
            // content class returns null.
            var _wrapper_BelriNex_Model_Config_ICellContent = _ioType.GetMethod("WriteICellContentVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Config.ICellContent) });
            var _type_BelriNex_Model_Config_ICellContent = typeof(Action<ByteWriter, BelriNex.Model.Config.ICellContent>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Config.ICellContent), Delegate.CreateDelegate(_type_BelriNex_Model_Config_ICellContent, _wrapper_BelriNex_Model_Config_ICellContent));
            var _wrapper_BelriNex_Model_Pve_Quests = _ioType.GetMethod("WriteQuestsVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Pve.Quests) });
            var _type_BelriNex_Model_Pve_Quests = typeof(Action<ByteWriter, BelriNex.Model.Pve.Quests>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Pve.Quests), Delegate.CreateDelegate(_type_BelriNex_Model_Pve_Quests, _wrapper_BelriNex_Model_Pve_Quests));
            var _wrapper_BelriNex_Model_User_RecentDefence = _ioType.GetMethod("WriteRecentDefenceVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.User.RecentDefence) });
            var _type_BelriNex_Model_User_RecentDefence = typeof(Action<ByteWriter, BelriNex.Model.User.RecentDefence>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.User.RecentDefence), Delegate.CreateDelegate(_type_BelriNex_Model_User_RecentDefence, _wrapper_BelriNex_Model_User_RecentDefence));
            var _wrapper_BelriNex_Model_Types_Victim = _ioType.GetMethod("WriteVictimVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Types.Victim) });
            var _type_BelriNex_Model_Types_Victim = typeof(Action<ByteWriter, BelriNex.Model.Types.Victim>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Types.Victim), Delegate.CreateDelegate(_type_BelriNex_Model_Types_Victim, _wrapper_BelriNex_Model_Types_Victim));
            var _wrapper_BelriNex_Model_User_ReceivedDonation = _ioType.GetMethod("WriteReceivedDonationVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.User.ReceivedDonation) });
            var _type_BelriNex_Model_User_ReceivedDonation = typeof(Action<ByteWriter, BelriNex.Model.User.ReceivedDonation>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.User.ReceivedDonation), Delegate.CreateDelegate(_type_BelriNex_Model_User_ReceivedDonation, _wrapper_BelriNex_Model_User_ReceivedDonation));
            // Only one WriteClanWarInfoVersioned exists, so the Type[] here only ensures that a
            // change to its parameters fails at construction.
            var _wrapper_BelriNex_Model_ClanWar_ClanWarInfo = _ioType.GetMethod("WriteClanWarInfoVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.ClanWar.ClanWarInfo) });
            var _type_BelriNex_Model_ClanWar_ClanWarInfo = typeof(Action<ByteWriter, BelriNex.Model.ClanWar.ClanWarInfo>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarInfo), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarInfo, _wrapper_BelriNex_Model_ClanWar_ClanWarInfo));
            var _wrapper_BelriNex_Model_ClanWar_ClanWarParticipant = _ioType.GetMethod("WriteClanWarParticipantVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.ClanWar.ClanWarParticipant) });
            var _type_BelriNex_Model_ClanWar_ClanWarParticipant = typeof(Action<ByteWriter, BelriNex.Model.ClanWar.ClanWarParticipant>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarParticipant), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarParticipant, _wrapper_BelriNex_Model_ClanWar_ClanWarParticipant));
            var _wrapper_BelriNex_Model_ClanWar_ClanWarDefender = _ioType.GetMethod("WriteClanWarDefenderVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.ClanWar.ClanWarDefender) });
            var _type_BelriNex_Model_ClanWar_ClanWarDefender = typeof(Action<ByteWriter, BelriNex.Model.ClanWar.ClanWarDefender>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarDefender), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarDefender, _wrapper_BelriNex_Model_ClanWar_ClanWarDefender));
            var _wrapper_BelriNex_Model_Clan_ClanWarStatus = _ioType.GetMethod("WriteClanWarStatusVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.Clan.ClanWarStatus) });
            var _type_BelriNex_Model_Clan_ClanWarStatus = typeof(Action<ByteWriter, BelriNex.Model.Clan.ClanWarStatus>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.Clan.ClanWarStatus), Delegate.CreateDelegate(_type_BelriNex_Model_Clan_ClanWarStatus, _wrapper_BelriNex_Model_Clan_ClanWarStatus));
            // Uses the same global:: qualification as Vector, here for the top-level Common.Nexus
            // namespace.
            var _wrapper_Common_Nexus_ObjectId = _ioType.GetMethod("WriteObjectIdVersioned", new Type[]{ typeof(ByteWriter), typeof(global::Common.Nexus.ObjectId) });
            var _type_Common_Nexus_ObjectId = typeof(Action<ByteWriter, global::Common.Nexus.ObjectId>);
            _implWriteVersioned.Add(typeof(global::Common.Nexus.ObjectId), Delegate.CreateDelegate(_type_Common_Nexus_ObjectId, _wrapper_Common_Nexus_ObjectId));
            var _wrapper_BelriNex_Model_ClanWar_ClanWarBattles = _ioType.GetMethod("WriteClanWarBattlesVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.ClanWar.ClanWarBattles) });
            var _type_BelriNex_Model_ClanWar_ClanWarBattles = typeof(Action<ByteWriter, BelriNex.Model.ClanWar.ClanWarBattles>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarBattles), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarBattles, _wrapper_BelriNex_Model_ClanWar_ClanWarBattles));
            // Both the ClanWarBattles and ClanWarBattle writers are registered; the collection
            // writer calls the element writer directly, not through this table.
            var _wrapper_BelriNex_Model_ClanWar_ClanWarBattle = _ioType.GetMethod("WriteClanWarBattleVersioned", new Type[]{ typeof(ByteWriter), typeof(BelriNex.Model.ClanWar.ClanWarBattle) });
            var _type_BelriNex_Model_ClanWar_ClanWarBattle = typeof(Action<ByteWriter, BelriNex.Model.ClanWar.ClanWarBattle>);
            _implWriteVersioned.Add(typeof(BelriNex.Model.ClanWar.ClanWarBattle), Delegate.CreateDelegate(_type_BelriNex_Model_ClanWar_ClanWarBattle, _wrapper_BelriNex_Model_ClanWar_ClanWarBattle));
        }

        /// <summary>
        /// Returns the writer for exactly TValue, or null; the cast holds for the same reason as in
        /// GetReadUpdateVersioned.
        /// </summary>
        public Action<ByteWriter, TValue> GetWriteVersioned<TValue>()
        {
            Delegate result;
            if(_implWriteVersioned.TryGetValue(typeof(TValue), out result))
                return (Action<ByteWriter, TValue>)(object)result;
            // A null result lets callers check for a writer before serializing; for example,
            // GetWriteVersioned<QuestEvent>() is null because QuestEvent is not registered here.
            return null;
        }

    }
}
