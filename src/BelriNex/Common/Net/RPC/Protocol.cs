/*
 * Defines three implementations each for the IDebug and IEditor interfaces: a tee, a logger and a
 * proxy. A tee forwards every call to two other implementations in turn. A logger turns each call
 * into one text line in a caller-supplied string collection. A proxy serializes each call into a
 * byte writer and hands it to an IVoidInvoker along with a target ObjectId. Because all three
 * share one interface, they can be stacked, for example a tee holding a logger and a proxy, so one
 * call is both recorded and sent. DebugIo only supplies the element writer that
 * DebugProxy.SkipTime needs for its DateTime array.
 */
namespace BelriNex.Common.Net.RPC
{
    /// <summary>
    /// Holds one static method shaped as (ByteWriter, DateTime) so it can be passed as a method
    /// group to ByteWriter.WriteArray in DebugProxy.SkipTime. It forwards to
    /// ByteWriterUtils.WriteDateTime, so each element of the ticks array is encoded exactly like
    /// the separate now argument written after it.
    /// </summary>
    public sealed class DebugIo
    {
        public static void WriteDateTime(global::Common.Nexus.ByteWriter data, global::System.DateTime value)
        {
            global::Common.Nexus.ByteWriterUtils.WriteDateTime(data, value);
        }
    }

    /// <summary>
    /// Fans each IDebug call out to two IDebug instances, always _pipe1 first and then _pipe2, with
    /// the same arguments. A tee is itself an IDebug, so tees nest to reach more than two targets:
    /// Instantiate(a, Instantiate(b, c)) calls a, then b, then c. Nothing catches exceptions, so if
    /// _pipe1 throws, _pipe2 is not called for that call. Nothing checks for null either, so a null
    /// pipe fails only when a method is first invoked, not at construction.
    /// </summary>
    public sealed class DebugTee : IDebug
    {
        /// <summary>
        /// Builds a tee exactly as the constructor does. The argument order fixes the call order
        /// for the tee's whole lifetime.
        /// </summary>
        public static DebugTee Instantiate(IDebug pipe1, IDebug pipe2)
        {
            return new DebugTee(pipe1, pipe2);
        }

        /// <summary>
        /// Both pipes are assigned only in the constructor and never reassigned here, so the
        /// forwarding order cannot change after creation.
        /// </summary>
        private IDebug _pipe1;
        private IDebug _pipe2;

        public DebugTee(IDebug pipe1, IDebug pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        /// <summary>
        /// With a logger as _pipe1 and a proxy as _pipe2, the call is recorded before it is sent,
        /// and the record stays even if the send then throws.
        /// </summary>
        public void AttackMe(bool resetShield)
        {
            _pipe1.AttackMe(resetShield);
            _pipe2.AttackMe(resetShield);
        }

        public void Reset(bool hide)
        {
            _pipe1.Reset(hide);
            _pipe2.Reset(hide);
        }

        public void SetRating(int rating)
        {
            _pipe1.SetRating(rating);
            _pipe2.SetRating(rating);
        }

        public void ResetStatistics()
        {
            _pipe1.ResetStatistics();
            _pipe2.ResetStatistics();
        }

        public void ResetAchievements()
        {
            _pipe1.ResetAchievements();
            _pipe2.ResetAchievements();
        }

        public void ResetClanWarAttacks()
        {
            _pipe1.ResetClanWarAttacks();
            _pipe2.ResetClanWarAttacks();
        }

        /// <summary>
        /// The enum value is passed through unchanged. Each pipe decides for itself how to render
        /// or encode it.
        /// </summary>
        public void AddAchievement(global::BelriNex.Model.Config.AchievementId achievementId, int value)
        {
            _pipe1.AddAchievement(achievementId, value);
            _pipe2.AddAchievement(achievementId, value);
        }

        public void ResetAchievement(global::BelriNex.Model.Config.AchievementId achievementId)
        {
            _pipe1.ResetAchievement(achievementId);
            _pipe2.ResetAchievement(achievementId);
        }

        public void SpawnGraves(int count)
        {
            _pipe1.SpawnGraves(count);
            _pipe2.SpawnGraves(count);
        }

        public void DisarmTraps()
        {
            _pipe1.DisarmTraps();
            _pipe2.DisarmTraps();
        }

        public void AddClanUnits(int description, int level, int count)
        {
            _pipe1.AddClanUnits(description, level, count);
            _pipe2.AddClanUnits(description, level, count);
        }

        public void ChangeLevel(int index, int level)
        {
            _pipe1.ChangeLevel(index, level);
            _pipe2.ChangeLevel(index, level);
        }

        public void AddResource(global::BelriNex.Model.Types.ResourceId res, int count)
        {
            _pipe1.AddResource(res, count);
            _pipe2.AddResource(res, count);
        }

        public void LoadHold(global::BelriNex.Model.Types.ResourceId resource, int count)
        {
            _pipe1.LoadHold(resource, count);
            _pipe2.LoadHold(resource, count);
        }

        public void RevealMap()
        {
            _pipe1.RevealMap();
            _pipe2.RevealMap();
        }

        public void ResetMap()
        {
            _pipe1.ResetMap();
            _pipe2.ResetMap();
        }

        public void ResetCampaigns()
        {
            _pipe1.ResetCampaigns();
            _pipe2.ResetCampaigns();
        }

        public void ResetQuest(int id)
        {
            _pipe1.ResetQuest(id);
            _pipe2.ResetQuest(id);
        }

        public void ResetQuests(bool keepTutorial)
        {
            _pipe1.ResetQuests(keepTutorial);
            _pipe2.ResetQuests(keepTutorial);
        }

        public void TakeQuest(int id)
        {
            _pipe1.TakeQuest(id);
            _pipe2.TakeQuest(id);
        }

        public void CompleteQuest(int id)
        {
            _pipe1.CompleteQuest(id);
            _pipe2.CompleteQuest(id);
        }

        /// <summary>
        /// Spawn hands the same point and monster values to both pipes. Neither pipe's handling is
        /// visible to the other.
        /// </summary>
        public void Spawn(global::Common.Geometry.Vector point, int monster)
        {
            _pipe1.Spawn(point, monster);
            _pipe2.Spawn(point, monster);
        }

        /// <summary>
        /// Both pipes receive the same string references. Strings are immutable, so neither pipe
        /// can alter what the other sees.
        /// </summary>
        public void Payment(global::Common.Net.UserCredentialsType type, string orderId, string itemId)
        {
            _pipe1.Payment(type, orderId, itemId);
            _pipe2.Payment(type, orderId, itemId);
        }

        /// <summary>
        /// Both pipes receive the same ticks array reference. If _pipe1 changes its elements,
        /// _pipe2 sees the changed values.
        /// </summary>
        public void SkipTime(global::System.TimeSpan time, global::System.DateTime[] ticks, global::System.DateTime now)
        {
            _pipe1.SkipTime(time, ticks, now);
            _pipe2.SkipTime(time, ticks, now);
        }
    }

    /// <summary>
    /// Records IDebug calls as text and does nothing else: it neither forwards nor executes them.
    /// Each call adds exactly one string to _feed, shaped as "IDebug.Name[id](arg1, arg2)". The
    /// bracketed id appears only when _id is not Empty, and arguments are separated by ", ".
    /// Arguments are rendered with StringBuilder.Append, so each type's own text form shows up in
    /// the line.
    /// </summary>
    public sealed class DebugLogger : IDebug
    {
        /// <summary>
        /// Produces a logger whose lines carry the given id in brackets, unless that id reports
        /// Empty.
        /// </summary>
        public static DebugLogger Instantiate(global::System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
        {
            return new DebugLogger(feed, id);
        }

        /// <summary>
        /// Produces a logger with no explicit id; _id keeps its default value.
        /// </summary>
        public static DebugLogger Instantiate(global::System.Collections.Generic.ICollection<string> feed)
        {
            return new DebugLogger(feed);
        }

        /// <summary>
        /// Supplied and owned by the caller. The logger only adds to it and never reads, clears or
        /// trims it, so it grows by one entry per call. A read-only collection makes Add throw
        /// NotSupportedException.
        /// </summary>
        private global::System.Collections.Generic.ICollection<string> _feed;
        /// <summary>
        /// Used only to tag log lines. With the one-argument constructor it is left at the default
        /// ObjectId, and its Empty property decides whether any tag is printed.
        /// </summary>
        private global::Common.Nexus.ObjectId _id;

        public DebugLogger(global::System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        /// <summary>
        /// Leaves _id unassigned. Whether lines then omit the bracketed segment depends on what
        /// ObjectId.Empty reports for the default value.
        /// </summary>
        public DebugLogger(global::System.Collections.Generic.ICollection<string> feed)
        {
            _feed = feed;
        }

        /// <summary>
        /// StringBuilder.Append(bool) writes "True" or "False". For example, AttackMe(true) with an
        /// Empty id yields "IDebug.AttackMe(True)".
        /// </summary>
        public void AttackMe(bool resetShield)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.AttackMe");
            // This check appears in every logger method. It keeps the "[id]" segment out of lines
            // when the logger has no object to name.
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(resetShield);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// Reset(false) on a logger whose id is not Empty gives "IDebug.Reset[" + the id's text +
        /// "](False)".
        /// </summary>
        public void Reset(bool hide)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.Reset");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(hide);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// The int is written in current-culture decimal form. SetRating(1500) gives
        /// "IDebug.SetRating(1500)", and negative ratings keep their minus sign.
        /// </summary>
        public void SetRating(int rating)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.SetRating");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(rating);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// Methods without arguments still append "(" and ")", so the output reads
        /// "IDebug.ResetStatistics()". Lines keep one shape whatever the argument count.
        /// </summary>
        public void ResetStatistics()
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.ResetStatistics");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void ResetAchievements()
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.ResetAchievements");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void ResetClanWarAttacks()
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.ResetClanWarAttacks");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// AchievementId goes through Append(object) and therefore through the enum's ToString. A
        /// defined value prints its member name; an undefined one prints its number.
        /// </summary>
        public void AddAchievement(global::BelriNex.Model.Config.AchievementId achievementId, int value)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.AddAchievement");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(achievementId);
            sb.Append(", ");
            sb.Append(value);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void ResetAchievement(global::BelriNex.Model.Config.AchievementId achievementId)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.ResetAchievement");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(achievementId);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// SpawnGraves logs the count exactly as given, so zero or negative counts show up
        /// unchanged in the line.
        /// </summary>
        public void SpawnGraves(int count)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.SpawnGraves");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(count);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void DisarmTraps()
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.DisarmTraps");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// Three ints, separated by ", ". AddClanUnits(5, 2, 10) gives "IDebug.AddClanUnits(5, 2,
        /// 10)".
        /// </summary>
        public void AddClanUnits(int description, int level, int count)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.AddClanUnits");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(description);
            sb.Append(", ");
            sb.Append(level);
            sb.Append(", ");
            sb.Append(count);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void ChangeLevel(int index, int level)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.ChangeLevel");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(index);
            sb.Append(", ");
            sb.Append(level);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// ResourceId prints through the enum's ToString, so the line shows the resource name
        /// followed by the raw count.
        /// </summary>
        public void AddResource(global::BelriNex.Model.Types.ResourceId res, int count)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.AddResource");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(res);
            sb.Append(", ");
            sb.Append(count);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void LoadHold(global::BelriNex.Model.Types.ResourceId resource, int count)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.LoadHold");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(resource);
            sb.Append(", ");
            sb.Append(count);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void RevealMap()
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.RevealMap");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void ResetMap()
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.ResetMap");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void ResetCampaigns()
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.ResetCampaigns");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void ResetQuest(int id)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.ResetQuest");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(id);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// The flag prints as True or False, matching the bool format in AttackMe and Reset.
        /// </summary>
        public void ResetQuests(bool keepTutorial)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.ResetQuests");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(keepTutorial);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void TakeQuest(int id)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.TakeQuest");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(id);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void CompleteQuest(int id)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.CompleteQuest");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(id);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// The point is rendered by Vector's own ToString, so its format here is whatever that type
        /// produces.
        /// </summary>
        public void Spawn(global::Common.Geometry.Vector point, int monster)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.Spawn");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(point);
            sb.Append(", ");
            sb.Append(monster);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// Strings are appended as they are, without quotes or escaping, and Append ignores a null
        /// string. Payment(t, null, "x") therefore prints an empty slot between the commas. An
        /// orderId that contains ", " reads like an extra argument.
        /// </summary>
        public void Payment(global::Common.Net.UserCredentialsType type, string orderId, string itemId)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.Payment");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(type);
            sb.Append(", ");
            sb.Append(orderId);
            sb.Append(", ");
            sb.Append(itemId);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// TimeSpan uses its default ToString, so 90 minutes prints as "01:30:00". The array and
        /// the final DateTime go through the Output helpers instead of Append, so they are
        /// formatted by those helpers rather than by default ToString.
        /// </summary>
        public void SkipTime(global::System.TimeSpan time, global::System.DateTime[] ticks, global::System.DateTime now)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IDebug.SkipTime");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(time);
            sb.Append(", ");
            // Appending the array directly would print only its type name, so the helper is used
            // to write the elements.
            global::Common.Nexus.Output.AppendEnumerable(sb, ticks);
            sb.Append(", ");
            global::Common.Nexus.Output.AppendDateTime(sb, now);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
    }

    /// <summary>
    /// Turns each IDebug call into a serialized message and sends it through _invoker, addressed to
    /// _id. Every message begins with the method's ordinal, 1 to 24 in declaration order, followed
    /// by a fixed 32-bit constant specific to that method. The arguments follow in parameter order.
    /// Every call passes (ushort)24 as the first Invoke argument. The proxy returns as soon as
    /// Invoke returns and has no result to hand back.
    /// </summary>
    public sealed class DebugProxy : IDebug
    {
        /// <summary>
        /// Returns a proxy bound to one invoker and one target id, the same as calling the
        /// constructor.
        /// </summary>
        public static DebugProxy Instantiate(global::Common.Net.IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
        {
            return new DebugProxy(invoker, id);
        }

        /// <summary>
        /// Both fields are fixed at construction, so every call from this instance goes through the
        /// same invoker to the same object id.
        /// </summary>
        private global::Common.Net.IVoidInvoker _invoker;
        private global::Common.Nexus.ObjectId _id;

        public DebugProxy(global::Common.Net.IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
        {
            _invoker = invoker;
            _id = id;
        }

        /// <summary>
        /// AttackMe message layout: ordinal 1, its 32-bit constant, then resetShield as a bool. The
        /// field order here is the byte order on the wire, so reordering these writes changes what
        /// the receiver gets.
        /// </summary>
        public void AttackMe(bool resetShield)
        {
            // The writer comes from ThisThread.Writer(). This method neither creates nor releases
            // it; it only fills it and passes it to Invoke.
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            // The ordinal is written with the 7-bit variable-length scheme. In the usual form of
            // that scheme, every ordinal here, up to 24, takes one byte.
            data.Write7BitEncodedInt(1);
            // This constant differs for each method and is written at full 32-bit width, not 7-bit
            // encoded. It must stay paired with ordinal 1 for the message to stay as it is now.
            data.WriteUInt32(1994325186);
            data.WriteBool(resetShield);
            // Every DebugProxy method passes (ushort)24 here; EditorProxy passes 21.
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void Reset(bool hide)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            // Ordinal 2 with its own constant. Like AttackMe, the only argument is a single bool.
            data.Write7BitEncodedInt(2);
            data.WriteUInt32(1349499776);
            data.WriteBool(hide);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void SetRating(int rating)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(3);
            data.WriteUInt32(141959674);
            // The rating is 7-bit encoded like the ordinal, so small values take fewer bytes than
            // a fixed 4-byte int would.
            data.Write7BitEncodedInt(rating);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void ResetStatistics()
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(4);
            // Parameterless methods send only the ordinal and the constant, with no argument bytes
            // after them.
            data.WriteUInt32(3227311099);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void ResetAchievements()
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(5);
            data.WriteUInt32(1959929832);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void ResetClanWarAttacks()
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(6);
            data.WriteUInt32(3355685987);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void AddAchievement(global::BelriNex.Model.Config.AchievementId achievementId, int value)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(7);
            data.WriteUInt32(3990458868);
            // The enum is cast to int before writing. Renumbering AchievementId members therefore
            // changes the bytes sent for the same logical achievement.
            data.Write7BitEncodedInt((int)achievementId);
            // value is written after achievementId, matching the parameter order.
            data.Write7BitEncodedInt(value);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void ResetAchievement(global::BelriNex.Model.Config.AchievementId achievementId)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(8);
            data.WriteUInt32(328711442);
            // Same enum-to-int encoding as AddAchievement, but without a value field after it.
            data.Write7BitEncodedInt((int)achievementId);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void SpawnGraves(int count)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(9);
            data.WriteUInt32(2428883539);
            // The count is sent as given. No range check happens here, so zero or negative values
            // reach the invoker unchanged.
            data.Write7BitEncodedInt(count);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void DisarmTraps()
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(10);
            data.WriteUInt32(753941463);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void AddClanUnits(int description, int level, int count)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(11);
            data.WriteUInt32(2358758310);
            // The three ints are written in parameter order: description, level, count. Swapping
            // any two gives a message of the same size with different meaning.
            data.Write7BitEncodedInt(description);
            data.Write7BitEncodedInt(level);
            data.Write7BitEncodedInt(count);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void ChangeLevel(int index, int level)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(12);
            // The same constant appears in EditorProxy.ChangeLevel, although the ordinals differ
            // there (12 here, 1 there).
            data.WriteUInt32(3874635436);
            data.Write7BitEncodedInt(index);
            data.Write7BitEncodedInt(level);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void AddResource(global::BelriNex.Model.Types.ResourceId res, int count)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(13);
            data.WriteUInt32(2282687296);
            // ResourceId goes out as its integer value, the same as in LoadHold below.
            data.Write7BitEncodedInt((int)res);
            data.Write7BitEncodedInt(count);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void LoadHold(global::BelriNex.Model.Types.ResourceId resource, int count)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(14);
            data.WriteUInt32(2345393016);
            data.Write7BitEncodedInt((int)resource);
            data.Write7BitEncodedInt(count);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void RevealMap()
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(15);
            data.WriteUInt32(481052158);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void ResetMap()
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(16);
            data.WriteUInt32(4052307008);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void ResetCampaigns()
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(17);
            data.WriteUInt32(2002717215);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void ResetQuest(int id)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(18);
            data.WriteUInt32(4104931119);
            data.Write7BitEncodedInt(id);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void ResetQuests(bool keepTutorial)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(19);
            data.WriteUInt32(75476242);
            // keepTutorial uses the same bool writer as AttackMe and Reset.
            data.WriteBool(keepTutorial);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void TakeQuest(int id)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(20);
            data.WriteUInt32(2382549470);
            data.Write7BitEncodedInt(id);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void CompleteQuest(int id)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(21);
            data.WriteUInt32(1376509534);
            data.Write7BitEncodedInt(id);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void Spawn(global::Common.Geometry.Vector point, int monster)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(22);
            data.WriteUInt32(1395412300);
            // The point's encoding is left to VectorIo.WriteVector. The monster number follows it
            // as a 7-bit int.
            global::Common.Geometry.VectorIo.WriteVector(data, point);
            data.Write7BitEncodedInt(monster);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void Payment(global::Common.Net.UserCredentialsType type, string orderId, string itemId)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(23);
            data.WriteUInt32(132443076);
            // The credential type goes out as its integer value. The two strings follow with
            // WriteString, orderId first.
            data.Write7BitEncodedInt((int)type);
            data.WriteString(orderId);
            data.WriteString(itemId);
            _invoker.Invoke((ushort)24, _id, data);
        }

        public void SkipTime(global::System.TimeSpan time, global::System.DateTime[] ticks, global::System.DateTime now)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            // Ordinal 24 is the last in this set and happens to equal the value passed to Invoke
            // below.
            data.Write7BitEncodedInt(24);
            data.WriteUInt32(730923181);
            // Three fields in parameter order: the span, the array with each element written by
            // DebugIo.WriteDateTime, then now in the same DateTime encoding as the elements.
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, time);
            data.WriteArray(ticks, global::BelriNex.Common.Net.RPC.DebugIo.WriteDateTime);
            global::Common.Nexus.ByteWriterUtils.WriteDateTime(data, now);
            _invoker.Invoke((ushort)24, _id, data);
        }
    }

    public sealed class EditorIo
    {
    }

    /// <summary>
    /// Forwards each IEditor call to _pipe1 and then _pipe2 with identical arguments, in the same
    /// way as DebugTee. An exception from _pipe1 stops the call before it reaches _pipe2.
    /// </summary>
    public sealed class EditorTee : IEditor
    {
        /// <summary>
        /// Creates the tee; the argument order sets the forwarding order.
        /// </summary>
        public static EditorTee Instantiate(IEditor pipe1, IEditor pipe2)
        {
            return new EditorTee(pipe1, pipe2);
        }

        /// <summary>
        /// Both are set only in the constructor and never reassigned here.
        /// </summary>
        private IEditor _pipe1;
        private IEditor _pipe2;

        public EditorTee(IEditor pipe1, IEditor pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        public void ChangeLevel(int index, int level)
        {
            _pipe1.ChangeLevel(index, level);
            _pipe2.ChangeLevel(index, level);
        }

        /// <summary>
        /// The WeaponType value is passed unchanged; each pipe chooses how to render or encode it.
        /// </summary>
        public void ChangeUnitLevel(global::BelriNex.Model.Types.WeaponType type, int id, int level)
        {
            _pipe1.ChangeUnitLevel(type, id, level);
            _pipe2.ChangeUnitLevel(type, id, level);
        }

        /// <summary>
        /// Both pipes receive the same id, position and rotation, in that order.
        /// </summary>
        public void AddObstacle(int id, global::Common.Geometry.FVector position, global::Common.Geometry.Rotation rotation)
        {
            _pipe1.AddObstacle(id, position, rotation);
            _pipe2.AddObstacle(id, position, rotation);
        }

        public void MoveObstacle(int index, global::Common.Geometry.FVector position, global::Common.Geometry.Rotation rotation)
        {
            _pipe1.MoveObstacle(index, position, rotation);
            _pipe2.MoveObstacle(index, position, rotation);
        }

        /// <summary>
        /// The same ByteView value goes to both pipes, so both read the same bytes it refers to.
        /// </summary>
        public void Upload(global::Common.Nexus.ByteView data)
        {
            _pipe1.Upload(data);
            _pipe2.Upload(data);
        }
    }

    /// <summary>
    /// Records IEditor calls as one line each in _feed, shaped as "IEditor.Name[id](args)", in the
    /// same way as DebugLogger. It neither sends nor applies the calls.
    /// </summary>
    public sealed class EditorLogger : IEditor
    {
        /// <summary>
        /// Creates a logger that tags its lines with this id, unless the id reports Empty.
        /// </summary>
        public static EditorLogger Instantiate(global::System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
        {
            return new EditorLogger(feed, id);
        }

        /// <summary>
        /// Creates a logger whose _id stays at the default ObjectId.
        /// </summary>
        public static EditorLogger Instantiate(global::System.Collections.Generic.ICollection<string> feed)
        {
            return new EditorLogger(feed);
        }

        /// <summary>
        /// The caller owns the collection; the logger only appends to it.
        /// </summary>
        private global::System.Collections.Generic.ICollection<string> _feed;
        private global::Common.Nexus.ObjectId _id;

        public EditorLogger(global::System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        public EditorLogger(global::System.Collections.Generic.ICollection<string> feed)
        {
            _feed = feed;
        }

        public void ChangeLevel(int index, int level)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IEditor.ChangeLevel");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(index);
            sb.Append(", ");
            sb.Append(level);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// WeaponType prints through the enum's ToString, by name when the value is defined. id and
        /// level follow as decimal numbers.
        /// </summary>
        public void ChangeUnitLevel(global::BelriNex.Model.Types.WeaponType type, int id, int level)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IEditor.ChangeUnitLevel");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(type);
            sb.Append(", ");
            sb.Append(id);
            sb.Append(", ");
            sb.Append(level);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// FVector and Rotation are printed with their own ToString methods, so their text form is
        /// set by those types.
        /// </summary>
        public void AddObstacle(int id, global::Common.Geometry.FVector position, global::Common.Geometry.Rotation rotation)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IEditor.AddObstacle");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(id);
            sb.Append(", ");
            sb.Append(position);
            sb.Append(", ");
            sb.Append(rotation);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        public void MoveObstacle(int index, global::Common.Geometry.FVector position, global::Common.Geometry.Rotation rotation)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IEditor.MoveObstacle");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(index);
            sb.Append(", ");
            sb.Append(position);
            sb.Append(", ");
            sb.Append(rotation);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }

        /// <summary>
        /// The ByteView goes through Append(object), so the line shows whatever ByteView.ToString
        /// produces, which may not be the raw bytes.
        /// </summary>
        public void Upload(global::Common.Nexus.ByteView data)
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.Append("IEditor.Upload");
            if(!_id.Empty)
            {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(data);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
    }

    /// <summary>
    /// Serializes IEditor calls into a writer and sends them through _invoker to _id, with
    /// (ushort)21 as the first Invoke argument. Messages use ordinals 1 to 5 in declaration order,
    /// each followed by its own fixed 32-bit constant and then the arguments in parameter order.
    /// </summary>
    public sealed class EditorProxy : IEditor
    {
        /// <summary>
        /// Binds one invoker and one target id for every call made through the proxy.
        /// </summary>
        public static EditorProxy Instantiate(global::Common.Net.IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
        {
            return new EditorProxy(invoker, id);
        }

        /// <summary>
        /// Set once by the constructor; every call from this instance goes through the same invoker
        /// to the same id.
        /// </summary>
        private global::Common.Net.IVoidInvoker _invoker;
        private global::Common.Nexus.ObjectId _id;

        public EditorProxy(global::Common.Net.IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
        {
            _invoker = invoker;
            _id = id;
        }

        public void ChangeLevel(int index, int level)
        {
            // The writer is obtained here and handed to Invoke; this method neither creates nor
            // releases it.
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(1);
            // This is the same constant that DebugProxy.ChangeLevel writes, even though the
            // ordinal here is 1 rather than 12.
            data.WriteUInt32(3874635436);
            data.Write7BitEncodedInt(index);
            data.Write7BitEncodedInt(level);
            // Every EditorProxy method passes (ushort)21 here, so editor and debug messages are
            // sent with different first arguments.
            _invoker.Invoke((ushort)21, _id, data);
        }

        public void ChangeUnitLevel(global::BelriNex.Model.Types.WeaponType type, int id, int level)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(2);
            data.WriteUInt32(2741360345);
            // The weapon type is cast to int and 7-bit encoded, so renumbering WeaponType changes
            // the bytes sent.
            data.Write7BitEncodedInt((int)type);
            data.Write7BitEncodedInt(id);
            data.Write7BitEncodedInt(level);
            _invoker.Invoke((ushort)21, _id, data);
        }

        public void AddObstacle(int id, global::Common.Geometry.FVector position, global::Common.Geometry.Rotation rotation)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(3);
            data.WriteUInt32(866115144);
            data.Write7BitEncodedInt(id);
            // The position is encoded by FVectorIo.WriteFVector. The rotation then goes out as its
            // integer value.
            global::Common.Geometry.FVectorIo.WriteFVector(data, position);
            data.Write7BitEncodedInt((int)rotation);
            _invoker.Invoke((ushort)21, _id, data);
        }

        public void MoveObstacle(int index, global::Common.Geometry.FVector position, global::Common.Geometry.Rotation rotation)
        {
            global::Common.Nexus.ByteWriter data = global::Common.Nexus.ThisThread.Writer();
            data.Write7BitEncodedInt(4);
            data.WriteUInt32(578443570);
            // MoveObstacle writes the same layout as AddObstacle, except that the first field is
            // an index rather than an id.
            data.Write7BitEncodedInt(index);
            global::Common.Geometry.FVectorIo.WriteFVector(data, position);
            data.Write7BitEncodedInt((int)rotation);
            _invoker.Invoke((ushort)21, _id, data);
        }

        public void Upload(global::Common.Nexus.ByteView data)
        {
            // The parameter is already named data, so the writer is called data2 to keep the two
            // apart.
            global::Common.Nexus.ByteWriter data2 = global::Common.Nexus.ThisThread.Writer();
            data2.Write7BitEncodedInt(5);
            data2.WriteUInt32(1192317459);
            // The view's contents are written by ByteViewUtils.WriteByteView, after the ordinal
            // and the constant.
            global::Common.Nexus.ByteViewUtils.WriteByteView(data2, data);
            _invoker.Invoke((ushort)21, _id, data2);
        }
    }
}
