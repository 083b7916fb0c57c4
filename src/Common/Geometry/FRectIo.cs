/*
 * Serializes an FRect as four FInts in the order X1, Y1, X2, Y2 and reads them back in that same
 * order, so the two methods must change together.
 */
using Common.Nexus;

namespace Common.Geometry
{
	public static class FRectIo
	{
		public static void WriteFRect(this ByteWriter writer, FRect value) {
			writer.WriteFInt (value.X1);
			writer.WriteFInt (value.Y1);
			writer.WriteFInt (value.X2);
			writer.WriteFInt (value.Y2);
		}
		
		public static FRect ReadFRect(this ByteReader reader) {
			var x1 = reader.ReadFInt ();
			var y1 = reader.ReadFInt ();
			var x2 = reader.ReadFInt ();
			var y2 = reader.ReadFInt ();
			return FRect.FromCorners (x1, y1, x2, y2);
		}
	}
}
