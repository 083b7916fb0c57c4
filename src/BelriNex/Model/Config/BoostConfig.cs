/*
 * Describes a boost by duration, power and cost. The extension methods below write and read these
 * three fields in a fixed order.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public struct BoostConfig
    {
        public TimeSpan Duration;
        public int Power;
        public Cost Cost;

        public override string ToString()
        {
            return string.Format("{{Duration: {0}, Power: {1}, Cost: {2}}}", Duration, Power, Cost);
        }
    }

    public static class BoostConfigIo
    {
        /// <summary>
        /// Field order must match ReadBoostConfig. No presence flag is written because a struct
        /// value cannot be null.
        /// </summary>
        public static void WriteBoostConfig(this ByteWriter writer, BoostConfig value)
        {
            writer.WriteTimeSpan(value.Duration);
            writer.Write7BitEncodedInt(value.Power);
            writer.WriteCost(value.Cost);
        }

        public static BoostConfig ReadBoostConfig(this ByteReader reader)
        {
            return new BoostConfig
            {
                Duration = reader.ReadTimeSpan(),
                Power = reader.Read7BitEncodedInt(),
                Cost = reader.ReadCost(),
            };
        }
    }
}
