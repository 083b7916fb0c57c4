/*
 * Implements ICityEvents in two ways and adds a byte-level dispatcher for it. CityEventsTee
 * forwards each call to two receivers, and CityEventsLogger writes each call as one text line into
 * a shared collection. CityEventsHandler.ObjectCommand reads a command index and picks a static
 * decoder from a routing table that is built once. The decoder checks a method hash, reads the
 * arguments in wire order, calls the receiver and reports the outcome to the reply waiter. A tee
 * or logger can serve as the handler's receiver, so decoded calls can be traced or fanned out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Nexus;
using Common.Net;
namespace BelriNex.Common.Net.RPC
{
  public sealed class CityEventsIo
  {

  }
  public sealed class CityEventsTee : ICityEvents
  {
    private ICityEvents _pipe1;
    private ICityEvents _pipe2;

    public CityEventsTee(ICityEvents pipe1, ICityEvents pipe2)
    {
      this._pipe1 = pipe1;
      this._pipe2 = pipe2;
    }

    public static CityEventsTee Instantiate(ICityEvents pipe1, ICityEvents pipe2)
    {
      return new CityEventsTee(pipe1, pipe2);
    }

    /// <summary>
    /// _pipe2 is called only after _pipe1 returns, so an exception from _pipe1 means _pipe2 never
    /// sees the command.
    /// </summary>
    public void Processed(int command)
    {
      this._pipe1.Processed(command);
      this._pipe2.Processed(command);
    }

    public void ServerCity(string result)
    {
      this._pipe1.ServerCity(result);
      this._pipe2.ServerCity(result);
    }
  }

  public sealed class CityEventsLogger : ICityEvents
  {
    private ICollection<string> _feed;
    private ObjectId _id;

    public CityEventsLogger(ICollection<string> feed, ObjectId id)
    {
      this._feed = feed;
      this._id = id;
    }

    /// <summary>
    /// Leaves _id at its default value, and each line then shows a bracketed id only when that
    /// value's Empty is false.
    /// </summary>
    public CityEventsLogger(ICollection<string> feed)
    {
      this._feed = feed;
    }

    public static CityEventsLogger Instantiate(ICollection<string> feed, ObjectId id)
    {
      return new CityEventsLogger(feed, id);
    }

    public static CityEventsLogger Instantiate(ICollection<string> feed)
    {
      return new CityEventsLogger(feed);
    }

    /// <summary>
    /// Builds a line such as ICityEvents.Processed[id](5), or ICityEvents.Processed(5) when _id is
    /// Empty, and adds it to _feed.
    /// </summary>
    public void Processed(int command)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("ICityEvents.Processed");
      if (!this._id.Empty) {
        sb.Append("[");
        sb.Append(this._id);
        sb.Append("]");
        }
      sb.Append("(");
      sb.Append(command);
      sb.Append(")");
      this._feed.Add(sb.ToString());
    }

    public void ServerCity(string result)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("ICityEvents.ServerCity");
      if (!this._id.Empty) {
        sb.Append("[");
        sb.Append(this._id);
        sb.Append("]");
        }
      sb.Append("(");
      sb.Append(result);
      sb.Append(")");
      this._feed.Add(sb.ToString());
    }
  }

  public sealed class CityEventsHandler : ICommandHandler
  {
    public delegate void RouterType(ICityEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);
    
    private ICityEvents _impl;
    private ILogger _log;

    public CityEventsHandler(ICityEvents impl, ILogger log)
    {
      this._impl = impl;
      this._log = log;
    }

    public static CityEventsHandler Instantiate(ICityEvents impl, ILogger log)
    {
      return new CityEventsHandler(impl, log);
    }

    /// <summary>
    /// Reads a 32-bit hash that must equal this method's constant or 0, then a 7-bit encoded
    /// command. waiter.Processed sits inside the try, so an exception from the receiver or the
    /// waiter reaches the catches. An InvokationException keeps its own result and message, and any
    /// other exception becomes Unexpected.
    /// </summary>
    private static void Processed(ICityEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try {
        uint hashCode = data__.ReadUInt32();
        if (hashCode != 3255964743u && hashCode != 0u) {
          log__.Error("Processed bad hash 3255964743 expected, but {0} received", hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
          }

        int command = data__.Read7BitEncodedInt();
        impl__.Processed(command);
        waiter__.Processed();
        }
      catch (InvokationException e) {
        log__.Info("Processed failed: {0}", e);
        waiter__.Failed(e.Result, e.Message);
        }
      catch (Exception e) {
        log__.Error(e, "Processed failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    private static void ServerCity(ICityEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try {
        uint hashCode = data__.ReadUInt32();
        if (hashCode != 760134078u && hashCode != 0u) {
          log__.Error("ServerCity bad hash 760134078 expected, but {0} received", hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
          }

        string result = data__.ReadString();
        impl__.ServerCity(result);
        waiter__.Processed();
        }
      catch (InvokationException e) {
        log__.Info("ServerCity failed: {0}", e);
        waiter__.Failed(e.Result, e.Message);
        }
      catch (Exception e) {
        log__.Error(e, "ServerCity failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Slot 0 stays null, so command 0 is rejected as unknown. Processed is 1 and ServerCity is 2,
    /// and these indexes must match what senders write.
    /// </summary>
    private static RouterType[] CreateRouting()
    {
      RouterType[] table = new RouterType[3];
      table[1] = CityEventsHandler.Processed;
      table[2] = CityEventsHandler.ServerCity;

      return table;
    }

    private static RouterType[] RoutingTable = CreateRouting();

    /// <summary>
    /// Reads the 7-bit command index and leaves the reader at the hash for the chosen decoder. For
    /// example, 2 runs ServerCity, while 0, 3 or a negative value logs an error and fails the
    /// waiter with Unexpected.
    /// </summary>
    public void ObjectCommand(IReplyWaiter waiter, ByteReader data)
    {
      int command = data.Read7BitEncodedInt();
      if (command < 0 || command >= RoutingTable.Length || RoutingTable[command] == null) {
        this._log.Error("Unknown command {0} received", command);
        waiter.Failed(InvokationResult.Unexpected, "Unknown command");
        return;
        }
      RoutingTable[command](this._impl, this._log, waiter, data);
    }

  }
}
