/*
 * Weapon identifies a stack of weapons by type, description id and level, plus a count. Same
 * matches stacks while ignoring their size, whereas Equals and GetHashCode include Count. WeaponIo
 * writes a version tag, three single bytes and a 7-bit-encoded count; the reader consumes the tag
 * and ignores its value. Conversion to and from a dictionary is not supported and throws.
 */
using Common.Nexus;

namespace BelriNex.Model.Types
{
    public struct Weapon
    {
        public WeaponType Type;
        public int DescriptionId;
        public int Level;
        public int Count;

        /// <summary>
        /// Count defaults to 1 when omitted.
        /// </summary>
        public Weapon(WeaponType type, int desc, int level, int count = 1)
        {
            Type = type;
            DescriptionId = desc;
            Level = level;
            Count = count;
        }

        public override string ToString()
        {
            return string.Format("{{Type: {0}, Description: {1}, Level: {2}, Count: {3}}}", Type, DescriptionId,
                Level, Count);
        }

        /// <summary>
        /// Same leaves Count out: a stack of 3 and a stack of 5 with equal type, description and
        /// level are Same but not Equals.
        /// </summary>
        public bool Same(Weapon weapon)
        {
            return Type == weapon.Type &&
                   DescriptionId == weapon.DescriptionId &&
                   Level == weapon.Level;
        }

        public bool Equals(Weapon other)
        {
            return Type == other.Type
                   && DescriptionId == other.DescriptionId
                   && Level == other.Level
                   && Count == other.Count;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is Weapon && Equals((Weapon) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications by 397 wrap on overflow instead of throwing,
            // which would happen in a checked build context.
            unchecked
            {
                var hashCode = (int) Type;
                hashCode = (hashCode*397) ^ DescriptionId;
                hashCode = (hashCode*397) ^ Level;
                hashCode = (hashCode*397) ^ Count;
                return hashCode;
            }
        }

        /// <summary>
        /// A shared zero-length array, so callers needing an empty result do not allocate a new
        /// one.
        /// </summary>
        public static readonly Weapon[] EmptyWeapons = new Weapon[0];
    }

    public static class WeaponIo
    {
        public static void WriteWeapon(this ByteWriter writer, Weapon value)
        {
            writer.Write7BitEncodedInt(1);
            // Type, DescriptionId and Level each go out as one unsigned byte, so the format leaves
            // room only for values 0 to 255 in these fields.
            writer.WriteUInt8((int) value.Type);
            writer.WriteUInt8(value.DescriptionId);
            writer.WriteUInt8(value.Level);
            writer.Write7BitEncodedInt(value.Count);
        }

        public static Weapon ReadWeapon(this ByteReader reader)
        {
            // The version tag is read only to advance the stream; no value is rejected.
            reader.Read7BitEncodedInt();
            return new Weapon
            {
                Type = (WeaponType) reader.ReadUInt8(),
                DescriptionId = reader.ReadUInt8(),
                Level = reader.ReadUInt8(),
                Count = reader.Read7BitEncodedInt(),
            };
        }

        public static object RenderWeapon(this Weapon value)
        {
            throw new System.NotSupportedException();
        }

        public static Weapon ParseWeapon(this object obj)
        {
            throw new System.NotSupportedException();
        }
    }
}
