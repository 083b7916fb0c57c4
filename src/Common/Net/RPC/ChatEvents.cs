/*
 * Records and decodes IChatEvents calls. ChatEventsLogger turns each call into one text line and
 * adds it to a collection the caller supplies. The line holds the interface and method name, an
 * optional bracketed id, and the arguments in parentheses. ChatEventsHandler.ObjectCommand reads a
 * command index and looks up a static decoder in a table built once. The decoder checks a method
 * hash, reads the arguments in wire order, calls the receiver and reports success or failure to
 * the reply waiter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Nexus;
using Model.Messages;
namespace Common.Net.RPC
{
  public sealed class ChatEventsLogger : IChatEvents
  {
    private ICollection<string> _feed;
    private ObjectId _id;

    public ChatEventsLogger(ICollection<string> feed, ObjectId id)
    {
      this._feed = feed;
      this._id = id;
    }

    /// <summary>
    /// Leaves _id at its default value, and lines omit the bracketed id whenever _id.Empty is true.
    /// </summary>
    public ChatEventsLogger(ICollection<string> feed)
    {
      this._feed = feed;
    }

    public static ChatEventsLogger Instantiate(ICollection<string> feed, ObjectId id)
    {
      return new ChatEventsLogger(feed, id);
    }

    public static ChatEventsLogger Instantiate(ICollection<string> feed)
    {
      return new ChatEventsLogger(feed);
    }

    public void Options(int maxMessageLen)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IChatEvents.Options");
      if (!this._id.Empty) {
        sb.Append("[");
        sb.Append(this._id);
        sb.Append("]");
        }
      sb.Append("(");
      sb.Append(maxMessageLen);
      sb.Append(")");
      this._feed.Add(sb.ToString());
    }

    public void Message(StoredMessage message)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IChatEvents.Message");
      if (!this._id.Empty) {
        sb.Append("[");
        sb.Append(this._id);
        sb.Append("]");
        }
      sb.Append("(");
      sb.Append(message);
      sb.Append(")");
      this._feed.Add(sb.ToString());
    }

    /// <summary>
    /// Arguments are joined with ", " and the date is written by Output.AppendDateTime, giving a
    /// line like IChatEvents.Muted(who, end, actor).
    /// </summary>
    public void Muted(ObjectId who, DateTime muteEnd, ObjectId actor)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IChatEvents.Muted");
      if (!this._id.Empty) {
        sb.Append("[");
        sb.Append(this._id);
        sb.Append("]");
        }
      sb.Append("(");
      sb.Append(who);
      sb.Append(", ");
      Output.AppendDateTime(sb, muteEnd);
      sb.Append(", ");
      sb.Append(actor);
      sb.Append(")");
      this._feed.Add(sb.ToString());
    }

    public void ComplaintReply(int command, ComplaintReply reply)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IChatEvents.ComplaintReply");
      if (!this._id.Empty) {
        sb.Append("[");
        sb.Append(this._id);
        sb.Append("]");
        }
      sb.Append("(");
      sb.Append(command);
      sb.Append(", ");
      sb.Append(reply);
      sb.Append(")");
      this._feed.Add(sb.ToString());
    }

    /// <summary>
    /// Output.AppendEnumerable formats the whole sequence inside one pair of parentheses, so the
    /// call still adds a single line to _feed.
    /// </summary>
    public void Messages(IEnumerable<StoredMessage> messages)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IChatEvents.Messages");
      if (!this._id.Empty) {
        sb.Append("[");
        sb.Append(this._id);
        sb.Append("]");
        }
      sb.Append("(");
      Output.AppendEnumerable(sb, messages);
      sb.Append(")");
      this._feed.Add(sb.ToString());
    }
  }

  public sealed class ChatEventsHandler : ICommandHandler
  {
    public delegate void RouterType(IChatEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);
    
    private IChatEvents _impl;
    private ILogger _log;

    public ChatEventsHandler(IChatEvents impl, ILogger log)
    {
      this._impl = impl;
      this._log = log;
    }

    public static ChatEventsHandler Instantiate(IChatEvents impl, ILogger log)
    {
      return new ChatEventsHandler(impl, log);
    }

    /// <summary>
    /// Each decoder first reads a 32-bit hash and accepts either its own constant or 0. Any other
    /// value logs an error and fails the waiter with WrongHash without reading the arguments.
    /// </summary>
    private static void Options(IChatEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try {
        uint hashCode = data__.ReadUInt32();
        if (hashCode != 4127362812u && hashCode != 0u) {
          log__.Error("Options bad hash 4127362812 expected, but {0} received", hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
          }

        int maxMessageLen = data__.Read7BitEncodedInt();
        impl__.Options(maxMessageLen);
        // Reached only when the receiver returns. Because it sits inside the try, an exception
        // thrown here is also turned into Failed.
        waiter__.Processed();
        }
      catch (InvokationException e) {
        log__.Info("Options failed: {0}", e);
        waiter__.Failed(e.Result, e.Message);
        }
      catch (Exception e) {
        log__.Error(e, "Options failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    private static void Message(IChatEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try {
        uint hashCode = data__.ReadUInt32();
        if (hashCode != 3385879776u && hashCode != 0u) {
          log__.Error("Message bad hash 3385879776 expected, but {0} received", hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
          }

        StoredMessage message = StoredMessageIo.ReadStoredMessage(data__);
        impl__.Message(message);
        waiter__.Processed();
        }
      catch (InvokationException e) {
        log__.Info("Message failed: {0}", e);
        waiter__.Failed(e.Result, e.Message);
        }
      catch (Exception e) {
        log__.Error(e, "Message failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    private static void Muted(IChatEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try {
        uint hashCode = data__.ReadUInt32();
        if (hashCode != 2576312012u && hashCode != 0u) {
          log__.Error("Muted bad hash 2576312012 expected, but {0} received", hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
          }

        // Arguments are read in the order who, muteEnd, actor. The sender must write them in the
        // same order, or the values shift into the wrong parameters.
        ObjectId who = ObjectIdUtils.ReadObjectId(data__);
        DateTime muteEnd = ByteReaderUtils.ReadDateTime(data__);
        ObjectId actor = ObjectIdUtils.ReadObjectId(data__);
        impl__.Muted(who, muteEnd, actor);
        waiter__.Processed();
        }
      catch (InvokationException e) {
        log__.Info("Muted failed: {0}", e);
        waiter__.Failed(e.Result, e.Message);
        }
      catch (Exception e) {
        log__.Error(e, "Muted failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    private static void ComplaintReply(IChatEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try {
        uint hashCode = data__.ReadUInt32();
        if (hashCode != 183663715u && hashCode != 0u) {
          log__.Error("ComplaintReply bad hash 183663715 expected, but {0} received", hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
          }

        int command = data__.Read7BitEncodedInt();
        // The 7-bit encoded int is cast straight to ComplaintReply, and the cast itself accepts
        // any integer.
        ComplaintReply reply = (ComplaintReply)data__.Read7BitEncodedInt();
        impl__.ComplaintReply(command, reply);
        waiter__.Processed();
        }
      catch (InvokationException e) {
        log__.Info("ComplaintReply failed: {0}", e);
        waiter__.Failed(e.Result, e.Message);
        }
      catch (Exception e) {
        log__.Error(e, "ComplaintReply failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    private static void Messages(IChatEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try {
        uint hashCode = data__.ReadUInt32();
        if (hashCode != 1628601159u && hashCode != 0u) {
          log__.Error("Messages bad hash 1628601159 expected, but {0} received", hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
          }

        // ReadEnumerable reads the sequence, calling ChatEventsIo.ReadStoredMessage for each
        // element.
        IEnumerable<StoredMessage> messages = ByteReaderUtils.ReadEnumerable<StoredMessage>(data__, ChatEventsIo.ReadStoredMessage);
        impl__.Messages(messages);
        waiter__.Processed();
        }
      catch (InvokationException e) {
        log__.Info("Messages failed: {0}", e);
        waiter__.Failed(e.Result, e.Message);
        }
      catch (Exception e) {
        log__.Error(e, "Messages failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Indexes 1 to 5 map to Options, Message, Muted, ComplaintReply and Messages. Slot 0 stays
    /// null, so command 0 is treated as unknown.
    /// </summary>
    private static RouterType[] CreateRouting()
    {
      RouterType[] table = new RouterType[6];
      table[1] = ChatEventsHandler.Options;
      table[2] = ChatEventsHandler.Message;
      table[3] = ChatEventsHandler.Muted;
      table[4] = ChatEventsHandler.ComplaintReply;
      table[5] = ChatEventsHandler.Messages;

      return table;
    }

    private static RouterType[] RoutingTable = CreateRouting();

    /// <summary>
    /// The bounds and null checks reject negative, too large or unassigned indexes before dispatch.
    /// For example, 6 logs "Unknown command" and fails with Unexpected, while 3 runs Muted on the
    /// remaining bytes.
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
