/*
 * Versioned readers and writers for user-side records (notifications, payments, mine events) and
 * for the PvE map with its ship, path, events and quests. Each record begins with a 7-bit version;
 * readers gate later fields on it, and writers emit one fixed version followed by the fields that
 * version's reader expects. The container types (Notifications, Payments, PveShip, PvePath,
 * PveMap, Quests) are read only in update form, assigning into an object the caller holds and
 * filling its existing collections, while small element types are read in create form.
 * ReadPveMapVersioned calls the ship and path readers directly, and plain values go to WeaponIo,
 * ResourcesIo, VectorIo, PveEventContentIo and CellContentIo.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Model.Types;
using BelriNex.Model.Pve;

namespace BelriNex.Common.Net.RPC
{
    public sealed partial class SerializationIo: IVersionedIoProvider
    {
        /// <summary>
        /// Element reader for Int64 as a 7-bit long, used as the dictionary value reader for
        /// Notifications.
        /// </summary>
        public static Int64 ReadInt64Versioned(ByteReader data)
        {
            return data.Read7BitEncodedLong();
        }

        public static MineFullEvent ReadMineFullEventVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            // A 0 version gives default(MineFullEvent); WriteMineFullEventVersioned always writes
            // 1, so it never produces that case.
            if (elementFlags == default(Int32)) return default(MineFullEvent);

            return new MineFullEvent()
                {
                    Event = data.Read7BitEncodedLong(),
                    Time = data.ReadDateTime()
                };
        }
        public static void ReadNotificationsVersioned(ByteReader data, Notifications result)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == 0) return;
            // The Value dictionary is present from version 1 and is read into the existing
            // instance, with each key and value 7-bit encoded.
            data.ReadDictionary<Int32, Int64>(result.Value, ReadInt32Versioned, ReadInt64Versioned);
            // Nothing is gated on version 2, so a version-2 stream holds only the dictionary, like
            // version 1; MineEvents starts at version 3.
            if(elementFlags >= 3)
                result.MineEvents = data.ReadArray<MineFullEvent>(ReadMineFullEventVersioned);
            if (elementFlags >= 4)
                result.FakeDefenceEvent = data.Read7BitEncodedLong();
            if (elementFlags >= 5)
                result.FakeDefenceTime = data.ReadDateTime();
        }

        public static void WriteInt64Versioned(ByteWriter data, Int64 value)
        {
            data.Write7BitEncodedLong(value);
        }

        public static void WriteMineFullEventVersioned(ByteWriter data, MineFullEvent value) 
        {
            data.Write7BitEncodedInt(1);
            data.Write7BitEncodedLong(value.Event);
            data.WriteDateTime(value.Time);
        }
        public static void WriteNotificationsVersioned(ByteWriter data, Notifications value)
        {
            if (value == null) { data.Write7BitEncodedInt(0); return; }
            // Writes version 5 and then all fields in reader order: dictionary, mine events, fake
            // defence event, fake defence time.
            data.Write7BitEncodedInt(5);
            data.WriteDictionary<Int32, Int64>(value.Value, WriteInt32Versioned, WriteInt64Versioned);
            data.WriteArray<MineFullEvent>(value.MineEvents, WriteMineFullEventVersioned);
            data.Write7BitEncodedLong(value.FakeDefenceEvent);
            data.WriteDateTime(value.FakeDefenceTime);
        }

        public static Payment ReadPaymentVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == default(Int32)) return default(Payment);

            return new Payment()
                {
                    Type = (global::Common.Net.UserCredentialsType)data.Read7BitEncodedInt(),
                    OrderId = data.ReadString(),
                    ItemId = data.ReadString(),
                    Time = data.ReadDateTime()
                };
        }
        public static void ReadPaymentsVersioned(ByteReader data, Payments result)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == 0) return;
            // The payments are read into the existing Value list. Total came in version 2, and
            // FreeBuildings, also filled in place, came in version 3.
            data.ReadList<Payment>(result.Value, ReadPaymentVersioned);
            if(elementFlags >= 2)
                result.Total = data.Read7BitEncodedInt();
            if(elementFlags >= 3)
                data.ReadList<Int32>(result.FreeBuildings, ReadInt32Versioned);
        }

        public static void WritePaymentVersioned(ByteWriter data, Payment value) 
        {
            data.Write7BitEncodedInt(1);
            data.Write7BitEncodedInt((Int32)value.Type);
            data.WriteString(value.OrderId);
            data.WriteString(value.ItemId);
            data.WriteDateTime(value.Time);
        }
        public static void WritePaymentsVersioned(ByteWriter data, Payments value)
        {
            if (value == null) { data.Write7BitEncodedInt(0); return; }
            data.Write7BitEncodedInt(3);
            data.WriteList<Payment>(value.Value, WritePaymentVersioned);
            data.Write7BitEncodedInt(value.Total);
            data.WriteList<Int32>(value.FreeBuildings, WriteInt32Versioned);
        }

        public static DateTime ReadDateTimeVersioned(ByteReader data)
        {
            return data.ReadDateTime();
        }

        public static Weapon ReadWeaponVersioned(ByteReader data)
        {
            return WeaponIo.ReadWeapon(data);
        }

        public static void ReadPveShipVersioned(ByteReader data, PveShip result)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == 0) return;
            result.Hold = ResourcesIo.ReadResources(data);
            // Units is filled in place. ClanUnits was added in version 2, so reading a version-1
            // ship leaves ClanUnits as it was.
            data.ReadList<Weapon>(result.Units, ReadWeaponVersioned);
            if(elementFlags >= 2 ) 
                data.ReadList<Weapon>(result.ClanUnits, ReadWeaponVersioned);
        }

        public static global::Common.Geometry.Vector ReadVectorVersioned(ByteReader data)
        {
            return global::Common.Geometry.VectorIo.ReadVector(data);
        }

        public static PveEvent ReadPveEventVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == default(Int32)) return default(PveEvent);

            var result = new PveEvent()
                {
                    Position = global::Common.Geometry.VectorIo.ReadVector(data),
                    Content = PveEventContentIo.ReadIPveEventContent(data)
                };
            // Version 2 added the state from before the event (hold, units and clan units), so a
            // version-1 event ends after Content.
            if(elementFlags >= 2) {
                result.HoldBeforeEvent = ResourcesIo.ReadResources(data);
                result.UnitsBeforeEvent = data.ReadArray<Weapon>(ReadWeaponVersioned);
                result.ClanUnitsBeforeEvent = data.ReadArray<Weapon>(ReadWeaponVersioned);
            }
            return result;
        }

        public static SeenPath ReadSeenPathVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == default(Int32)) return default(SeenPath);

            return new SeenPath()
                {
                    Point = data.Read7BitEncodedInt(),
                    Return = data.ReadBool()
                };
        }

        public static void ReadPvePathVersioned(ByteReader data, PvePath result)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == 0) return;
            result.Position = global::Common.Geometry.VectorIo.ReadVector(data);
            result.Start = data.ReadDateTime();
            data.ReadList<global::Common.Geometry.Vector>(result.Points, ReadVectorVersioned);
            // These two fields are read only for version 2 and only for version 3 respectively,
            // and WritePvePathVersioned writes neither. For example, a version-3 path reads
            // Position, Start and Points, then one bool, while a version-8 path goes from Points
            // straight to Events.
            if(elementFlags >= 2 && elementFlags < 3)
                data.ReadList<Int32>(result.__PickableList, ReadInt32Versioned);
            if(elementFlags >= 3 && elementFlags < 4)
                result.__IgnoreThisTreasure = data.ReadBool();
            if(elementFlags >= 4)
                data.ReadList<PveEvent>(result.Events, ReadPveEventVersioned);
            // __Return is a bool added in version 5; it is separate from the Return vector list
            // that version 6 adds after PointIndex.
            if (elementFlags >= 5) result.__Return = data.ReadBool();
            if (elementFlags >= 6) 
            {
                result.PointIndex = data.Read7BitEncodedInt();
                data.ReadList<global::Common.Geometry.Vector>(result.Return, ReadVectorVersioned);
            }
            // Seen is replaced by a newly read SeenPath, not filled in place.
            if (elementFlags >= 7)
                result.Seen = ReadSeenPathVersioned(data);
            if (elementFlags >= 8)
                result.Work = data.Read7BitEncodedInt();
        }

        public static UInt32 ReadUInt32Versioned(ByteReader data)
        {
            return data.ReadUInt32();
        }

        public static ICellContent ReadICellContentVersioned(ByteReader data)
        {
            return CellContentIo.ReadICellContent(data);
        }

        public static void ReadPveMapVersioned(ByteReader data, PveMap result)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == 0) return;
            // NextGeneration was added in version 6 yet leads the stream, and WritePveMapVersioned
            // writes it first too, so a version-5 map begins directly with the ship record.
            if(elementFlags >= 6)
                result.NextGeneration = data.ReadArray<DateTime>(ReadDateTimeVersioned);
            // Ship and path are nested records with their own version prefixes. They are read into
            // the map's existing Ship and Path, and a 0 prefix leaves that part unchanged.
            ReadPveShipVersioned(data, result.Ship);
            ReadPvePathVersioned(data, result.Path);
            // RevealedMask, a list of raw UInt32 values, and ExploredSet, a set of vectors, are
            // both present from version 1.
            data.ReadList(result.RevealedMask, ReadUInt32Versioned);
            data.ReadEnumerable<global::Common.Geometry.Vector>(result.ExploredSet, ReadVectorVersioned);
            if(elementFlags >= 2)
                data.ReadEnumerable<Int32>(result.PickedSet, ReadInt32Versioned);
            // Apart from NextGeneration, later fields follow version order: PickedSet 2,
            // LastCollect 3, DefeatedSet 4, Dynamic 5, LastWork 7, MapVersion 8.
            if(elementFlags >= 3)
                data.ReadDictionary<Int32, DateTime>(result.LastCollect, ReadInt32Versioned, ReadDateTimeVersioned);
            if (elementFlags >= 4)
                data.ReadEnumerable<Int32>(result.DefeatedSet, ReadInt32Versioned);
            if (elementFlags >= 5)
                data.ReadDictionary<global::Common.Geometry.Vector, ICellContent>(result.Dynamic, ReadVectorVersioned, ReadICellContentVersioned);
            if (elementFlags >= 7)
                data.ReadDictionary<Int32, DateTime>(result.LastWork, ReadInt32Versioned, ReadDateTimeVersioned);
            if (elementFlags >= 8)
                result.MapVersion = data.Read7BitEncodedInt();
        }

        public static void WriteDateTimeVersioned(ByteWriter data, DateTime value)
        {
            data.WriteDateTime(value);
        }

        public static void WriteWeaponVersioned(ByteWriter data, Weapon value)
        {
            WeaponIo.WriteWeapon(data, value);
        }

        public static void WritePveShipVersioned(ByteWriter data, PveShip value) 
        {
            // The PveShip and PvePath writers emit 0 for null, so a map whose Ship or Path is null
            // still yields a stream the map reader can step through.
            if (value == null) { data.Write7BitEncodedInt(0); return; }
            data.Write7BitEncodedInt(2);
            ResourcesIo.WriteResources(data, value.Hold);
            data.WriteList<Weapon>(value.Units, WriteWeaponVersioned);
            data.WriteList<Weapon>(value.ClanUnits, WriteWeaponVersioned);
        }

        public static void WriteVectorVersioned(ByteWriter data, global::Common.Geometry.Vector value)
        {
            global::Common.Geometry.VectorIo.WriteVector(data, value);
        }

        /// <summary>
        /// Writes version 2 with every field; there is no null branch, so the value must not be
        /// null.
        /// </summary>
        public static void WritePveEventVersioned(ByteWriter data, PveEvent value) 
        {
            data.Write7BitEncodedInt(2);
            global::Common.Geometry.VectorIo.WriteVector(data, value.Position);
            PveEventContentIo.WriteIPveEventContent(data, value.Content);
            ResourcesIo.WriteResources(data, value.HoldBeforeEvent);
            data.WriteArray<Weapon>(value.UnitsBeforeEvent, WriteWeaponVersioned);
            data.WriteArray<Weapon>(value.ClanUnitsBeforeEvent, WriteWeaponVersioned);
        }

        /// <summary>
        /// Writes version 1 with Point and Return; WritePvePathVersioned calls it inline for the
        /// Seen field.
        /// </summary>
        public static void WriteSeenPathVersioned(ByteWriter data, SeenPath value) {
            data.Write7BitEncodedInt(1);
            data.Write7BitEncodedInt(value.Point);
            data.WriteBool(value.Return);
        }

        public static void WritePvePathVersioned(ByteWriter data, PvePath value) 
        {
            if (value == null) { data.Write7BitEncodedInt(0); return; }
            // Version-8 layout: Position, Start, Points, Events, __Return, PointIndex, Return,
            // Seen, Work; the version-2 and version-3 fields are left out.
            data.Write7BitEncodedInt(8);
            global::Common.Geometry.VectorIo.WriteVector(data, value.Position);
            data.WriteDateTime(value.Start);
            data.WriteList<global::Common.Geometry.Vector>(value.Points, WriteVectorVersioned);
            data.WriteList<PveEvent>(value.Events, WritePveEventVersioned);
            data.WriteBool(value.__Return);
            data.Write7BitEncodedInt(value.PointIndex);
            data.WriteList<global::Common.Geometry.Vector>(value.Return, WriteVectorVersioned);
            WriteSeenPathVersioned(data, value.Seen);
            data.Write7BitEncodedInt(value.Work);
        }

        public static void WriteUInt32Versioned(ByteWriter data, UInt32 value)
        {
            data.WriteUInt32(value);
        }
        public static void WriteICellContentVersioned(ByteWriter data, ICellContent value)
        {
            CellContentIo.WriteICellContent(data, value);
        }
        public static void WritePveMapVersioned(ByteWriter data, PveMap value)
        {
            if (value == null) { data.Write7BitEncodedInt(0); return; }
            // The order must match ReadPveMapVersioned: NextGeneration first, then ship, path and
            // the collections in version order.
            data.Write7BitEncodedInt(8);
            data.WriteArray<DateTime>(value.NextGeneration, WriteDateTimeVersioned);
            WritePveShipVersioned(data, value.Ship);
            WritePvePathVersioned(data, value.Path);
            data.WriteList<UInt32>(value.RevealedMask, WriteUInt32Versioned);
            data.WriteEnumerable<global::Common.Geometry.Vector>(value.ExploredSet, WriteVectorVersioned);
            data.WriteEnumerable<Int32>(value.PickedSet, WriteInt32Versioned);
            data.WriteDictionary<Int32, DateTime>(value.LastCollect, WriteInt32Versioned, WriteDateTimeVersioned);
            data.WriteEnumerable<Int32>(value.DefeatedSet, WriteInt32Versioned);
            data.WriteDictionary<global::Common.Geometry.Vector, ICellContent>(value.Dynamic, WriteVectorVersioned, WriteICellContentVersioned);
            data.WriteDictionary<Int32, DateTime>(value.LastWork, WriteInt32Versioned, WriteDateTimeVersioned);
            data.Write7BitEncodedInt(value.MapVersion);
        }

        public static QuestEvent ReadQuestEventVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == default(Int32)) return default(QuestEvent);

            var result = new QuestEvent()
                {
                    Type = (QuestEventType)data.Read7BitEncodedInt(),
                    Id = data.Read7BitEncodedInt()
                };
            return result;
        }

        public static void ReadQuestsVersioned(ByteReader data, Quests result)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == 0) return;
            // Taken uses ReadListSet with no element reader, unlike the other collections here.
            data.ReadListSet(result.Taken);
            data.ReadEnumerable<Int32>(result.Completed, ReadInt32Versioned);
            // The lower bound always holds once 0 has returned, so __Unseen is read for versions 1
            // to 3 and is no longer written. For example, version 3 gives Taken, Completed,
            // __Unseen, States, Artifact, while version 4 gives Taken, Completed, States,
            // Artifact.
            if(elementFlags >= 1 && elementFlags < 4)
                data.ReadList<QuestEvent>(result.__Unseen, ReadQuestEventVersioned);
            if(elementFlags >= 2) {
                data.ReadDictionary<Int32, Int32>(result.States, ReadInt32Versioned, ReadInt32Versioned);
            }
            if(elementFlags >= 3)
                result.Artifact = data.Read7BitEncodedInt();
            // Version 4 added nothing apart from dropping __Unseen; Collectable starts at version
            // 5.
            if(elementFlags >= 5)
                data.ReadEnumerable<Int32>(result.Collectable, ReadInt32Versioned);
            if (elementFlags >= 6)
                result.TutorialVersion = data.Read7BitEncodedInt();
            if (elementFlags >= 7)
                result.TutorialCompleteTime = data.ReadDateTime();
        }

        public static void WriteQuestsVersioned(ByteWriter data, Quests value) 
        {
            if (value == null) { data.Write7BitEncodedInt(0); return; }
            // Writes version 7 with all current fields; __Unseen is not written.
            data.Write7BitEncodedInt(7);
            data.WriteListSet(value.Taken);
            data.WriteEnumerable<Int32>(value.Completed, WriteInt32Versioned);
            data.WriteDictionary<Int32, Int32>(value.States, WriteInt32Versioned, WriteInt32Versioned);
            data.Write7BitEncodedInt(value.Artifact);
            data.WriteEnumerable<Int32>(value.Collectable, WriteInt32Versioned);
            data.Write7BitEncodedInt(value.TutorialVersion);
            data.WriteDateTime(value.TutorialCompleteTime);
        }
    }
}
