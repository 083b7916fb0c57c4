/*
 * Default is 0 and is also the default value; the other members are 1 to 3.
 */
namespace BelriNex.Model.Config
{
    public enum ImmediateType
    {
        Default,
        Troops,
        Help,
        ClanReserve
    }
}
