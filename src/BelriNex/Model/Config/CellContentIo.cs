/*
 * Serializes the ICellContent types as a 7-bit-encoded type code followed by that type's body,
 * with code 0 meaning null. Writing goes through a visitor so each concrete Visit overload chooses
 * its own code and body writer. Reading switches on the code, so the numbers in the Visit methods
 * and in the read cases must stay the same.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Config {
	public static class CellContentIo {
        /// <summary>
        /// Visitor that writes the code and the body for whichever content type accepts it; _writer
        /// is null until Bind is called, so Bind must come before Accept.
        /// </summary>
        private class CellContentWrite : ICellContentVisitor {
            private ByteWriter _writer;

			public void Visit(PveCampaign campaign) {
				_writer.Write7BitEncodedInt(1);
				_writer.WritePveCampaign(campaign);
			}

			public void Visit(PveFight fight) {
				_writer.Write7BitEncodedInt(2);
				_writer.WritePveFight(fight);
			}

		    public void Visit(PveMine mine) {
		        _writer.Write7BitEncodedInt(3);
                _writer.WritePveMine(mine);
		    }

		    public void Visit(PveTreasure treasure) {
                _writer.Write7BitEncodedInt(4);
                _writer.WritePveTreasure(treasure);
		    }

		    public void Visit(PveWork work) {
                _writer.Write7BitEncodedInt(5);
                _writer.WritePveWork(work);
		    }

		    public void Visit(PveNpc npc) {
                _writer.Write7BitEncodedInt(6);
                _writer.WritePveNpc(npc);
		    }

		    public void Bind(ByteWriter writer) {
                _writer = writer;
		    }
		}

		/// <summary>
		/// One visitor per thread, created lazily on first use, so threads never rebind each
		/// other's writer.
		/// </summary>
		[ThreadStatic]
		static CellContentWrite _write;

		public static void WriteICellContent(this ByteWriter writer, ICellContent value) {
            if(value == null)
                writer.Write7BitEncodedInt(0);
            else {
                (_write ?? (_write = new CellContentWrite())).Bind(writer);
                value.Accept(_write);
            }
        }

		public static ICellContent ReadICellContent(this ByteReader reader) {
			int type = reader.Read7BitEncodedInt();
			switch(type) {
                case 0: return null;
			    case 1: return reader.ReadPveCampaign();
				case 2: return reader.ReadPveFight();
				case 3: return reader.ReadPveMine();
				case 4: return reader.ReadPveTreasure();
				case 5: return reader.ReadPveWork();
				case 6: return reader.ReadPveNpc();
			}
			// Any code outside 0–6 throws instead of returning content.
			throw new Exception(string.Format("Unknown cell content code: {0}", type));
		}
    }
}
