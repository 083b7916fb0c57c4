/*
 * Identifies one special shop offer by its kind plus either a good id or a weapon id, with value
 * equality over all three fields. StringCode and FromString convert to and from a text code such
 * as "Unit:5", and Limit reads the offer's time limit from ShopConfig.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public struct SpecialOffer
    {
        public OfferType Type;
        public string GoodId;
        public int WeaponId;

        /// <summary>
        /// Both Uninited and None count as no offer.
        /// </summary>
        public bool IsNone => Type == OfferType.Uninited || Type == OfferType.None;

        public const int Discount = 70;

        /// <summary>
        /// Every type other than UnitUpgrade, including Gold and Steam, reports Spell.
        /// </summary>
        public WeaponType WeaponType => 
            (Type == OfferType.UnitUpgrade) ? WeaponType.Unit : WeaponType.Spell;

        public string StringCode
        {
            get
            {
                if (Type == OfferType.RealGood) 
                    return GoodId;
                if (Type == OfferType.UnitUpgrade)
                    return "Unit:" + WeaponId;
                if (Type == OfferType.SpellUpgrade)
                    return "Spell:" + WeaponId;
                if (Type == OfferType.Gold)
                    return "Gold";
                if (Type == OfferType.Steam)
                    return "Steam";
                // Thrown for None, Uninited or any other type without a code.
                throw new NullReferenceException($"Unknown Type {Type}");
            }
        }

        public static SpecialOffer FromGood(string goodId)
        {
            return new SpecialOffer {Type = OfferType.RealGood, GoodId = goodId};
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SpecialOffer))
                return false;

            var from = (SpecialOffer) obj;
            return from.Type == Type && from.WeaponId == WeaponId && from.GoodId == GoodId;
        }

        public bool Equals(SpecialOffer other)
        {
            return Type == other.Type && string.Equals(GoodId, other.GoodId) && WeaponId == other.WeaponId;
        }

        /// <summary>
        /// A null argument is never equal.
        /// </summary>
        public bool Equals(SpecialOffer? other)
        {
            return other.HasValue &&
                   Type == other.Value.Type && string.Equals(GoodId, other.Value.GoodId) && WeaponId == other.Value.WeaponId;
        }

        /// <summary>
        /// Mixes Type, GoodId and WeaponId, multiplying by 397 between steps. It covers the same
        /// fields as Equals, so equal offers hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (int) Type;
                hashCode = (hashCode*397);
                hashCode ^= (GoodId == null ? 0 : GoodId.GetHashCode());
                hashCode = (hashCode*397);
                hashCode ^= WeaponId;
                return hashCode;
            }
        }

        /// <summary>
        /// Non-good offers last 30 hours. A good uses its configured Limit, or zero when its id is
        /// not in RealGoods.
        /// </summary>
        public TimeSpan Limit(ShopConfig config)
        {
            if (Type != OfferType.RealGood)
                return TimeSpan.FromHours(30);

            var good = config.FindGood(GoodId);
            return good?.Limit ?? TimeSpan.Zero;
        }

        /// <summary>
        /// Parses a StringCode back into an offer. Shop goods are checked first, so a good id wins
        /// over the fixed codes, and a good not flagged Offer gives null. Empty or unknown codes
        /// give null, and int.Parse throws if the text after Unit: or Spell: is not a number.
        /// </summary>
        public static SpecialOffer? FromString(string id, ShopConfig config)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            var good = config.FindGood(id);
            if (good != null && !good.Value.Offer)
                return null;

            if (good != null)
                return FromGood(good.Value.Id);
            if (id == "Gold")
                return new SpecialOffer { Type = OfferType.Gold };
            if (id == "Steam")
                return new SpecialOffer { Type = OfferType.Steam };
            if (id.StartsWith("Unit:"))
                return new SpecialOffer { Type = OfferType.UnitUpgrade, WeaponId = int.Parse(id.Substring(5)) };
            if (id.StartsWith("Spell:"))
                return new SpecialOffer { Type = OfferType.SpellUpgrade, WeaponId = int.Parse(id.Substring(6)) };
            return null;
        }
    }
}
