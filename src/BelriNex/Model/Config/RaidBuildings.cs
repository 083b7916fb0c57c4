/*
 * Describes a defensive shooter's combat stats and serializes them compactly as 7-bit encoded
 * integers. Fixed-point FInt fields are stored by their raw value and rebuilt with FInt.FromRaw.
 * The reader must take fields in exactly the writer's order, which differs from the declaration
 * order.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public struct ShooterDescription
    {
        public int Damage;
        public int Cooldown;
        public int Belt;
        public int BeltCooldown;
        public int BeltHitTime;
        public int HitTime;
        public FInt ModelBulletSpeed;
        public FInt ModelBulletPause;
        public FInt ModelSplashRange;
        public bool Targeting;
        public BulletType BulletType;
        public DamageBits DamageBits;
        public int MaxWeight;

        public int Dps
        {
            // Damage per 1000 time units. With a belt, one cycle fires Belt shots over Cooldown
            // plus one BeltCooldown for each shot after the first. For example, Damage 10, Belt 3,
            // Cooldown 500 and BeltCooldown 100 gives 30000/700 = 42 by integer division; without
            // a belt the same numbers give 10*1000/500 = 20.
            get { return (Belt > 1) ? Damage*Belt*1000/(Cooldown + BeltCooldown*(Belt - 1)) : Damage*1000/Cooldown; }
        }
    }

    public static class ShooterDescriptionUtils
    {
        public static void WriteShooterDescription(this ByteWriter writer, ShooterDescription shooterDesc)
        {
            writer.Write7BitEncodedInt(shooterDesc.Cooldown);
            writer.Write7BitEncodedInt(shooterDesc.HitTime);
            writer.Write7BitEncodedInt(shooterDesc.ModelBulletSpeed.RawValue);
            writer.Write7BitEncodedInt(shooterDesc.ModelBulletPause.RawValue);
            writer.Write7BitEncodedInt(shooterDesc.Damage);
            writer.Write7BitEncodedInt(shooterDesc.ModelSplashRange.RawValue);
            // Enums are stored as their integer values, so renumbering BulletType or DamageBits
            // changes the meaning of stored data.
            writer.Write7BitEncodedInt((int) shooterDesc.BulletType);
            writer.Write7BitEncodedInt((int) shooterDesc.DamageBits);
            writer.Write7BitEncodedInt(shooterDesc.MaxWeight);
            writer.WriteBool(shooterDesc.Targeting);
            writer.Write7BitEncodedInt(shooterDesc.Belt);
            writer.Write7BitEncodedInt(shooterDesc.BeltCooldown);
            writer.Write7BitEncodedInt(shooterDesc.BeltHitTime);
        }

        public static ShooterDescription ReadShooterDescription(this ByteReader reader)
        {
            var shooterDesc = new ShooterDescription
            {
                Cooldown = reader.Read7BitEncodedInt(),
                HitTime = reader.Read7BitEncodedInt(),
                ModelBulletSpeed = FInt.FromRaw(reader.Read7BitEncodedInt()),
                ModelBulletPause = FInt.FromRaw(reader.Read7BitEncodedInt()),
                Damage = reader.Read7BitEncodedInt(),
                ModelSplashRange = FInt.FromRaw(reader.Read7BitEncodedInt()),
                BulletType = (BulletType) reader.Read7BitEncodedInt(),
                DamageBits = (DamageBits) reader.Read7BitEncodedInt(),
                MaxWeight = reader.Read7BitEncodedInt(),
                Targeting = reader.ReadBool(),
                Belt = reader.Read7BitEncodedInt(),
                BeltCooldown = reader.Read7BitEncodedInt(),
                BeltHitTime = reader.Read7BitEncodedInt()
            };
            return shooterDesc;
        }
    }
}
