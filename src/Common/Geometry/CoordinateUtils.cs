/*
 * Reads and writes one fixed-point coordinate or position by forwarding to the FInt and FVector
 * methods of ByteWriter and ByteReader, so writes and reads must come in the same order.
 */
using Common.Nexus;

namespace Common.Geometry
{
	/// <summary>
	/// Coordinates and positions in their raw fixed-point form.
	/// </summary>
	public static class CoordinateUtils
	{
		public static void WriteCoordinate(ByteWriter writer, FInt value) {
			writer.WriteFInt(value);
		}

		public static FInt ReadCoordinate(ByteReader reader) {
			return reader.ReadFInt();
		}

		public static void WritePosition(ByteWriter writer, FVector value) {
			writer.WriteFVector(value);
		}

		public static FVector ReadPosition(ByteReader reader) {
			return reader.ReadFVector();
		}
	}
}
