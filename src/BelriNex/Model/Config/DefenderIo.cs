/*
 * Binary encoding of a Defender. WriteDefender always writes format version 12, then user info, HQ
 * level, a building list ended by a zero byte, the obstacle and clan-unit arrays, and the scalar
 * stats. ReadDefender also accepts older versions and fills fields those versions lack with
 * defaults, so for every version the read order must match the order that was written. Buildings
 * use a compact byte layout: id, level, doubled coordinates, and a header byte whose bits hold the
 * rotation, the flags and which optional values follow.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
    public static class DefenderIo {
        public static object RenderDefender(this Defender info) {
            throw new NotSupportedException();
        }

        public static void WriteDefender(this ByteWriter writer, Defender defender) {
            // Format version; ReadDefender branches on this number field by field, so a new field
            // needs a higher version and a matching branch there.
            writer.Write7BitEncodedInt(12);
            writer.WriteUserInfo(defender.Info);
            writer.Write7BitEncodedInt(defender.HqLevel);
            // A null building list still writes the terminator, so the reader gets an empty array.
            WriteDefenderBuildings(writer, defender.Buildings);
            writer.WriteArray(defender.Obstacles, DefenderObstacleIo.WriteDefenderObstacle);
            writer.WriteArray(defender.ClanUnits, WeaponIo.WriteWeapon);
            writer.Write7BitEncodedInt(defender.Rating);
            writer.Write7BitEncodedInt(defender.Level);
            writer.Write7BitEncodedInt(defender.FullGold);
            writer.Write7BitEncodedInt(defender.FullSteam);
            writer.WriteBool(defender.RichGold);
            writer.WriteBool(defender.RichSteam);
            writer.Write7BitEncodedInt(defender.ClanWarPoints);
        }

        public static Defender ParseDefender(this object obj) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each building takes five bytes plus any optional 7-bit values, and a zero byte ends the
        /// list, so a building is only read back when its description id is not 0.
        /// </summary>
        private static void WriteDefenderBuildings(this ByteWriter writer, IEnumerable<DefenderBuilding> buildings) {
            if(buildings != null) {
                foreach(var building in buildings) {
                    writer.WriteUInt8(building.DescriptionId);
                    writer.WriteUInt8(building.Level);
                    // Coordinates are stored in half units and the reader divides by 2 again; for
                    // example, X 12.5 is written as 25.
                    writer.WriteUInt8((building.Position.X*2).IntValue);
                    writer.WriteUInt8((building.Position.Y*2).IntValue);
                    // Bits 0–1 hold the rotation, which the reader masks with 3, and bits 8, 16
                    // and 64 mark the optional gold, steam and mode values. Flags are ORed in
                    // unchanged, so their values must avoid bits 1, 2, 8, 16 and 64 or they are
                    // read back as rotation or presence bits. Example: rotation casting to 1, no
                    // flags, Gold 500, no steam or mode gives header 1|8 = 9 followed by 500.
                    int header = (int)building.Rotation | (int)building.Flags;
                    if (building.Resources.Gold != 0) header |= 8;
                    if (building.Resources.Steam != 0) header |= 16;
                    if (building.Mode != 0) header |= 64;
                    writer.WriteUInt8(header);
                    // Optional values follow in the order gold, steam, mode, which is the order
                    // the reader checks.
                    if((header & 8) != 0) writer.Write7BitEncodedInt((int)building.Resources.Gold);
                    if ((header & 16) != 0) writer.Write7BitEncodedInt((int)building.Resources.Steam);
                    if ((header & 64) != 0) writer.Write7BitEncodedInt(building.Mode);
                }
            }
            writer.WriteUInt8(0);
        }

        public static Defender ReadDefender(this ByteReader reader) {
            var version = reader.Read7BitEncodedInt();
            var defender = new Defender();
            // Version 4 and later store a full user info; earlier versions store only the object
            // id here.
            if (version >= 4)
                defender.Info = reader.ReadUserInfo();
            else
                defender.Info.Id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(reader);
            defender.HqLevel = version < 1 ? 0 : reader.Read7BitEncodedInt();
            // Only version 3 carries a league value at this point in the stream.
            if(version == 3)
                defender.Info.League = reader.Read7BitEncodedInt();
            // Before version 4 the rating is stored here as its own value, because the user info
            // is not written.
            if (version < 4)
                defender.Info.Rating = reader.Read7BitEncodedInt();
            defender.Buildings = ReadDefenderBuildings(reader);
            // Defaults for older data: obstacles are an empty array before version 2, and clan
            // units are null before version 5.
            defender.Obstacles = version >= 2 ? reader.ReadArray(DefenderObstacleIo.ReadDefenderObstacle) : new DefenderObstacle[0];
            defender.ClanUnits = version >= 5 ? reader.ReadArray(WeaponIo.ReadWeapon) : null;
            defender.Rating = version < 6 ? 0 : reader.Read7BitEncodedInt();
            defender.Level = version < 6 ? 0 : reader.Read7BitEncodedInt();
            defender.FullGold = version < 7 ? 0 : reader.Read7BitEncodedInt();
            defender.FullSteam = version < 7 ? 0 : reader.Read7BitEncodedInt();
            // Version 8 data has one extra int at this point; it is read and discarded so the
            // later fields stay aligned.
            if (version == 8)
                reader.Read7BitEncodedInt();
            // The && short-circuits, so no bytes are read for versions below 10.
            defender.RichGold = version >= 10 && reader.ReadBool();
            defender.RichSteam = version >= 10 && reader.ReadBool();
            defender.ClanWarPoints = version < 11 ? 0 : reader.Read7BitEncodedInt();
            return defender;
        }

        /// <summary>
        /// Reads buildings until a zero id. The low two header bits become Rotation, and bits 8, 16
        /// and 64 say whether gold, steam or mode follow. Those bits and the rotation bits are
        /// cleared before the remaining bits become Flags.
        /// </summary>
        private static DefenderBuilding[] ReadDefenderBuildings(this ByteReader reader) {
            var result = new List<DefenderBuilding>();
            for(;;) {
                int id = reader.ReadUInt8();
                if (id == 0) break;
                var building = new DefenderBuilding() {
                    DescriptionId = id,
                    Level = reader.ReadUInt8(),
                    Position = new FVector((FInt)reader.ReadUInt8() / 2, (FInt)reader.ReadUInt8() / 2),
                };
                int flags = reader.ReadUInt8();
                building.Rotation = (Rotation) (flags & 3);
                if((flags & 8) != 0)
                    building.Resources.Gold = (CryptoInt)reader.Read7BitEncodedInt();
                if ((flags & 16) != 0)
                    building.Resources.Steam = (CryptoInt)reader.Read7BitEncodedInt();
                if ((flags & 64) != 0)
                    building.Mode = reader.Read7BitEncodedInt();
                flags &= ~8;
                flags &= ~16;
                flags &= ~64;
                building.Flags = (DefenderBuildingFlags) (flags & ~3);
                result.Add(building);
            }
            return result.ToArray();
        }
    }
}
