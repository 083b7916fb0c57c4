/*
 * Writes and reads a fight result as a leading version number followed by its fields in a fixed
 * order that both sides must share.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
    public static class PveFightResultIo
    {
        public static void WritePveFightResult(this ByteWriter writer, PveFightResult value)
        {
            // This leading 2 is the format version that ReadPveFightResult reads first.
            writer.Write7BitEncodedInt(2);
            writer.WriteBool(value.Win);
            writer.WriteArray(value.Monsters, ByteWriterUtils.WriteIntInt);
            writer.WriteResources(value.Reward);
            writer.WriteArray(value.LostUnits, WeaponIo.WriteWeapon);
            writer.WriteArray(value.LostClanUnits, WeaponIo.WriteWeapon);
        }

        public static PveFightResult ReadPveFightResult(this ByteReader reader)
        {
            // The version decides which trailing fields exist, so it must be read before anything
            // else.
            var version = reader.Read7BitEncodedInt();
            return new PveFightResult
            {
                Win = reader.ReadBool(),
                Monsters = reader.ReadArray(ByteReaderUtils.ReadIntInt),
                Reward = reader.ReadResources(),
                LostUnits = reader.ReadArray(WeaponIo.ReadWeapon),
                LostClanUnits = version >= 2 ? reader.ReadArray(WeaponIo.ReadWeapon) : Types.Weapon.EmptyWeapons
            };
        }
    }
}
