/*
 * Records each IClan call as one line of text in a caller-supplied string collection instead of
 * performing it. Every method builds its text the same way: it writes the interface-qualified
 * method name, adds the bracketed `_id` when that id's `Empty` is false, then lists the arguments
 * in parameter order, separated by ", " and wrapped in parentheses. The finished string is added
 * to `_feed` once, at the end of the call. `_feed` and `_id` are set only at construction, so one
 * instance tags every entry with the same id, or with none.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Common.Net;
using BelriNex.Model.Clan;

namespace BelriNex.Common.Net.RPC
{
    /// <summary>
    /// Implements IClan by formatting each call rather than executing it, so it can be used
    /// wherever an IClan is expected.
    /// </summary>
    public sealed class ClanLogger : IClan
    {
    
    /// <summary>
    /// The collection passed in by the caller is kept as the given reference, not copied, so the
    /// caller sees each entry as soon as it is added; this class only adds to it and never reads or
    /// clears it.
    /// </summary>
    private ICollection<string> _feed;
    /// <summary>
    /// Assigned only by the two-argument constructor; each method checks its `Empty` flag to decide
    /// whether to insert "[id]" after the method name.
    /// </summary>
    private ObjectId _id;

    public ClanLogger(ICollection<string> feed, ObjectId id)
    {
        _feed = feed;
        _id = id;
    }

    /// <summary>
    /// Leaves `_id` at its default value, so entries carry a bracketed id only if that default
    /// value reports `Empty` as false.
    /// </summary>
    public ClanLogger(ICollection<string> feed)
    {
        _feed = feed;
    }

    /// <summary>
    /// Both factory methods only forward to the matching constructor and add no checks of their
    /// own.
    /// </summary>
    public static ClanLogger Instantiate(ICollection<string> feed, ObjectId id)
    {
        return new ClanLogger(feed, id);
    }

    public static ClanLogger Instantiate(ICollection<string> feed)
    {
        return new ClanLogger(feed);
    }
    /// <summary>
    /// With an `Empty` id this produces "IClan.Create(&lt;header&gt;, &lt;options&gt;)", where each
    /// argument is rendered through its own ToString.
    /// </summary>
    public void Create(CommandHeader header, ClanOptions options)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.Create");
        // This same test appears in every method, so all entries from one instance share the same
        // prefix form.
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(header);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(options);
        stringBuilder0.Append(")");
        // Add is called only after the whole string is built, so an exception thrown while an
        // argument is formatted leaves the feed unchanged.
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// The Int32 serial is appended as decimal text, so ChangeOptions(5, o) with an `Empty` id
    /// gives "IClan.ChangeOptions(5, &lt;o&gt;)".
    /// </summary>
    public void ChangeOptions(Int32 serial, ClanOptions options)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.ChangeOptions");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(serial);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(options);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// A null `reason` goes to StringBuilder.Append(string), which adds nothing, so the entry ends
    /// in ", )".
    /// </summary>
    public void Dismiss(Int32 serial, ObjectId user, String reason)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.Dismiss");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(serial);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(user);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(reason);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// The message is copied verbatim and commas or parentheses inside it are not escaped, so
    /// splitting an entry on ", " can misplace argument boundaries.
    /// </summary>
    public void Invite(Int32 serial, ObjectId user, String message)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.Invite");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(serial);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(user);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(message);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// The Int64 invitation is appended through the long overload as plain decimal text, with no
    /// suffix.
    /// </summary>
    public void Join(CommandHeader header, ObjectId clan, Int64 invitation)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.Join");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(header);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(clan);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(invitation);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// Two arguments give one separator: RejectInvite(3, 900) becomes "IClan.RejectInvite(3, 900)"
    /// when the id is `Empty`.
    /// </summary>
    public void RejectInvite(Int32 serial, Int64 invitation)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.RejectInvite");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(serial);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(invitation);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// The rank goes through Append(object), so the enum's ToString decides the text: normally the
    /// member name, and the number for a value that matches no member.
    /// </summary>
    public void ChangeRank(Int32 serial, ObjectId victim, ClanRank rank)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.ChangeRank");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(serial);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(victim);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(rank);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// Booleans render as "True" or "False", so AnswerJoin(7, 42, true) with an `Empty` id gives
    /// "IClan.AnswerJoin(7, 42, True)".
    /// </summary>
    public void AnswerJoin(Int32 serial, Int64 request, Boolean accept)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.AnswerJoin");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(serial);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(request);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(accept);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// A single argument means no separator is written between the parentheses.
    /// </summary>
    public void ChatMessage(String message)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.ChatMessage");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(message);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// The arguments appear in parameter order, message first and battle id second.
    /// </summary>
    public void ChatReplay(String message, ObjectId battleId)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.ChatReplay");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(message);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(battleId);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// The `immediate` flag is logged as "True" or "False" after the free text.
    /// </summary>
    public void RequestHelp(CommandHeader header, String text, Boolean immediate)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.RequestHelp");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(header);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(text);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(immediate);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// Four arguments give three ", " separators, written in parameter order.
    /// </summary>
    public void SendHelp(CommandHeader header, Int64 message, Int32 descriptionId, Boolean paid)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.SendHelp");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(header);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(message);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(descriptionId);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(paid);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// The header comes first and then the Int32 description id as decimal text.
    /// </summary>
    public void Unlock(CommandHeader header, Int32 descriptionId)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.Unlock");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(header);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(descriptionId);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// Like Invite, the message text is written as given; a null message leaves nothing between ",
    /// " and ")".
    /// </summary>
    public void MailMessage(Int32 serial, String message)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.MailMessage");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(serial);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(message);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// With no arguments the entry is just the name, optional bracketed id, and "()", for example
    /// "IClan.ResetReserve()".
    /// </summary>
    public void ResetReserve()
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.ResetReserve");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// The Int64 priorities value is logged as one decimal number.
    /// </summary>
    public void ChangeReservePriorities(Int64 priorities)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.ChangeReservePriorities");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(priorities);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }

    /// <summary>
    /// The Int64 message argument is logged as a number, even though its name suggests text.
    /// </summary>
    public void TakeGift(Int32 serial, Int64 message)
    {
        System.Text.StringBuilder stringBuilder0 = new System.Text.StringBuilder();
        stringBuilder0.Append("IClan.TakeGift");
        if (!_id.Empty)
        {
            stringBuilder0.Append("[");
            stringBuilder0.Append(_id);
            stringBuilder0.Append("]");
        }
        stringBuilder0.Append("(");
        stringBuilder0.Append(serial);
        stringBuilder0.Append(", ");
        stringBuilder0.Append(message);
        stringBuilder0.Append(")");
        _feed.Add(stringBuilder0.ToString());
    }
    }
}
