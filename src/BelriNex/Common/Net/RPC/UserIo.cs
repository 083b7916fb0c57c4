/*
 * Static writers that serialize user request data into a ByteWriter, field by field, in a fixed
 * order that the reading side must mirror. The small wrappers give single-value writes the
 * delegate shape that WriteArray and WriteNullable take, or forward to WeaponIo and FVectorIo.
 */
using Common.Geometry;
using Common.Net;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using System;

namespace BelriNex.Common.Net.RPC
{
    public sealed class UserIo
    {
        /// <summary>
        /// Type goes out as a 7-bit encoded int, and the token bytes are written with their length
        /// so a reader can find where Lang starts.
        /// </summary>
        public static void WriteNotificationData(ByteWriter data, NotificationData value)
        {
            data.Write7BitEncodedInt((int)value.Type);
            data.WriteString(value.Device);
            ByteWriterUtils.WriteDateTime(data, value.Expires);
            data.WriteBytesWithLen(value.Token);
            data.WriteString(value.Lang);
        }

        public static void WriteUInt32(ByteWriter data, uint value)
        {
            data.WriteUInt32(value);
        }

        /// <summary>
        /// The hash is nullable, so WriteNullable gets WriteUInt32 as the writer for the underlying
        /// value.
        /// </summary>
        public static void WriteMailEntry(ByteWriter data, MailEntry value)
        {
            data.Write7BitEncodedLong(value.Id);
            uint? hash = value.Hash;
            ByteWriterUtils.WriteNullable<uint>(data, hash, WriteUInt32);
        }

        /// <summary>
        /// Fields are written in exactly this order; arrays go through WriteArray with an element
        /// writer, for example WriteMailEntry for each Mail entry.
        /// </summary>
        public static void WriteEnterData(ByteWriter data, EnterData value)
        {
            data.Write7BitEncodedInt(value.LastCommand);
            ByteWriterUtils.WriteDateTime(data, value.Time);
            uint[] configHashes = value.ConfigHashes;
            data.WriteArray<uint>(configHashes, WriteUInt32);
            uint[] cityHash = value.CityHash;
            data.WriteArray<uint>(cityHash, WriteUInt32);
            ObjectIdUtils.WriteObjectId(data, value.LastClan);
            data.Write7BitEncodedLong(value.LastClanChatMessage);
            MailEntry[] mail = value.Mail;
            data.WriteArray<MailEntry>(mail, WriteMailEntry);
            data.WriteString(value.Lang);
            ObjectIdUtils.WriteObjectId(data, value.Battle);
            data.Write7BitEncodedInt(value.Platform);
        }

        public static void WriteDateTime(ByteWriter data, DateTime value)
        {
            ByteWriterUtils.WriteDateTime(data, value);
        }

        /// <summary>
        /// The command number is followed by the tick array, with each DateTime written through the
        /// WriteDateTime wrapper.
        /// </summary>
        public static void WriteCommandHeader(ByteWriter data, CommandHeader value)
        {
            data.Write7BitEncodedInt(value.Command);
            DateTime[] ticks = value.Ticks;
            data.WriteArray<DateTime>(ticks, WriteDateTime);
        }

        public static void WriteWeapon(ByteWriter data, Weapon value)
        {
            WeaponIo.WriteWeapon(data, value);
        }

        /// <summary>
        /// Item goes out as a 7-bit encoded int, while Hash and Sign are written as fixed four-byte
        /// uints.
        /// </summary>
        public static void WriteOldConfig(ByteWriter data, OldConfig value)
        {
            data.Write7BitEncodedInt((int)value.Item);
            data.WriteUInt32(value.Hash);
            data.WriteUInt32(value.Sign);
        }

        public static void WriteFVector(ByteWriter data, FVector value)
        {
            FVectorIo.WriteFVector(data, value);
        }
    }
}
