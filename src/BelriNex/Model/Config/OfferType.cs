/*
 * None is 0 and Uninited is 1, so an unset OfferType reads as None, not Uninited.
 */
namespace BelriNex.Model.Config
{
    public enum OfferType
    {
        None,
        Uninited,
        RealGood,
        Gold,
        Steam,
        UnitUpgrade,
        SpellUpgrade
    }
}
