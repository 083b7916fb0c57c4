/*
 * Wraps the ILeague, ILeagueEvents, IPveEvents and IPve interfaces for remote calls. Tee classes
 * pass each call on to two implementations in turn. Logger classes turn each call into one text
 * line added to a string collection. Handlers decode incoming command bytes and dispatch them to
 * an implementation, and the proxy encodes a call into bytes for an invoker. Outgoing and incoming
 * messages use one layout: a 7-bit varint command id, a 32-bit hash, then the arguments in
 * declaration order. PveIo holds writers that fix the byte order of the pve value types.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Nexus;
using Common.Net;
namespace BelriNex.Common.Net.RPC {
  /// <summary>
  /// Passes each ILeagueEvents call on to two receivers with the same arguments, first _pipe1 and
  /// then _pipe2. If _pipe1 throws, _pipe2 is not reached for that call.
  /// </summary>
  public sealed class LeagueEventsTee :ILeagueEvents {
    static public LeagueEventsTee Instantiate(ILeagueEvents pipe1, ILeagueEvents pipe2) {
      return new LeagueEventsTee(pipe1, pipe2);
    }
    /// <summary>
    /// The order of these two fields is the order in which the receivers are called.
    /// </summary>
    private ILeagueEvents _pipe1;
    private ILeagueEvents _pipe2;
    public LeagueEventsTee(ILeagueEvents pipe1, ILeagueEvents pipe2) {
    _pipe1 = pipe1;
    _pipe2 = pipe2;
    }
    public void League(int serial, ByteView data) {
      _pipe1.League(serial, data);
      _pipe2.League(serial, data);
    }
  }
  /// <summary>
  /// Records each ILeagueEvents call as one text line in a collection owned by the caller. When an
  /// id is set and not empty, it appears in brackets after the method name.
  /// </summary>
  public sealed class LeagueEventsLogger :ILeagueEvents {
    static public LeagueEventsLogger Instantiate(ICollection<String> feed, ObjectId id) {
      return new LeagueEventsLogger(feed, id);
    }
    static public LeagueEventsLogger Instantiate(ICollection<String> feed) {
      return new LeagueEventsLogger(feed);
    }
    /// <summary>
    /// Owned by the caller. This class only adds entries to it and never reads or clears it.
    /// </summary>
    private ICollection<String> _feed;
    private ObjectId _id;
    public LeagueEventsLogger(ICollection<String> feed, ObjectId id) {
      _feed = feed;
      _id = id;
    }
    /// <summary>
    /// Leaves _id unassigned, for loggers that are not tied to one object.
    /// </summary>
    public LeagueEventsLogger(ICollection<String> feed) {
    _feed = feed;
    }
    /// <summary>
    /// Builds the entry piece by piece. For serial 5 and an empty id it reads
    /// "ILeagueEvents.League(5, ", then the data's text, then ")". With an id, the bracketed id
    /// comes right after "League".
    /// </summary>
    public void League(int serial, ByteView data) {
      StringBuilder sb = new StringBuilder();
      sb.Append("ILeagueEvents.League");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(serial);
      sb.Append(", ");
      sb.Append(data);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
  /// <summary>
  /// Decodes incoming ILeagueEvents commands from a byte reader and calls the matching method on
  /// the wrapped implementation. The result is reported to the reply waiter.
  /// </summary>
  public sealed class LeagueEventsHandler :ICommandHandler {
    /// <summary>
    /// Signature shared by every routing entry: the implementation to call, the logger, the waiter
    /// that receives the reply, and the reader positioned just after the command id.
    /// </summary>
    public delegate void RouterType(ILeagueEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);
    /// <summary>
    /// Reads the rest of the message in the order the sender wrote it: a 32-bit hash, then serial
    /// as a 7-bit varint, then the byte view.
    /// </summary>
    static private void League(ILeagueEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
      try {
        uint hash__ = data__.ReadUInt32();
        // A hash of 0 is accepted as well as the expected constant, so a sender may skip the check
        // by writing 0. Any other value stops the call before the arguments are read.
        if (hash__ != 937806655u && hash__ != 0) {
          log__.Error("League bad hash 937806655 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        int serial = data__.Read7BitEncodedInt();
        ByteView data = data__.ReadByteView();
        impl__.League(serial, data);
        // Success is reported only after the implementation returns. An exception thrown by the
        // implementation goes to the catch blocks instead.
        waiter__.Processed(null);
      } catch (InvokationException e) {
        log__.Info("League failed: {0}", e);
        waiter__.Failed(e.Result, e.Message);
      } catch (Exception e) {
        log__.Error(e, "League failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
      }
    }
    /// <summary>
    /// The array index is the command id. With two slots, only id 1 can be routed, and slot 0 stays
    /// null.
    /// </summary>
    static private RouterType[] CreateRouting() {
      var r = new RouterType[2];
      r[1] = new RouterType(League);
      return r;
    }
    /// <summary>
    /// Built once by the static initializer and shared by every handler instance.
    /// </summary>
    static private RouterType[] RoutingTable = CreateRouting();
    static public LeagueEventsHandler Instantiate(ILeagueEvents impl, ILogger log) {
      return new LeagueEventsHandler(impl, log);
    }
    private ILeagueEvents _impl;
    private ILogger _log;
    public LeagueEventsHandler(ILeagueEvents impl, ILogger log) {
      _impl = impl;
      _log = log;
    }
    /// <summary>
    /// The command id is read outside any try block, so an exception while reading it goes to the
    /// caller and not to the waiter.
    /// </summary>
    public void ObjectCommand(IReplyWaiter waiter, ByteReader data) {
      {
        // The leading varint picks the routing slot. An id of 0 lands on the null slot and an id
        // of 2 or more is out of range; both are answered with a Failed call.
        int id = data.Read7BitEncodedInt();
        if (id < 0 || id >= RoutingTable.Length || RoutingTable[id] == null) {
          _log.Error("Unknown command {0} received", id);
          waiter.Failed(InvokationResult.Unexpected, "Unknown command");
          return;
        }
        // The delegate reads the rest of the message, starting at the hash that follows the id.
        RoutingTable[id](_impl, _log, waiter, data);
      }
    }
  }
  public sealed class LeagueIo {
    public LeagueIo() {
    }
  }
  /// <summary>
  /// Passes each ILeague call on to _pipe1 and then _pipe2 with the same serial.
  /// </summary>
  public sealed class LeagueTee :ILeague {
    static public LeagueTee Instantiate(ILeague pipe1, ILeague pipe2) {
      return new LeagueTee(pipe1, pipe2);
    }
    private ILeague _pipe1;
    private ILeague _pipe2;
    public LeagueTee(ILeague pipe1, ILeague pipe2) {
    _pipe1 = pipe1;
    _pipe2 = pipe2;
    }
    public void Get(int serial) {
      _pipe1.Get(serial);
      _pipe2.Get(serial);
    }
  }
  /// <summary>
  /// Text logger for ILeague calls. It uses the same entry format as the events logger: the method
  /// name, the optional bracketed id, then the arguments in parentheses.
  /// </summary>
  public sealed class LeagueLogger :ILeague {
    static public LeagueLogger Instantiate(ICollection<String> feed, ObjectId id) {
      return new LeagueLogger(feed, id);
    }
    static public LeagueLogger Instantiate(ICollection<String> feed) {
      return new LeagueLogger(feed);
    }
    private ICollection<String> _feed;
    private ObjectId _id;
    public LeagueLogger(ICollection<String> feed, ObjectId id) {
      _feed = feed;
      _id = id;
    }
    public LeagueLogger(ICollection<String> feed) {
    _feed = feed;
    }
    /// <summary>
    /// For serial 7 and an empty id, the entry is "ILeague.Get(7)".
    /// </summary>
    public void Get(int serial) {
      StringBuilder sb = new StringBuilder();
      sb.Append("ILeague.Get");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(serial);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
  /// <summary>
  /// Client side of ILeague. It turns each call into a message and hands it to the invoker together
  /// with the target object id.
  /// </summary>
  public sealed class LeagueProxy :ILeague {
    static public LeagueProxy Instantiate(IVoidInvoker invoker, ObjectId id) {
      return new LeagueProxy(invoker, id);
    }
    private IVoidInvoker _invoker;
    private ObjectId _id;
    public LeagueProxy(IVoidInvoker invoker, ObjectId id) {
    _invoker = invoker;
    _id = id;
    }
    /// <summary>
    /// Writes the same layout that the handlers read: command id 1, the method's 32-bit hash, then
    /// the arguments. For serial 300 the varint takes two bytes. The low seven bits give 0x2C plus
    /// the continuation bit, which is 0xAC, and the remaining 2 gives 0x02.
    /// </summary>
    public void Get(int serial) {
      // The writer is taken from ThisThread instead of being created for each call.
      var msg__ = ThisThread.Writer();
      msg__.Write7BitEncodedInt(1);
      msg__.WriteUInt32(2074136639u);
      msg__.Write7BitEncodedInt(serial);
      _invoker.Invoke(22, _id, msg__);
    }
  }
  public sealed class PveEventsIo {
    public PveEventsIo() {
    }
  }
  /// <summary>
  /// Passes Disconnect on to both receivers, _pipe1 first.
  /// </summary>
  public sealed class PveEventsTee :IPveEvents {
    static public PveEventsTee Instantiate(IPveEvents pipe1, IPveEvents pipe2) {
      return new PveEventsTee(pipe1, pipe2);
    }
    private IPveEvents _pipe1;
    private IPveEvents _pipe2;
    public PveEventsTee(IPveEvents pipe1, IPveEvents pipe2) {
    _pipe1 = pipe1;
    _pipe2 = pipe2;
    }
    public void Disconnect() {
      _pipe1.Disconnect();
      _pipe2.Disconnect();
    }
  }
  /// <summary>
  /// Logs each Disconnect call as "IPveEvents.Disconnect()". When an id is set and not empty, the
  /// bracketed id comes before the parentheses.
  /// </summary>
  public sealed class PveEventsLogger :IPveEvents {
    static public PveEventsLogger Instantiate(ICollection<String> feed, ObjectId id) {
      return new PveEventsLogger(feed, id);
    }
    static public PveEventsLogger Instantiate(ICollection<String> feed) {
      return new PveEventsLogger(feed);
    }
    private ICollection<String> _feed;
    private ObjectId _id;
    public PveEventsLogger(ICollection<String> feed, ObjectId id) {
      _feed = feed;
      _id = id;
    }
    public PveEventsLogger(ICollection<String> feed) {
    _feed = feed;
    }
    public void Disconnect() {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPveEvents.Disconnect");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
  /// <summary>
  /// Handler for IPveEvents. It routes commands and reports errors the same way as the league
  /// events handler, and Disconnect is its only command.
  /// </summary>
  public sealed class PveEventsHandler :ICommandHandler {
    public delegate void RouterType(IPveEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);
    /// <summary>
    /// Disconnect has no arguments, so the method is called straight after the hash check.
    /// </summary>
    static private void Disconnect(IPveEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
      try {
        uint hash__ = data__.ReadUInt32();
        // A hash of 0 passes as well as the expected value. Any other value is answered with
        // WrongHash, and the implementation is not called.
        if (hash__ != 590023885u && hash__ != 0) {
          log__.Error("Disconnect bad hash 590023885 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        impl__.Disconnect();
        waiter__.Processed(null);
      } catch (InvokationException e) {
        log__.Info("Disconnect failed: {0}", e);
        waiter__.Failed(e.Result, e.Message);
      } catch (Exception e) {
        log__.Error(e, "Disconnect failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
      }
    }
    /// <summary>
    /// Slot 1 holds Disconnect. Slot 0 is left null, so ObjectCommand rejects id 0.
    /// </summary>
    static private RouterType[] CreateRouting() {
      var r = new RouterType[2];
      r[1] = new RouterType(Disconnect);
      return r;
    }
    static private RouterType[] RoutingTable = CreateRouting();
    static public PveEventsHandler Instantiate(IPveEvents impl, ILogger log) {
      return new PveEventsHandler(impl, log);
    }
    private IPveEvents _impl;
    private ILogger _log;
    public PveEventsHandler(IPveEvents impl, ILogger log) {
      _impl = impl;
      _log = log;
    }
    public void ObjectCommand(IReplyWaiter waiter, ByteReader data) {
      {
        // Ids other than 1 are answered with a Failed call before indexing.
        int id = data.Read7BitEncodedInt();
        if (id < 0 || id >= RoutingTable.Length || RoutingTable[id] == null) {
          _log.Error("Unknown command {0} received", id);
          waiter.Failed(InvokationResult.Unexpected, "Unknown command");
          return;
        }
        RoutingTable[id](_impl, _log, waiter, data);
      }
    }
  }
  /// <summary>
  /// Static writers that fix the byte layout of the pve types. A reader must consume the fields in
  /// exactly the order they are written here.
  /// </summary>
  public sealed class PveIo {
    static public void WriteVector(ByteWriter data, global::Common.Geometry.Vector value) {
      global::Common.Geometry.VectorIo.WriteVector(data, value);
    }
    static public void WriteDateTime(ByteWriter data, DateTime value) {
      data.WriteDateTime(value);
    }
    /// <summary>
    /// Writes the command id as a varint, then the Ticks array with each element written by
    /// WriteDateTime.
    /// </summary>
    static public void WriteCommandHeader(ByteWriter data, CommandHeader value) {
      data.Write7BitEncodedInt(value.Command);
      data.WriteArray(value.Ticks, WriteDateTime);
    }
    /// <summary>
    /// Integers go out as 7-bit varints, vectors through VectorIo, times through WriteDateTime, and
    /// lists through WriteArray. Reordering these lines changes the wire format that every peer
    /// relies on.
    /// </summary>
    static public void WritePveState(ByteWriter data, global::BelriNex.Model.Pve.PveState value) {
      data.Write7BitEncodedInt(value.Rows);
      global::Common.Geometry.VectorIo.WriteVector(data, value.Position);
      data.WriteDateTime(value.Start);
      data.WriteArray(value.Points, WriteVector);
      data.Write7BitEncodedInt(value.PointIndex);
      data.WriteArray(value.Return, WriteVector);
      data.Write7BitEncodedInt(value.Work);
      data.WriteDateTime(value.Stop);
      data.WriteDateTime(value.FullStop);
    }
    static public void WriteWeapon(ByteWriter data, global::BelriNex.Model.Types.Weapon value) {
      global::BelriNex.Model.Types.WeaponIo.WriteWeapon(data, value);
    }
    /// <summary>
    /// Writes Point as a varint followed by Return as a bool.
    /// </summary>
    static public void WriteSeenPath(ByteWriter data, global::BelriNex.Model.Pve.SeenPath value) {
      data.Write7BitEncodedInt(value.Point);
      data.WriteBool(value.Return);
    }
    public PveIo() {
    }
  }
  /// <summary>
  /// Passes every IPve call on to _pipe1 and then _pipe2 with the arguments unchanged. If _pipe1
  /// throws, _pipe2 is skipped for that call.
  /// </summary>
  public sealed class PveTee :IPve {
    static public PveTee Instantiate(IPve pipe1, IPve pipe2) {
      return new PveTee(pipe1, pipe2);
    }
    private IPve _pipe1;
    private IPve _pipe2;
    public PveTee(IPve pipe1, IPve pipe2) {
    _pipe1 = pipe1;
    _pipe2 = pipe2;
    }
    /// <summary>
    /// Both receivers get the same path list reference, so any change the first receiver makes to
    /// the list is seen by the second.
    /// </summary>
    public void SetPath(IList<global::Common.Geometry.Vector> path, CommandHeader header, global::BelriNex.Model.Pve.PveState before, global::BelriNex.Model.Pve.PveState after) {
      _pipe1.SetPath(path, header, before, after);
      _pipe2.SetPath(path, header, before, after);
    }
    public void ResetPath(CommandHeader header) {
      _pipe1.ResetPath(header);
      _pipe2.ResetPath(header);
    }
    public void Reveal(global::Common.Geometry.Vector point, CommandHeader header, global::BelriNex.Model.Pve.PveState before, global::BelriNex.Model.Pve.PveState after) {
      _pipe1.Reveal(point, header, before, after);
      _pipe2.Reveal(point, header, before, after);
    }
    public void Collect(global::Common.Geometry.Vector point, CommandHeader header) {
      _pipe1.Collect(point, header);
      _pipe2.Collect(point, header);
    }
    public void LoadUnits(global::BelriNex.Model.Types.Weapon[] clanUnits, global::BelriNex.Model.Types.Weapon[] units, bool paid, CommandHeader header) {
      _pipe1.LoadUnits(clanUnits, units, paid, header);
      _pipe2.LoadUnits(clanUnits, units, paid, header);
    }
    public void SinkUnits(int unit, int level, int count, bool clan, CommandHeader header) {
      _pipe1.SinkUnits(unit, level, count, clan, header);
      _pipe2.SinkUnits(unit, level, count, clan, header);
    }
    public void ClearEvents(CommandHeader header) {
      _pipe1.ClearEvents(header);
      _pipe2.ClearEvents(header);
    }
    /// <summary>
    /// Unlike the other methods here, SetSeenPath takes no CommandHeader.
    /// </summary>
    public void SetSeenPath(global::BelriNex.Model.Pve.SeenPath value) {
      _pipe1.SetSeenPath(value);
      _pipe2.SetSeenPath(value);
    }
    public void TapClose(int quest, CommandHeader header) {
      _pipe1.TapClose(quest, header);
      _pipe2.TapClose(quest, header);
    }
    public void Work(global::Common.Geometry.Vector point, CommandHeader header) {
      _pipe1.Work(point, header);
      _pipe2.Work(point, header);
    }
    public void UnloadHold(CommandHeader header) {
      _pipe1.UnloadHold(header);
      _pipe2.UnloadHold(header);
    }
    public void ImmediateSail(bool withExploring, CommandHeader header) {
      _pipe1.ImmediateSail(withExploring, header);
      _pipe2.ImmediateSail(withExploring, header);
    }
    /// <summary>
    /// Here the header comes before quest, the reverse of TapClose. The tee keeps each method's own
    /// parameter order.
    /// </summary>
    public void CollectReward(CommandHeader header, int quest) {
      _pipe1.CollectReward(header, quest);
      _pipe2.CollectReward(header, quest);
    }
  }
  /// <summary>
  /// Text logger for IPve. Each method adds one entry: "IPve." and the method name, the optional
  /// bracketed id, then the arguments in call order separated by ", ".
  /// </summary>
  public sealed class PveLogger :IPve {
    static public PveLogger Instantiate(ICollection<String> feed, ObjectId id) {
      return new PveLogger(feed, id);
    }
    static public PveLogger Instantiate(ICollection<String> feed) {
      return new PveLogger(feed);
    }
    private ICollection<String> _feed;
    private ObjectId _id;
    public PveLogger(ICollection<String> feed, ObjectId id) {
      _feed = feed;
      _id = id;
    }
    public PveLogger(ICollection<String> feed) {
    _feed = feed;
    }
    /// <summary>
    /// The path list is written through AppendEnumerable. The header and both states are written
    /// through Append, which uses each value's own text form.
    /// </summary>
    public void SetPath(IList<global::Common.Geometry.Vector> path, CommandHeader header, global::BelriNex.Model.Pve.PveState before, global::BelriNex.Model.Pve.PveState after) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.SetPath");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.AppendEnumerable(path);
      sb.Append(", ");
      sb.Append(header);
      sb.Append(", ");
      sb.Append(before);
      sb.Append(", ");
      sb.Append(after);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void ResetPath(CommandHeader header) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.ResetPath");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(header);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Reveal(global::Common.Geometry.Vector point, CommandHeader header, global::BelriNex.Model.Pve.PveState before, global::BelriNex.Model.Pve.PveState after) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.Reveal");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(point);
      sb.Append(", ");
      sb.Append(header);
      sb.Append(", ");
      sb.Append(before);
      sb.Append(", ");
      sb.Append(after);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Collect(global::Common.Geometry.Vector point, CommandHeader header) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.Collect");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(point);
      sb.Append(", ");
      sb.Append(header);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    /// <summary>
    /// Both unit arrays are written through AppendEnumerable. The paid flag appears as the bool's
    /// text, "True" or "False".
    /// </summary>
    public void LoadUnits(global::BelriNex.Model.Types.Weapon[] clanUnits, global::BelriNex.Model.Types.Weapon[] units, bool paid, CommandHeader header) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.LoadUnits");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.AppendEnumerable(clanUnits);
      sb.Append(", ");
      sb.AppendEnumerable(units);
      sb.Append(", ");
      sb.Append(paid);
      sb.Append(", ");
      sb.Append(header);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    /// <summary>
    /// For unit 3, level 2, count 10, clan true and an empty id, the entry starts
    /// "IPve.SinkUnits(3, 2, 10, True, " and ends with the header's text and ")".
    /// </summary>
    public void SinkUnits(int unit, int level, int count, bool clan, CommandHeader header) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.SinkUnits");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(unit);
      sb.Append(", ");
      sb.Append(level);
      sb.Append(", ");
      sb.Append(count);
      sb.Append(", ");
      sb.Append(clan);
      sb.Append(", ");
      sb.Append(header);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void ClearEvents(CommandHeader header) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.ClearEvents");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(header);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    /// <summary>
    /// There is no header here, so the parentheses hold only the seen path's text.
    /// </summary>
    public void SetSeenPath(global::BelriNex.Model.Pve.SeenPath value) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.SetSeenPath");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(value);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void TapClose(int quest, CommandHeader header) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.TapClose");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(quest);
      sb.Append(", ");
      sb.Append(header);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Work(global::Common.Geometry.Vector point, CommandHeader header) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.Work");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(point);
      sb.Append(", ");
      sb.Append(header);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void UnloadHold(CommandHeader header) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.UnloadHold");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(header);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void ImmediateSail(bool withExploring, CommandHeader header) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.ImmediateSail");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(withExploring);
      sb.Append(", ");
      sb.Append(header);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    /// <summary>
    /// The header is logged before quest, following this method's parameter order.
    /// </summary>
    public void CollectReward(CommandHeader header, int quest) {
      StringBuilder sb = new StringBuilder();
      sb.Append("IPve.CollectReward");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(header);
      sb.Append(", ");
      sb.Append(quest);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
}
