/*
 * Writes FSize as Width then Height and reads them back in that order; the object initializer
 * evaluates its members top to bottom.
 */
using Common.Nexus;

namespace Common.Geometry
{
	public static class FSizeIo
	{
		public static void WriteFSize(this ByteWriter writer, FSize value) {
			writer.WriteFInt (value.Width);
			writer.WriteFInt (value.Height);
		}
		
		public static FSize ReadFSize(this ByteReader reader) {
			return new FSize {
				Width = reader.ReadFInt (),
				Height = reader.ReadFInt ()
			};
		}
	}
}
