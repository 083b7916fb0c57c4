/*
 * Converts FVector to and from a byte stream as X then Y, and to and from a dictionary holding the
 * raw integer values under the keys x and y.
 */
using System;
using Common.Nexus;
using System.Collections.Generic;


namespace Common.Geometry
{
	public static class FVectorIo
	{
		public static void WriteFVector(this ByteWriter writer, FVector value) {
			writer.WriteFInt (value.X);
			writer.WriteFInt (value.Y);
		}
		
		public static FVector ReadFVector(this ByteReader reader) {
			var x = reader.ReadFInt ();
			var y = reader.ReadFInt ();
			return new FVector (x, y);
		}
		
		public static object RenderFVector(this FVector vector) {
			var bs = new Dictionary<string, object>();
			bs["x"] = vector.X.RawValue;
			bs["y"] = vector.Y.RawValue;
			return bs;
		}

		/// <summary>
		/// Convert.ToInt32 accepts any convertible numeric type stored in the dictionary. obj must
		/// implement IDictionary&lt;string, object&gt;, or the cast throws.
		/// </summary>
		public static FVector ParseFVector(this object obj) {
			var dict = (IDictionary<string, object>) obj;
			var x = FInt.FromRaw (Convert.ToInt32 (dict["x"]));
			var y = FInt.FromRaw (Convert.ToInt32 (dict["y"]));
			return new FVector (x, y);
		}
	}
}
