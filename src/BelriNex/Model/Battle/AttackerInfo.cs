/*
 * Compact summary of an attacker, used to compare it against a victim and to write fixed-width
 * stat records.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Battle {
    [Dto]
    public struct AttackerInfo {
        public ObjectId Id;
        public int HqLevel;
        public int Level;
        public ObjectId Clan;
        public int Rating;
        public bool RichGold;
        public bool RichSteam;
        public int Country;
        public int Language;

        public bool PatchVictimStorages { get { return Attacker.PatchStorages(HqLevel); } }

        /// <summary>
        /// With equal HQ levels, a level-50 attacker needs a victim at level 55 or higher, but a
        /// level-60 attacker only needs 63. A victim at HQ 9, at a higher HQ, or rated more than
        /// 400 above the attacker always counts.
        /// </summary>
        public bool IsVictimCooler(Victim victim) { return victim.HqLevel > HqLevel || victim.Rating > Rating + 400 || victim.HqLevel == 9 || victim.HqLevel == HqLevel && (victim.Level >= Level + 5 && Level < 60 || victim.Level >= Level + 3 && !(Level < 60)); }

        /// <summary>
        /// Either both a higher HQ and a rating more than 600 above are needed, or a level more
        /// than 6 above. For example, level 40 against 47 counts.
        /// </summary>
        public bool IsVictimMuchCooler(Victim victim) { return victim.HqLevel > HqLevel && victim.Rating > Rating + 600 || victim.Level > Level + 6; }

        public override string ToString() {
            return String.Format("AttackerInfo: id {0}, hq {1}, level {2}, clan {3}, rating {4}, rich {5} {6}, country {7}, lang {8}", Id, HqLevel, Level, Clan, Rating, RichGold, RichSteam, Country, Language);
        }
    }

    public static class AttackerInfoIo {
        /// <summary>
        /// Ids are written as Int64 and every other field as Int32, with booleans stored as 0 or 1.
        /// Country and Language are not written.
        /// </summary>
        public static void WriteAttackerInfoStat(this ByteWriter writer, AttackerInfo value) {
            writer.WriteInt64(value.Id.Value);
            writer.WriteInt32(value.HqLevel);
            writer.WriteInt32(value.Level);
            writer.WriteInt64(value.Clan.Value);
            writer.WriteInt32(value.Rating);
            writer.WriteInt32(value.RichGold ? 1 : 0);
            writer.WriteInt32(value.RichSteam ? 1 : 0);
        }
    }
}
