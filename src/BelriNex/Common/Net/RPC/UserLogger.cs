/*
 * Implements the user interface by writing each call as one text line into a caller-supplied
 * collection instead of carrying it out. Every method builds the same shape: the interface and
 * method name, an optional bracketed id, then the arguments in parameter order separated by comma
 * and space, and it adds the finished string to the feed. Structs render through their own
 * ToString, dates through Output.AppendDateTime, and arrays or lists through
 * Output.AppendEnumerable.
 */
namespace BelriNex.Common.Net.RPC {
public sealed class UserLogger : IUser, global::Common.Net.IUserBase
{
    /// <summary>
    /// The stored reference is the caller's own collection, so lines appear there as they are
    /// added. It must be non-null before the first call, or Add throws.
    /// </summary>
    private System.Collections.Generic.ICollection<string> _feed;
    /// <summary>
    /// Written after the method name only when not Empty. The feed-only constructor leaves it at
    /// its default value.
    /// </summary>
    private global::Common.Nexus.ObjectId _id;

    public UserLogger(System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
    {
        _feed = feed;
        _id = id;
    }

    public UserLogger(System.Collections.Generic.ICollection<string> feed)
    {
        _feed = feed;
    }

    /// <summary>
    /// Static factory equivalents of the two constructors.
    /// </summary>
    public static UserLogger Instantiate(System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
    {
        return new UserLogger(feed, id);
    }

    public static UserLogger Instantiate(System.Collections.Generic.ICollection<string> feed)
    {
        return new UserLogger(feed);
    }

    #region Common.Net.IUser Members

    /// <summary>
    /// Example: with an id set, EnterChat(3, 1) adds IUser.EnterChat[id](3, 1); with an Empty id it
    /// adds IUser.EnterChat(3, 1).
    /// </summary>
    public void EnterChat(int room, int subroom)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.EnterChat");
        // An Empty id skips the bracket block entirely, so lines from an id-less logger carry no
        // tag.
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(room);
        log.Append(", ");
        log.Append(subroom);
        log.Append(")");
        // The line is added only after it is fully built, so an argument whose formatting throws
        // leaves the feed unchanged.
        _feed.Add(log.ToString());
    }

    public void Mute(global::Common.Nexus.ObjectId victim, System.DateTime expires)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.Mute");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(victim);
        log.Append(", ");
        // The date is written by Output.AppendDateTime, not by StringBuilder.Append, which would
        // fall back to DateTime's current-culture ToString.
        global::Common.Nexus.Output.AppendDateTime(log, expires);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void SendComplaint(int command, global::Common.Nexus.ObjectId victim)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.SendComplaint");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(command);
        log.Append(", ");
        log.Append(victim);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void SetupNotification(global::Common.Net.NotificationData data)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.SetupNotification");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        // StringBuilder.Append(object) calls the notification data's ToString, so the line shows
        // whatever that type renders.
        log.Append(data);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void Purchase(global::Common.Net.UserCredentialsType type, string receipt)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.Purchase");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        // The credentials type is appended through its ToString, whereas UserProxy sends it cast
        // to int.
        log.Append(type);
        log.Append(", ");
        // A null receipt appends nothing and leaves an empty slot, as in IUser.Purchase(type, ).
        log.Append(receipt);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void ScheduleNotification(int id, System.DateTime when, string message)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.ScheduleNotification");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(id);
        log.Append(", ");
        global::Common.Nexus.Output.AppendDateTime(log, when);
        log.Append(", ");
        log.Append(message);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void CancelNotification(int id)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.CancelNotification");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(id);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void SetLastRead(int list, long message)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.SetLastRead");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(list);
        log.Append(", ");
        log.Append(message);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void StartPurchase(global::Common.Net.UserCredentialsType type, string data)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.StartPurchase");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(type);
        log.Append(", ");
        log.Append(data);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void Enter(EnterData data)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.Enter");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        // Rendered by EnterData.ToString, so its arrays appear element by element.
        log.Append(data);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void ConfigItem(int id, uint hash)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.ConfigItem");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(id);
        log.Append(", ");
        log.Append(hash);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void RemoveMail(long id)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.RemoveMail");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(id);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void Attack(CommandHeader header, int logic, long messageId, global::Common.Nexus.ObjectId warVictim, BelriNex.Model.Types.Weapon[] weapons)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.Attack");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        // The header renders through CommandHeader.ToString as {Command: n, Ticks: ...}.
        log.Append(header);
        log.Append(", ");
        log.Append(logic);
        log.Append(", ");
        log.Append(messageId);
        log.Append(", ");
        log.Append(warVictim);
        log.Append(", ");
        // The weapons go through AppendEnumerable so their elements appear instead of the array
        // type name.
        global::Common.Nexus.Output.AppendEnumerable(log, weapons);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void PveAttack(CommandHeader header, int logic, int campaign, int level, bool shipArmy, BelriNex.Model.Types.Weapon[] weapons)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.PveAttack");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(header);
        log.Append(", ");
        log.Append(logic);
        log.Append(", ");
        log.Append(campaign);
        log.Append(", ");
        log.Append(level);
        log.Append(", ");
        // A bool appends as True or False.
        log.Append(shipArmy);
        log.Append(", ");
        global::Common.Nexus.Output.AppendEnumerable(log, weapons);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void CancelAttack(int requestId)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.CancelAttack");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(requestId);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void OldConfigs(System.Collections.Generic.IList<OldConfig> request)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.OldConfigs");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        // Each OldConfig appears through its ToString as {Item, Hash, Sign}.
        global::Common.Nexus.Output.AppendEnumerable(log, request);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void SeenLeagueChange(int league, int leagueIndex)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.SeenLeagueChange");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(league);
        log.Append(", ");
        log.Append(leagueIndex);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void AddGraves(global::Common.Geometry.FVector[] graves)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.AddGraves");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        // Grave positions are listed through AppendEnumerable, each one by its own ToString.
        global::Common.Nexus.Output.AppendEnumerable(log, graves);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void UpdateAchievement(global::BelriNex.Model.Config.AchievementId achievement, long value)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.UpdateAchievement");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        // The achievement id is appended through its ToString, whereas UserProxy sends it cast to
        // int.
        log.Append(achievement);
        log.Append(", ");
        log.Append(value);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    public void StoreFacebookEmail(string deviceId, string email)
    {
        var log = new System.Text.StringBuilder();
        log.Append("IUser.StoreFacebookEmail");
        if (!_id.Empty)
        {
            log.Append("[");
            log.Append(_id);
            log.Append("]");
        }
        log.Append("(");
        log.Append(deviceId);
        log.Append(", ");
        log.Append(email);
        log.Append(")");
        _feed.Add(log.ToString());
    }

    #endregion
}
}
