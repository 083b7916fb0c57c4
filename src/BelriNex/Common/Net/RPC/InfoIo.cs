/*
 * Maps value types to static serializers for the Info protocol and hands them out as typed
 * delegates. The constructor fills three tables by finding the static ReadClanInfo, WriteClanInfo
 * and WriteUserInfo methods through reflection and wrapping them with Delegate.CreateDelegate.
 * GetRead, GetReadUpdate and GetWrite then look a type up and cast the stored delegate back to its
 * typed form. ClanInfo goes on the wire as Id, Name, Icon, Members, War, League, and every reader
 * must keep that order to stay in step with WriteClanInfo.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Nexus;
using Common.Net;

#pragma warning disable 108
#pragma warning disable 109
#pragma warning disable 1591
namespace BelriNex.Common.Net.RPC
{
    public sealed class InfoIo :
        IIoProvider
    {
        /// <summary>
        /// Read-into-existing-object delegates keyed by value type. Each value is an
        /// Action&lt;ByteReader, T&gt; for its key T, which is what makes the cast in GetReadUpdate
        /// valid.
        /// </summary>
        private Dictionary<Type, Delegate> _implReadUpdate;
        /// <summary>
        /// Factory readers keyed by value type, each a Func&lt;ByteReader, T&gt;. Only ClanInfo is
        /// registered, so GetRead returns null for every other type, UserInfo included.
        /// </summary>
        private Dictionary<Type, Delegate> _implRead;
        /// <summary>
        /// Writers keyed by value type, each an Action&lt;ByteWriter, T&gt;. It holds ClanInfo and
        /// UserInfo.
        /// </summary>
        private Dictionary<Type, Delegate> _implWrite;
        /// <summary>
        /// All three tables must be built here, because the Get methods use them without a null
        /// check.
        /// </summary>
        public InfoIo()
        {
            InitReadUpdate();
            InitRead();
            InitWrite();
        }
        /// <summary>
        /// Builds a new ClanInfo and fills it field by field from the reader's current position,
        /// leaving the reader just past League.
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
        /// Overwrites every field of an existing instance in the same order as the factory
        /// overload, so a caller can reuse one object across messages. result must not be null.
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
        public static void WriteClanInfo(global::Common.Nexus.ByteWriter data, BelriNex.Model.Clan.ClanInfo value)
        {
            ObjectIdUtils.WriteObjectId(data, value.Id);
            data.WriteString(value.Name);
            data.Write7BitEncodedInt(value.Icon);
            data.Write7BitEncodedInt(value.Members);
            data.WriteBool(value.War);
            data.Write7BitEncodedInt(value.League);
        }
        /// <summary>
        /// Passes the work to UserInfoIo, so the UserInfo wire format is defined in one place.
        /// </summary>
        public static BelriNex.Model.Types.UserInfo ReadUserInfo(global::Common.Nexus.ByteReader data)
        {
            return global::BelriNex.Model.Types.UserInfoIo.ReadUserInfo(data);
        }
        public static void WriteUserInfo(global::Common.Nexus.ByteWriter data, BelriNex.Model.Types.UserInfo value)
        {
            global::BelriNex.Model.Types.UserInfoIo.WriteUserInfo(data, value);
        }
        private void InitReadUpdate()
        {
            _implReadUpdate = new Dictionary<Type, Delegate>();
            var iface = typeof(InfoIo);
            // GetMethod picks the overload by exact parameter types. If the name or signature
            // stops matching, it returns null and CreateDelegate throws, so construction fails
            // instead of a later lookup.
            var mi5 = iface.GetMethod("ReadClanInfo", new Type[] { 
                typeof(ByteReader), 
                typeof(BelriNex.Model.Clan.ClanInfo)
            });
            var dgtype5 = typeof(Action<ByteReader, BelriNex.Model.Clan.ClanInfo>);
            // Dictionary.Add throws on a duplicate key, so each type can be registered only once
            // per table.
            _implReadUpdate.Add(typeof(BelriNex.Model.Clan.ClanInfo), Delegate.CreateDelegate(dgtype5, mi5));
        }
        public Action<ByteReader, TValue> GetReadUpdate<TValue>()
        {
            Delegate d;
            // A miss returns null rather than throwing, so callers must check the result before
            // invoking it.
            if (_implReadUpdate.TryGetValue(typeof(TValue), out d))
                return (Action<ByteReader, TValue>)d;
            return null;
        }
        private void InitRead()
        {
            _implRead = new Dictionary<Type, Delegate>();
            var iface = typeof(InfoIo);
            var mi5 = iface.GetMethod("ReadClanInfo", new Type[] { 
                typeof(ByteReader)
            });
            var dgtype5 = typeof(Func<ByteReader, BelriNex.Model.Clan.ClanInfo>);
            _implRead.Add(typeof(BelriNex.Model.Clan.ClanInfo), Delegate.CreateDelegate(dgtype5, mi5));
        }
        public Func<ByteReader, TValue> GetRead<TValue>()
        {
            Delegate d;
            if (_implRead.TryGetValue(typeof(TValue), out d))
                return (Func<ByteReader, TValue>)d;
            return null;
        }
        private void InitWrite()
        {
            _implWrite = new Dictionary<Type, Delegate>();
            var iface = typeof(InfoIo);
            var mi5 = iface.GetMethod("WriteClanInfo", new Type[] { 
                typeof(ByteWriter), 
                typeof(BelriNex.Model.Clan.ClanInfo)
            });
            var dgtype5 = typeof(Action<ByteWriter, BelriNex.Model.Clan.ClanInfo>);
            _implWrite.Add(typeof(BelriNex.Model.Clan.ClanInfo), Delegate.CreateDelegate(dgtype5, mi5));
            var mi8 = iface.GetMethod("WriteUserInfo", new Type[] { 
                typeof(ByteWriter), 
                typeof(BelriNex.Model.Types.UserInfo)
            });
            var dgtype8 = typeof(Action<ByteWriter, BelriNex.Model.Types.UserInfo>);
            _implWrite.Add(typeof(BelriNex.Model.Types.UserInfo), Delegate.CreateDelegate(dgtype8, mi8));
        }
        public Action<ByteWriter, TValue> GetWrite<TValue>()
        {
            Delegate d;
            if (_implWrite.TryGetValue(typeof(TValue), out d))
                return (Action<ByteWriter, TValue>)d;
            return null;
        }
    }
}
#pragma warning restore 108
#pragma warning restore 109
#pragma warning restore 1591
