/*
 * Pairs a config item id with its hash and sign; OldConfigs sends these as a list.
 */
namespace BelriNex.Common.Net {
public struct OldConfig
{
    public global::BelriNex.Model.Config.ConfigItemId Item;
    public uint Hash;
    public uint Sign;

    public override string ToString()
    {
        return string.Format("{{Item: {0}, Hash: {1}, Sign: {2}}}", Item, Hash, Sign);
    }
}
}
