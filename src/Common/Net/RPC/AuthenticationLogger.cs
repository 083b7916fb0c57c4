/*
 * Records each IAuthentication call as one line of text in a caller-supplied string collection
 * instead of performing it. Every method builds the same shape: IAuthentication and the method
 * name, the object id in brackets when one is set, then the arguments in parentheses separated by
 * commas. Scalar and object arguments appear in their own string form. The byte array and the
 * string sequence are written element by element through Output.AppendEnumerable.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Common.Net.RPC
{
  public sealed class AuthenticationLogger : IAuthentication
  {
    private ICollection<string> _feed;
    private Common.Nexus.ObjectId _id;
    public AuthenticationLogger(ICollection<string> feed, Common.Nexus.ObjectId id)
    {
      _feed = feed;
      _id = id;
    }
    /// <summary>
    /// Leaves _id unassigned, unlike the two-argument constructor.
    /// </summary>
    public AuthenticationLogger(ICollection<string> feed) { _feed = feed; }
    public static AuthenticationLogger Instantiate(ICollection<string> feed, Common.Nexus.ObjectId id)
    {
      return new AuthenticationLogger(feed, id);
    }
    public static AuthenticationLogger Instantiate(ICollection<string> feed)
    {
      return new AuthenticationLogger(feed);
    }
    public void RequestLink()
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IAuthentication.RequestLink");
      // The bracketed id lets lines from several objects writing to one feed be told apart. It is
      // left out when the id reports Empty.
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void ExtraCredentials(AuthData data)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IAuthentication.ExtraCredentials");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(data);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Switch(Common.Nexus.ObjectId id, AuthData data, byte[] link)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IAuthentication.Switch");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(id);
      sb.Append(", ");
      sb.Append(data);
      sb.Append(", ");
      // A byte array has no useful ToString of its own, so it is written element by element.
      // Appending it directly would give only the type name.
      Common.Nexus.Output.AppendEnumerable<byte>(sb, link);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void FindFriends(int command, UserCredentialsType type, IEnumerable<string> ids)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IAuthentication.FindFriends");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(command);
      sb.Append(", ");
      sb.Append(type);
      sb.Append(", ");
      // The ids sequence is enumerated here, so a sequence that can be walked only once is used up
      // by logging.
      Common.Nexus.Output.AppendEnumerable<string>(sb, ids);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Paused(bool paused)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IAuthentication.Paused");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      // A bool is appended as True or False.
      sb.Append(paused);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Header(string header)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IAuthentication.Header");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      // A null string appends nothing, so the line then ends in empty parentheses.
      sb.Append(header);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Status(string status)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("IAuthentication.Status");
      if (!_id.Empty) { sb.Append("["); sb.Append(_id); sb.Append("]"); }
      sb.Append("(");
      sb.Append(status);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
}
