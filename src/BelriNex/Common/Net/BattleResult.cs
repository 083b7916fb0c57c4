/*
 * Carries the outcome of a battle: a command header, summary, damage and the defence units used.
 * The two Cancel factories build a result that holds only a header with the given ticks.
 */
namespace BelriNex.Common.Net {
[global::Common.Nexus.Dto]
public struct BattleResult
{
    public CommandHeader Header;
    public global::BelriNex.Model.Types.BattleSummary Summary;
    public global::BelriNex.Model.Types.BattleDamage Damage;
    public global::BelriNex.Model.Types.Weapon[] UsedDefenceUnits;

    /// <summary>
    /// With no ticks, the header's Ticks stays null, so Header.LastTick must not be read on this
    /// result.
    /// </summary>
    public static BattleResult Cancel()
    {
        return BattleResult.Cancel(null);
    }

    public static BattleResult Cancel(System.DateTime[] ticks)
    {
        return new BattleResult() {
            Summary = null,
            Header = new CommandHeader() {
                Ticks = ticks
            },
        };
    }

    public override string ToString()
    {
        return string.Format("{{Header: {0}, Summary: {1}, Damage: {2}, UsedDefenceUnits: {3}}}", Header, Summary, Damage, UsedDefenceUnits);
    }
}
}
