/*
 * Visitor that serializes PvE events to the bound writer: each event is written as a type tag from
 * 1 to 6 followed by its own encoding. Bind must come before any Visit, and a reader must map the
 * same tags back to the same event types, so tags cannot be renumbered or reused.
 */
using Common.Nexus;
using BelriNex.Model.Pve;

namespace BelriNex.Model.Pve
{
    internal class PveEventContentWrite : IPveEventContentVisitor
    {
        private ByteWriter _writer;

        public PveEventContentWrite()
        {
        }

        /// <summary>
        /// Sets the target writer, so one instance can be rebound and reused.
        /// </summary>
        public void Bind(ByteWriter writer)
        {
            _writer = writer;
        }

        public void Visit(PveFightResult evt)
        {
            _writer.Write7BitEncodedInt(1);
            PveFightResultIo.WritePveFightResult(_writer, evt);
        }

        public void Visit(PvePickedTreasure evt)
        {
            _writer.Write7BitEncodedInt(2);
            PvePickedTreasureIo.WritePvePickedTreasure(_writer, evt);
        }

        public void Visit(PveWorkComplete evt)
        {
            _writer.Write7BitEncodedInt(3);
            PveWorkCompleteIo.WritePveWorkComplete(_writer, evt);
        }

        public void Visit(QuestComplete evt)
        {
            _writer.Write7BitEncodedInt(4);
            QuestCompleteIo.WriteQuestComplete(_writer, evt);
        }

        public void Visit(QuestTaken evt)
        {
            _writer.Write7BitEncodedInt(5);
            QuestTakenIo.WriteQuestTaken(_writer, evt);
        }

        public void Visit(ArtifactGiven evt)
        {
            _writer.Write7BitEncodedInt(6);
            ArtifactGivenIo.WriteArtifactGiven(_writer, evt);
        }
    }
}
