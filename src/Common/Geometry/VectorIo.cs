/*
 * Writes a Vector as two varints, X then Y, and reads them back in that same order.
 */
using Common.Nexus;

namespace Common.Geometry
{
	public static class VectorIo
	{
		public static void WriteVector(this ByteWriter writer, Vector value) {
			writer.Write7BitEncodedInt(value.X);
			writer.Write7BitEncodedInt(value.Y);
		}

		public static Vector ReadVector(this ByteReader reader) {
			var x = reader.Read7BitEncodedInt();
			return new Vector(x, reader.Read7BitEncodedInt());
		}
	}
}
