/*
 * Binary serialization for Offers: a version number of 1, then the current offer, its end time and
 * both history lists. The reader must consume fields in exactly the same order. Debug and the
 * modified-blocks reference are not stored.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.User
{
	public static class OffersIo
	{
		public static void WriteOffers(this ByteWriter writer, Offers value)
		{
			writer.Write7BitEncodedInt(1);
			writer.WriteSpecialOffer(value.CurrentOffer);
			writer.WriteDateTime(value.OfferEnd);
			writer.WriteList(value.PreviousOffers, ByteWriterUtils.WriteString);
			writer.WriteList(value.PreviousOfferResults, ByteWriterUtils.WriteBool);
		}

		public static void ReadOffers(this ByteReader reader, Offers result)
		{
			// The version value is read only to advance past it; it is never checked.
			reader.Read7BitEncodedInt();
			result.CurrentOffer = reader.ReadSpecialOffer();
			result.OfferEnd = reader.ReadDateTime();
			reader.ReadList(result.PreviousOffers, ByteReaderUtils.ReadString);
			reader.ReadList(result.PreviousOfferResults, ByteReaderUtils.ReadBool);
		}

		/// <summary>
		/// Both object conversions throw NotSupportedException, so only the binary form is
		/// available.
		/// </summary>
		public static object RenderOffers(this Offers value)
		{
			throw new NotSupportedException();
		}

		public static Offers ParseOffers(this object obj)
		{
			throw new NotSupportedException();
		}
	}
}
