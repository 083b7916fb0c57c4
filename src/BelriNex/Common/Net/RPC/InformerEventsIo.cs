/*
 * Receives informer events and fans them out. InformerEventsHandler takes an incoming command,
 * reads a method index and dispatches through a static routing table to a private static decoder.
 * That decoder checks a per-method hash, reads the arguments in wire order, calls the
 * IInformerEvents implementation and reports success or failure to the reply waiter.
 * InformerEventsIo holds the ClanInfo readers used while decoding. InformerEventsTee forwards each
 * event to two implementations in turn, and InformerEventsLogger records each event as a text line
 * in a caller-supplied collection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Nexus;
using Common.Net;

#pragma warning disable 108
#pragma warning disable 109
#pragma warning disable 1591
namespace BelriNex.Common.Net.RPC
{
    public sealed class InformerEventsIo
    {
        /// <summary>
        /// Reads the ClanInfo fields as Id, Name, Icon, Members, War, League. The order must match
        /// the sender's writer, since a swap would misread this field and every argument after it.
        /// </summary>
        public static BelriNex.Model.Clan.ClanInfo ReadClanInfo(global::Common.Nexus.ByteReader data)
        {
            var result = new BelriNex.Model.Clan.ClanInfo();
            result.Id = ObjectIdUtils.ReadObjectId(data);
            result.Name = data.ReadString();
            result.Icon = data.Read7BitEncodedInt();
            result.Members = data.Read7BitEncodedInt();
            result.War = ByteReaderUtils.ReadBool(data);
            result.League = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Same decoding as the factory overload, but it fills a caller-owned instance. result must
        /// not be null.
        /// </summary>
        public static void ReadClanInfo(global::Common.Nexus.ByteReader data, BelriNex.Model.Clan.ClanInfo result)
        {
            result.Id = ObjectIdUtils.ReadObjectId(data);
            result.Name = data.ReadString();
            result.Icon = data.Read7BitEncodedInt();
            result.Members = data.Read7BitEncodedInt();
            result.War = ByteReaderUtils.ReadBool(data);
            result.League = data.Read7BitEncodedInt();
        }
    }
    
    /// <summary>
    /// Fans every IInformerEvents call out to two targets, first _pipe1 then _pipe2, with identical
    /// arguments. If _pipe1 throws, _pipe2 is not called for that event.
    /// </summary>
    public sealed class InformerEventsTee :
        IInformerEvents,
        IInformerEventsBase
    {
        private IInformerEvents _pipe1;
        private IInformerEvents _pipe2;
        /// <summary>
        /// Both pipes must be non-null. A null one throws NullReferenceException on the first
        /// forwarded event.
        /// </summary>
        public InformerEventsTee(IInformerEvents pipe1, IInformerEvents pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }
        public static InformerEventsTee Instantiate(IInformerEvents pipe1, IInformerEvents pipe2)
        {
            return new InformerEventsTee(pipe1, pipe2);
        }
        public void Info(int kind, global::Common.Nexus.ObjectId id, byte[] data)
        {
            _pipe1.Info(kind, id, data);
            _pipe2.Info(kind, id, data);
        }
        public void UserProfile(global::Common.Nexus.ObjectId id, global::Common.Nexus.ByteView data, BelriNex.Model.Clan.ClanInfo clanInfo)
        {
            _pipe1.UserProfile(id, data, clanInfo);
            _pipe2.UserProfile(id, data, clanInfo);
        }
        public void ClanProfile(global::Common.Nexus.ObjectId id, global::Common.Nexus.ByteView data)
        {
            _pipe1.ClanProfile(id, data);
            _pipe2.ClanProfile(id, data);
        }
        public void BattleData(global::Common.Nexus.ObjectId id, global::Common.Nexus.ByteView data)
        {
            _pipe1.BattleData(id, data);
            _pipe2.BattleData(id, data);
        }
        public void ClanWarData(global::Common.Nexus.ObjectId id, global::Common.Nexus.ByteView data)
        {
            _pipe1.ClanWarData(id, data);
            _pipe2.ClanWarData(id, data);
        }
        /// <summary>
        /// Both pipes receive the same IEnumerable instance and each may enumerate it, so the
        /// sequence needs to support being walked more than once.
        /// </summary>
        public void FindResult(int serial, IEnumerable< BelriNex.Model.Clan.ClanInfo> clans)
        {
            _pipe1.FindResult(serial, clans);
            _pipe2.FindResult(serial, clans);
        }
    }
    
    /// <summary>
    /// Turns each event into one string of the form IInformerEvents.Name[id](args) and adds it to
    /// _feed. The bracketed part appears only when _id is not Empty.
    /// </summary>
    public sealed class InformerEventsLogger : IInformerEvents, IInformerEventsBase
    {
        private ICollection< string> _feed;
        /// <summary>
        /// Set only by the two-argument constructor. The one-argument constructor leaves it at its
        /// default value.
        /// </summary>
        private ObjectId _id;
        public InformerEventsLogger(ICollection< string> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }
        public InformerEventsLogger(ICollection< string> feed)
        {
            _feed = feed;
        }
        public static InformerEventsLogger Instantiate(ICollection< string> feed, ObjectId id)
        {
            return new InformerEventsLogger(feed, id);
        }
        public static InformerEventsLogger Instantiate(ICollection< string> feed)
        {
            return new InformerEventsLogger(feed);
        }
        /// <summary>
        /// Example: kind 3 with a logger whose _id is Empty yields "IInformerEvents.Info(3, "
        /// followed by the id, the bytes as rendered by Output.AppendEnumerable, and a closing
        /// parenthesis.
        /// </summary>
        public void Info(int kind, global::Common.Nexus.ObjectId id, byte[] data)
        {
            var sb = new StringBuilder();
            sb.Append("IInformerEvents.Info");
            if (!_id.Empty) {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(kind);
            sb.Append(", ");
            sb.Append(id);
            sb.Append(", ");
            Output.AppendEnumerable(sb, data);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
        public void UserProfile(global::Common.Nexus.ObjectId id, global::Common.Nexus.ByteView data, BelriNex.Model.Clan.ClanInfo clanInfo)
        {
            var sb = new StringBuilder();
            sb.Append("IInformerEvents.UserProfile");
            if (!_id.Empty) {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(id);
            sb.Append(", ");
            // The ByteView is rendered through its own ToString, so the log shows whatever that
            // method produces.
            sb.Append(data.ToString());
            sb.Append(", ");
            // StringBuilder.Append(object) appends nothing for null, so a null clanInfo leaves an
            // empty slot after the comma.
            sb.Append(clanInfo);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
        public void ClanProfile(global::Common.Nexus.ObjectId id, global::Common.Nexus.ByteView data)
        {
            var sb = new StringBuilder();
            sb.Append("IInformerEvents.ClanProfile");
            if (!_id.Empty) {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(id);
            sb.Append(", ");
            sb.Append(data.ToString());
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
        public void BattleData(global::Common.Nexus.ObjectId id, global::Common.Nexus.ByteView data)
        {
            var sb = new StringBuilder();
            sb.Append("IInformerEvents.BattleData");
            if (!_id.Empty) {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(id);
            sb.Append(", ");
            sb.Append(data.ToString());
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
        public void ClanWarData(global::Common.Nexus.ObjectId id, global::Common.Nexus.ByteView data)
        {
            var sb = new StringBuilder();
            sb.Append("IInformerEvents.ClanWarData");
            if (!_id.Empty) {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(id);
            sb.Append(", ");
            sb.Append(data.ToString());
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
        public void FindResult(int serial, IEnumerable< BelriNex.Model.Clan.ClanInfo> clans)
        {
            var sb = new StringBuilder();
            sb.Append("IInformerEvents.FindResult");
            if (!_id.Empty) {
                sb.Append("[");
                sb.Append(_id);
                sb.Append("]");
            }
            sb.Append("(");
            sb.Append(serial);
            sb.Append(", ");
            // The clans sequence is enumerated here to build the text.
            Output.AppendEnumerable< BelriNex.Model.Clan.ClanInfo>(sb, clans);
            sb.Append(")");
            _feed.Add(sb.ToString());
        }
    }
    
    /// <summary>
    /// Decodes incoming InformerEvents commands and calls the wrapped implementation. ObjectCommand
    /// is the entry point. Each private static method handles one method index and turns any
    /// exception into a waiter failure instead of letting it escape.
    /// </summary>
    public sealed class InformerEventsHandler :
        ICommandHandler
    {
        private IInformerEvents _impl;
        private ILogger _log;
        /// <summary>
        /// Every command routed by this instance runs against this one implementation and logs to
        /// this one logger.
        /// </summary>
        public InformerEventsHandler(IInformerEvents impl, ILogger log)
        {
            _impl = impl;
            _log = log;
        }
        public static InformerEventsHandler Instantiate(IInformerEvents impl, ILogger log)
        {
            return new InformerEventsHandler(impl, log);
        }
        /// <summary>
        /// Signature shared by every routing entry. The routes are static and receive the
        /// implementation and logger as arguments, so one table serves all handler instances.
        /// </summary>
        public delegate void RouterType(
            IInformerEvents iface, 
            ILogger log, 
            IReplyWaiter waiter, 
            ByteReader data);
        private static void Info(
            IInformerEvents impl__, 
            ILogger log__, 
            IReplyWaiter waiter__, 
            ByteReader data__)
        {
            // Wire layout after the method index: a 32-bit hash, then kind as a 7-bit int, the id,
            // and a length-prefixed byte array. A hash of 0 is accepted along with the expected
            // constant, so a sender that writes zero skips the check.
            try {
                uint hash = data__.ReadUInt32();
                if (hash != 4274225317 && hash != 0) {
                    log__.Error("Info bad hash 4274225317 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                var kind = data__.Read7BitEncodedInt();
                var id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data__);
                var data = ByteReaderUtils.ReadBytesWithLen(data__);
                impl__.Info(kind, id, data);
                // Processed is reached only after the implementation returns. Any exception from
                // decoding or from impl__ goes to a catch below instead.
                waiter__.Processed(null);
                return;
            } catch (InvokationException x) {
                log__.Info("Info failed: {0}", x);
                waiter__.Failed(x.Result, x.Message);
                return;
            } catch (Exception x) {
                log__.Error(x, "Info failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
                return;
            }
        }
        private static void UserProfile(
            IInformerEvents impl__, 
            ILogger log__, 
            IReplyWaiter waiter__, 
            ByteReader data__)
        {
            try {
                uint hash = data__.ReadUInt32();
                // Same hash rule as Info: the expected constant or zero passes, and anything else
                // fails with WrongHash before any argument is read.
                if (hash != 3686212482 && hash != 0) {
                    log__.Error("UserProfile bad hash 3686212482 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                var id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data__);
                var data = global::Common.Nexus.ByteViewUtils.ReadByteView(data__);
                // ClanInfo is read last, after the id and byte view, matching the argument order
                // of UserProfile.
                var clanInfo = InformerEventsIo.ReadClanInfo(data__);
                impl__.UserProfile(id, data, clanInfo);
                waiter__.Processed(null);
                return;
            } catch (InvokationException x) {
                log__.Info("UserProfile failed: {0}", x);
                waiter__.Failed(x.Result, x.Message);
                return;
            } catch (Exception x) {
                log__.Error(x, "UserProfile failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
                return;
            }
        }
        private static void ClanProfile(
            IInformerEvents impl__, 
            ILogger log__, 
            IReplyWaiter waiter__, 
            ByteReader data__)
        {
            try {
                uint hash = data__.ReadUInt32();
                if (hash != 2491697373 && hash != 0) {
                    log__.Error("ClanProfile bad hash 2491697373 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                var id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data__);
                var data = global::Common.Nexus.ByteViewUtils.ReadByteView(data__);
                impl__.ClanProfile(id, data);
                waiter__.Processed(null);
                return;
            } catch (InvokationException x) {
                log__.Info("ClanProfile failed: {0}", x);
                waiter__.Failed(x.Result, x.Message);
                return;
            } catch (Exception x) {
                log__.Error(x, "ClanProfile failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
                return;
            }
        }
        private static void BattleData(
            IInformerEvents impl__, 
            ILogger log__, 
            IReplyWaiter waiter__, 
            ByteReader data__)
        {
            try {
                uint hash = data__.ReadUInt32();
                if (hash != 1137855049 && hash != 0) {
                    log__.Error("BattleData bad hash 1137855049 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                var id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data__);
                var data = global::Common.Nexus.ByteViewUtils.ReadByteView(data__);
                impl__.BattleData(id, data);
                waiter__.Processed(null);
                return;
            } catch (InvokationException x) {
                log__.Info("BattleData failed: {0}", x);
                waiter__.Failed(x.Result, x.Message);
                return;
            } catch (Exception x) {
                log__.Error(x, "BattleData failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
                return;
            }
        }
        private static void ClanWarData(
            IInformerEvents impl__, 
            ILogger log__, 
            IReplyWaiter waiter__, 
            ByteReader data__)
        {
            try {
                uint hash = data__.ReadUInt32();
                if (hash != 3360539980 && hash != 0) {
                    log__.Error("ClanWarData bad hash 3360539980 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                var id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data__);
                var data = global::Common.Nexus.ByteViewUtils.ReadByteView(data__);
                impl__.ClanWarData(id, data);
                waiter__.Processed(null);
                return;
            } catch (InvokationException x) {
                log__.Info("ClanWarData failed: {0}", x);
                waiter__.Failed(x.Result, x.Message);
                return;
            } catch (Exception x) {
                log__.Error(x, "ClanWarData failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
                return;
            }
        }
        private static void FindResult(
            IInformerEvents impl__, 
            ILogger log__, 
            IReplyWaiter waiter__, 
            ByteReader data__)
        {
            try {
                uint hash = data__.ReadUInt32();
                if (hash != 1242875177 && hash != 0) {
                    log__.Error("FindResult bad hash 1242875177 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                var serial = data__.Read7BitEncodedInt();
                // ReadEnumerable takes the factory overload of ReadClanInfo as the per-item
                // reader. Overload resolution picks the one-parameter version from the delegate
                // type.
                var clans = ByteReaderUtils.ReadEnumerable< BelriNex.Model.Clan.ClanInfo>(data__, InformerEventsIo.ReadClanInfo);
                impl__.FindResult(serial, clans);
                waiter__.Processed(null);
                return;
            } catch (InvokationException x) {
                log__.Info("FindResult failed: {0}", x);
                waiter__.Failed(x.Result, x.Message);
                return;
            } catch (Exception x) {
                log__.Error(x, "FindResult failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
                return;
            }
        }
        /// <summary>
        /// Slot numbers are the method indexes on the wire, from 1 for Info to 6 for FindResult.
        /// Slot 0 is left null, so index 0 is rejected as unknown.
        /// </summary>
        private static RouterType[] CreateRouting()
        {
            var router = new RouterType[7];
            router[1] = Info;
            router[2] = UserProfile;
            router[3] = ClanProfile;
            router[4] = BattleData;
            router[5] = ClanWarData;
            router[6] = FindResult;
            return router;
        }
        /// <summary>
        /// Built once when the type initializes and shared by all handler instances.
        /// </summary>
        static RouterType[] RoutingTable = CreateRouting();
        public void ObjectCommand(IReplyWaiter waiter, ByteReader data)
        {
            var index = data.Read7BitEncodedInt();
            // Example: index 7 fails the Length check because the table size is 7, and index 0
            // passes it but hits the null slot. Both log an error and fail with Unexpected
            // "Unknown method" without reading further.
            if (index < 0 || index >= RoutingTable.Length || RoutingTable[index] == null) {
                _log.Error("InformerEvents bad method index {0} received", index);
                waiter.Failed(InvokationResult.Unexpected, "Unknown method");
                return;
            }
            // The reader is passed on positioned just after the index, where each route expects
            // the hash.
            RoutingTable[index](_impl, _log, waiter, data);
        }
    }
}
#pragma warning restore 108
#pragma warning restore 109
#pragma warning restore 1591
