/*
 * Binary encoding of SpecialOffer: a leading 1, then Type, GoodId and WeaponId. Reading discards
 * the leading number and takes the fields in that same order, so both sides must change together.
 * The render and parse conversions only throw NotSupportedException.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public static class SpecialOfferIo
    {
        public static void WriteSpecialOffer(this ByteWriter writer, SpecialOffer value)
        {
            writer.Write7BitEncodedInt(1);
            writer.Write7BitEncodedInt((int) value.Type); writer.WriteString(value.GoodId); writer.Write7BitEncodedInt(value.WeaponId);
        }

        public static SpecialOffer ReadSpecialOffer(this ByteReader reader)
        {
            // The leading value is read and ignored.
            reader.Read7BitEncodedInt();
            var specialOffer = new SpecialOffer { Type = (OfferType) reader.Read7BitEncodedInt(), GoodId = reader.ReadString(), WeaponId = reader.Read7BitEncodedInt() };
            return specialOffer;
        }
        
        public static object RenderSpecialOffer(this SpecialOffer value)
        {           
            throw new System.NotSupportedException(); 
        }
        
        public static SpecialOffer ParseSpecialOffer(this object obj)
        {            
            throw new System.NotSupportedException(); 
        }
    }
}
