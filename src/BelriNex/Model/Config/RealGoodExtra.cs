/*
 * Values run from None 0 to Hq10 at 9; there are no Hq1 to Hq3 members.
 */
namespace BelriNex.Model.Config
{
    public enum RealGoodExtra
    {
        None,
        Builder,
        Builder2,
        Hq4,
        Hq5,
        Hq6,
        Hq7,
        Hq8,
        Hq9,
        Hq10
    }
}
