/*
 * A counter that regains one unit per restore period up to a maximum, tracked as a value plus the
 * time its current period began. ValueNow updates Value and the timer in place, so it must be
 * called on a stored variable rather than a copy for the update to persist. Sub spends one unit.
 * Binary IO writes the value first and then the time.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Types {
    public struct RestoringValue {
        public int Value;
        public DateTime StartTimerTime;

        public int ValueNow(DateTime now, TimeSpan restorePeriod, int maxValue) {
            if (Value >= maxValue)
                return maxValue;
            var restored = now - StartTimerTime;
            if (restored < restorePeriod)
                return Value;
            // For example, with a 10-minute period and 25 minutes elapsed, periods is 2, so Value
            // rises by 2 and the start moves 20 minutes, keeping the leftover 5. Reaching the
            // maximum leaves the timer alone, because Sub restarts it.
            var periods = (int)(restored.Ticks / restorePeriod.Ticks);
            Value += periods;
            if (Value > maxValue)
                Value = maxValue;
            else
                StartTimerTime += TimeSpan.FromTicks(restorePeriod.Ticks * periods);
            return Value;
        }

        public void Sub(DateTime now, int maxValue) {
            // Spending from full restarts the timer at now, since no restore time accrues while
            // the value is full.
            if (Value == maxValue)
                StartTimerTime = now;
            --Value;
        }
    }

    public static class RestoringValueIo {
        public static void WriteRestoringValue(this ByteWriter writer, RestoringValue value) {
            writer.Write7BitEncodedInt(value.Value);
            writer.WriteDateTime(value.StartTimerTime);
        }

        public static RestoringValue ReadRestoringValue(this ByteReader reader) {
            return new RestoringValue {
                Value = reader.Read7BitEncodedInt(),
                StartTimerTime = reader.ReadDateTime()
            };
        }

        /// <summary>
        /// Dictionary rendering and parsing are not supported; both methods throw.
        /// </summary>
        public static object RenderRestoringValue(this RestoringValue value) {
            throw new NotSupportedException();
        }

        public static RestoringValue ParseRestoringValue(this object obj) {
            throw new NotSupportedException();
        }
    }
}
