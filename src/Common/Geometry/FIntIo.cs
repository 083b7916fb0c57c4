using Common.Nexus;

namespace Common.Geometry
{
	public static class FIntIo
	{
		/// <summary>
		/// The raw value as a varint.
		/// </summary>
		public static void WriteFInt(this ByteWriter writer, FInt value) {
			writer.Write7BitEncodedInt(value.RawValue);
		}

		public static FInt ReadFInt(this ByteReader reader) {
			return FInt.FromRaw(reader.Read7BitEncodedInt());
		}
	}
}
