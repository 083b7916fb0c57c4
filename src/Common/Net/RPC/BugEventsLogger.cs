/*
 * Records each IBugEvents call as one line of text added to a caller-supplied string collection.
 * Each line names IBugEvents and the method, adds the object id in brackets when one is set, and
 * lists the strings in parentheses. The class also implements IBugReporter, so it can be used
 * wherever that interface is expected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Common.Net.RPC
{
  public sealed class BugEventsLogger : IBugEvents, Common.Nexus.IBugReporter
  {
    private System.Collections.Generic.ICollection<string> _feed;
    private Common.Nexus.ObjectId _id;
    public BugEventsLogger(System.Collections.Generic.ICollection<string> feed, Common.Nexus.ObjectId id)
    {
      _feed = feed;
      _id = id;
    }
    /// <summary>
    /// Leaves _id unassigned, unlike the two-argument constructor.
    /// </summary>
    public BugEventsLogger(System.Collections.Generic.ICollection<string> feed) { _feed = feed; }
    public static BugEventsLogger Instantiate(System.Collections.Generic.ICollection<string> feed, Common.Nexus.ObjectId id)
    {
      return new BugEventsLogger(feed, id);
    }
    public static BugEventsLogger Instantiate(System.Collections.Generic.ICollection<string> feed)
    {
      return new BugEventsLogger(feed);
    }
    public void Report(string message)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IBugEvents.Report");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(message);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void BugReportEx(string message, string extra)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IBugEvents.BugReportEx");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(message);
      sb.Append(", ");
      // The two strings are joined with a comma and a space, so a message that itself contains one
      // cannot be told apart from the extra text in the line.
      sb.Append(extra);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
}
