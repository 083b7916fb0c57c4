/*
 * The calling side of the informer request interface, with its helpers. InformerProxy encodes each
 * IInformer call into a ByteWriter as method index, 32-bit hash, then arguments, and passes it to
 * an IVoidInvoker for the target object id, so calls return no result. InformerIo adapts
 * ByteWriter methods to the static writer signatures used for sequences and nullables. InformerTee
 * forwards each call to two IInformer implementations in turn, and InformerLogger records each
 * call as a text line.
 */
using System.Collections.Generic;
using System.Text;
using Common.Nexus;
using Common.Net;

#pragma warning disable 108
#pragma warning disable 109
#pragma warning disable 1591
namespace BelriNex.Common.Net.RPC
{
    public sealed class InformerIo
    {
        /// <summary>
        /// Static adapter so string writing can be passed as the per-item writer to
        /// WriteEnumerable.
        /// </summary>
        public static void WriteString(global::Common.Nexus.ByteWriter data, string value)
        {
            data.WriteString(value);
        }
        /// <summary>
        /// Static adapter with the signature WriteNullable expects for its bool writer.
        /// </summary>
        public static void WriteBoolean(global::Common.Nexus.ByteWriter data, bool value)
        {
            data.WriteBool(value);
        }
    }
    
    /// <summary>
    /// Forwards each IInformer call to _pipe1 then _pipe2 with the same arguments. An exception
    /// from _pipe1 stops the call before it reaches _pipe2.
    /// </summary>
    public sealed class InformerTee :
        IInformer,
        IInformerBase
    {
        private IInformer _pipe1;
        private IInformer _pipe2;
        public InformerTee(IInformer pipe1, IInformer pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }
        public static InformerTee Instantiate(IInformer pipe1, IInformer pipe2)
        {
            return new InformerTee(pipe1, pipe2);
        }
        public void GetInfo(int kind, global::Common.Nexus.ObjectId id)
        {
            _pipe1.GetInfo(kind, id);
            _pipe2.GetInfo(kind, id);
        }
        public void Profile(int kind, global::Common.Nexus.ObjectId id)
        {
            _pipe1.Profile(kind, id);
            _pipe2.Profile(kind, id);
        }
        public void RecommendedClans(int serial, int country, int rating, int language, bool leaderMustBeActive)
        {
            _pipe1.RecommendedClans(serial, country, rating, language, leaderMustBeActive);
            _pipe2.RecommendedClans(serial, country, rating, language, leaderMustBeActive);
        }
        public void FindClans(int serial, IEnumerable< string> tokens, bool? war)
        {
            _pipe1.FindClans(serial, tokens, war);
            _pipe2.FindClans(serial, tokens, war);
        }
    }
    
    /// <summary>
    /// Uses the same text format as InformerEventsLogger with the IInformer prefix. _id is
    /// bracketed only when it is not Empty.
    /// </summary>
    public sealed class InformerLogger : IInformer, IInformerBase
    {
        private ICollection< string> _feed;
        private ObjectId _id;
        public InformerLogger(ICollection< string> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }
        public InformerLogger(ICollection< string> feed)
        {
            _feed = feed;
        }
        public static InformerLogger Instantiate(ICollection< string> feed, ObjectId id)
        {
            return new InformerLogger(feed, id);
        }
        public static InformerLogger Instantiate(ICollection< string> feed)
        {
            return new InformerLogger(feed);
        }
        public void GetInfo(int kind, global::Common.Nexus.ObjectId id)
        {
            var sb = new StringBuilder();
            sb.Append("IInformer.GetInfo");
            if (!_id.Empty) {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(kind);
            sb.Append(", ");
            sb.Append(id);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
        public void Profile(int kind, global::Common.Nexus.ObjectId id)
        {
            var sb = new StringBuilder();
            sb.Append("IInformer.Profile");
            if (!_id.Empty) {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(kind);
            sb.Append(", ");
            sb.Append(id);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
        public void RecommendedClans(int serial, int country, int rating, int language, bool leaderMustBeActive)
        {
            var sb = new StringBuilder();
            sb.Append("IInformer.RecommendedClans");
            if (!_id.Empty) {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(serial);
            sb.Append(", ");
            sb.Append(country);
            sb.Append(", ");
            sb.Append(rating);
            sb.Append(", ");
            sb.Append(language);
            sb.Append(", ");
            sb.Append(leaderMustBeActive);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
        public void FindClans(int serial, IEnumerable< string> tokens, bool? war)
        {
            var sb = new StringBuilder();
            sb.Append("IInformer.FindClans");
            if (!_id.Empty) {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(serial);
            sb.Append(", ");
            Output.AppendEnumerable< string>(sb, tokens);
            sb.Append(", ");
            // Append receives the bool? boxed as object, and a null value appends nothing, so a
            // missing war filter shows as an empty slot before the closing parenthesis.
            sb.Append(war);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
    }
    
    /// <summary>
    /// Client stub. Each method writes a method index and a hash that the receiver checks, then the
    /// arguments in declaration order, and the receiver must read them in exactly that order. This
    /// is the same index, hash, arguments layout that InformerEventsHandler parses.
    /// </summary>
    public sealed class InformerProxy :
        IInformer,
        IInformerBase
    {
        private IVoidInvoker _invoker;
        private ObjectId _id;
        public InformerProxy(IVoidInvoker invoker, ObjectId id)
        {
            _invoker = invoker;
            _id = id;
        }
        public static InformerProxy Instantiate(IVoidInvoker invoker, ObjectId id)
        {
            return new InformerProxy(invoker, id);
        }
        public void GetInfo(int kind, global::Common.Nexus.ObjectId id)
        {
            // The writer comes from ThisThread.Writer() and is filled and passed to Invoke within
            // this call, with no other work in between.
            ByteWriter data = ThisThread.Writer();
            // Method index 1 selects the receiver's routing slot, and the hash follows it.
            data.Write7BitEncodedInt(1);
            data.WriteUInt32(2563640589);
            data.Write7BitEncodedInt(kind);
            ObjectIdUtils.WriteObjectId(data, id);
            _invoker.Invoke(20, _id, data);
        }
        public void Profile(int kind, global::Common.Nexus.ObjectId id)
        {
            ByteWriter data = ThisThread.Writer();
            data.Write7BitEncodedInt(2);
            data.WriteUInt32(209780248);
            data.Write7BitEncodedInt(kind);
            ObjectIdUtils.WriteObjectId(data, id);
            _invoker.Invoke(20, _id, data);
        }
        /// <summary>
        /// After index 3 and its hash, the four ints are written as 7-bit encoded values and the
        /// flag as a bool.
        /// </summary>
        public void RecommendedClans(int serial, int country, int rating, int language, bool leaderMustBeActive)
        {
            ByteWriter data = ThisThread.Writer();
            data.Write7BitEncodedInt(3);
            data.WriteUInt32(3934323756);
            data.Write7BitEncodedInt(serial);
            data.Write7BitEncodedInt(country);
            data.Write7BitEncodedInt(rating);
            data.Write7BitEncodedInt(language);
            data.WriteBool(leaderMustBeActive);
            _invoker.Invoke(20, _id, data);
        }
        public void FindClans(int serial, IEnumerable< string> tokens, bool? war)
        {
            ByteWriter data = ThisThread.Writer();
            data.Write7BitEncodedInt(4);
            data.WriteUInt32(1006580406);
            data.Write7BitEncodedInt(serial);
            // Tokens are written as a sequence with InformerIo.WriteString for each item, and war
            // goes through WriteNullable with WriteBoolean as its value writer.
            data.WriteEnumerable< string>(tokens, InformerIo.WriteString);
            ByteWriterUtils.WriteNullable< bool>(data, war, InformerIo.WriteBoolean);
            _invoker.Invoke(20, _id, data);
        }
    }
}
#pragma warning restore 108
#pragma warning restore 109
#pragma warning restore 1591
