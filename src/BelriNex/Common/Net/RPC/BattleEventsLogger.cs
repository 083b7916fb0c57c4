/*
 * Records each IBattleEvents call as a single line of text added to a caller-supplied string
 * collection, rather than acting on the call. Each line is IBattleEvents and the method name, then
 * the object id in brackets when one is set, then the arguments in call order inside parentheses.
 * The arguments are separated by commas and written in their own string form.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelriNex.Common.Net.RPC
{
  public sealed class BattleEventsLogger : IBattleEvents
  {
    private System.Collections.Generic.ICollection<string> _feed;
    private global::Common.Nexus.ObjectId _id;
    public BattleEventsLogger(System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
    {
      _feed = feed;
      _id = id;
    }
    /// <summary>
    /// Leaves _id unassigned, unlike the two-argument constructor.
    /// </summary>
    public BattleEventsLogger(System.Collections.Generic.ICollection<string> feed) { _feed = feed; }
    public static BattleEventsLogger Instantiate(System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
    {
      return new BattleEventsLogger(feed, id);
    }
    public static BattleEventsLogger Instantiate(System.Collections.Generic.ICollection<string> feed)
    {
      return new BattleEventsLogger(feed);
    }
    public void Victim(int requestId, global::Common.Nexus.ObjectId id, uint hash, BelriNex.Model.Battle.Attacker attacker, BelriNex.Model.Config.Defender defender, BelriNex.Model.Clan.ClanInfo defenderClan, int campaign, int level)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IBattleEvents.Victim");
      // The bracketed id sits right after the method name, so lines from different objects writing
      // to one feed can be told apart. It is left out when the id reports Empty.
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(requestId);
      sb.Append(", ");
      sb.Append(id);
      sb.Append(", ");
      sb.Append(hash);
      sb.Append(", ");
      sb.Append(attacker);
      sb.Append(", ");
      sb.Append(defender);
      sb.Append(", ");
      sb.Append(defenderClan);
      sb.Append(", ");
      sb.Append(campaign);
      sb.Append(", ");
      sb.Append(level);
      sb.Append(")");
      // The line is added only once the whole text is built, so the feed never holds a partial
      // entry.
      _feed.Add(sb.ToString());
    }
    public void AttackFailed(int requestId, BelriNex.Model.Types.AttackResult result)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IBattleEvents.AttackFailed");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(requestId);
      sb.Append(", ");
      // The enum is appended through its ToString, so a defined member appears by name and an
      // undefined value appears as its number.
      sb.Append(result);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
}
