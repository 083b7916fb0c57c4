/*
 * Records each IBattle call as one line of text in a caller-supplied string collection instead of
 * acting on it. A line holds IBattle and the method name, the object id in brackets when one is
 * set, and the arguments in parentheses. Start has no arguments, while Actions and Finish each
 * show the string form of their single argument.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelriNex.Common.Net.RPC
{
  public sealed class BattleLogger : IBattle
  {
    private System.Collections.Generic.ICollection<string> _feed;
    private global::Common.Nexus.ObjectId _id;
    public BattleLogger(System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
    {
      _feed = feed;
      _id = id;
    }
    /// <summary>
    /// Leaves _id unassigned, unlike the two-argument constructor.
    /// </summary>
    public BattleLogger(System.Collections.Generic.ICollection<string> feed) { _feed = feed; }
    public static BattleLogger Instantiate(System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
    {
      return new BattleLogger(feed, id);
    }
    public static BattleLogger Instantiate(System.Collections.Generic.ICollection<string> feed)
    {
      return new BattleLogger(feed);
    }
    public void Start()
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IBattle.Start");
      // The bracket is left out when the id reports Empty, so lines from an object without an id
      // carry only the method name.
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Actions(global::Common.Nexus.ByteView data)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IBattle.Actions");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      // The byte view is appended through its own string form, so what the line shows depends on
      // ByteView's ToString.
      sb.Append(data);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Finish(BattleResult data)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IBattle.Finish");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(data);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
}
