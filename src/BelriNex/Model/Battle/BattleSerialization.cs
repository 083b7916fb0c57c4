/*
 * Converts a Battle to and from a signed, versioned stream of blocks. The constructor passes the
 * signature and current version to the BlockSerialization base and registers one write and read
 * handler pair for each of four BattleBlock sections: attacker, defender, actions and summary.
 * Each read handler is given the stored version, so data written at an older version can still be
 * read. Only the summary handler currently checks that version.
 */
using Common.Nexus;
using Common.Objects;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    public class BattleSerialization : BlockSerialization<Battle, BattleBlock>
    {
        #region Construction

        private const int Signature = 0x71F00FC8;
        /// <summary>
        /// Data written at version 2 or later has a seed after the summary. Keep this value in step
        /// with the version check in ReadSummary.
        /// </summary>
        public const int Version = 2;

        public BattleSerialization(LogMaker.Factory logFactory, bool onlyLatest)
            : base(logFactory, Signature, Version, onlyLatest)
        {
            BlockHandler(BattleBlock.Attacker, WriteAttacker, ReadAttacker);
            BlockHandler(BattleBlock.Defender, WriteDefender, ReadDefender);
            BlockHandler(BattleBlock.Actions, WriteActions, ReadActions);
            BlockHandler(BattleBlock.Summary, WriteSummary, ReadSummary);
        }

        #endregion

        #region Handlers

        private static void ReadAttacker(Battle battle, int block, int version, ByteReader reader)
        {
            battle.Attacker = AttackerUtils.ReadAttacker(reader);
        }

        private static bool WriteAttacker(Battle battle, int block, ByteWriter writer)
        {
            AttackerUtils.WriteAttacker(writer, battle.Attacker);
            return true;
        }

        private static void ReadDefender(Battle battle, int block, int version, ByteReader reader)
        {
            battle.Defender = DefenderIo.ReadDefender(reader);
        }

        private static bool WriteDefender(Battle battle, int block, ByteWriter writer)
        {
            DefenderIo.WriteDefender(writer, battle.Defender);
            return true;
        }

        private static void ReadActions(Battle battle, int block, int version, ByteReader reader)
        {
            // The reader goes straight to AddActions, so its layout must match what WriteActions
            // writes.
            battle.Actions.AddActions(reader);
        }

        private static bool WriteActions(Battle battle, int block, ByteWriter writer)
        {
            writer.WriteBytes(battle.Actions.ActionsAfter(0));
            return true;
        }

        private static void ReadSummary(Battle battle, int block, int version, ByteReader reader)
        {
            battle.Summary = BattleSummaryIo.ReadBattleSummary(reader, -1);
            // Data stored below version 2 has no seed after the summary, so RandSeed keeps the
            // value the Battle already had.
            if (version >= 2)
            {
                battle.RandSeed = reader.Read7BitEncodedInt();
            }
        }

        private static bool WriteSummary(Battle battle, int block, ByteWriter writer)
        {
            BattleSummaryIo.WriteBattleSummary(writer, battle.Summary);
            // The seed is written every time, matching the current Version of 2 that ReadSummary
            // checks for.
            writer.Write7BitEncodedInt(battle.RandSeed);
            return true;
        }

        #endregion
    }
}
