/*
 * Decodes incoming bug-report commands and calls the matching IBugEvents method, reporting success
 * or failure to the reply waiter. ObjectCommand reads a 7-bit command id and dispatches through a
 * static table that CreateRouting fills once: slot 1 is Report and slot 2 is BugReportEx. Each
 * router checks a 32-bit hash, reads one or two strings, calls the implementation and signals
 * Processed. Exceptions become Failed replies.
 */
using System;

namespace Common.Net.RPC
{
  public sealed class BugEventsHandler : ICommandHandler
  {
    private IBugEvents _impl;
    private Common.Nexus.ILogger _log;
    public BugEventsHandler(IBugEvents impl, Common.Nexus.ILogger log)
    {
      _impl = impl;
      _log = log;
    }
    public static BugEventsHandler Instantiate(IBugEvents impl, Common.Nexus.ILogger log)
    { return new BugEventsHandler(impl, log); }
    public delegate void RouterType(IBugEvents iface, Common.Nexus.ILogger log, IReplyWaiter waiter, Common.Nexus.ByteReader data);
    /// <summary>
    /// Static and shared by all instances. Slot 0 stays null, so id 0 counts as unknown.
    /// </summary>
    private static RouterType[] RoutingTable = CreateRouting();
    private static void Report(IBugEvents impl__, Common.Nexus.ILogger log__, IReplyWaiter waiter__, Common.Nexus.ByteReader data__)
    {
      // An InvokationException is logged at Info and its own result and message go back to the
      // waiter. Anything else is logged as an error and reported only as Unexpected.
      try
      {
        var hash__ = data__.ReadUInt32();
        // Zero is accepted alongside the expected hash, so a sender that writes 0 bypasses the
        // check. Any other value gets WrongHash, and no arguments are read.
        if (hash__ != 2863515574u && hash__ != 0u)
        {
          log__.Error("Report bad hash 2863515574 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
        }
        else
        {
          var message = data__.ReadString();
          impl__.Report(message);
          waiter__.Processed(null);
        }
      }
      catch (InvokationException ex__) { log__.Info("Report failed: {0}", ex__); waiter__.Failed(ex__.Result, ex__.Message); }
      catch (Exception ex__) { log__.Error(ex__, "Report failure"); waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception"); }
    }
    private static void BugReportEx(IBugEvents impl__, Common.Nexus.ILogger log__, IReplyWaiter waiter__, Common.Nexus.ByteReader data__)
    {
      try
      {
        var hash__ = data__.ReadUInt32();
        if (hash__ != 329262106u && hash__ != 0u)
        {
          log__.Error("BugReportEx bad hash 329262106 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
        }
        else
        {
          // The message is read before the extra text, matching the sender's write order, because
          // each ReadString advances the stream.
          var message = data__.ReadString();
          var extra = data__.ReadString();
          impl__.BugReportEx(message, extra);
          waiter__.Processed(null);
        }
      }
      catch (InvokationException ex__) { log__.Info("BugReportEx failed: {0}", ex__); waiter__.Failed(ex__.Result, ex__.Message); }
      catch (Exception ex__) { log__.Error(ex__, "BugReportEx failure"); waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception"); }
    }
    private static RouterType[] CreateRouting()
    {
      var routing = new RouterType[3];
      routing[1] = Report;
      routing[2] = BugReportEx;
      return routing;
    }
    public void ObjectCommand(IReplyWaiter waiter, Common.Nexus.ByteReader data)
    {
      var id = data.Read7BitEncodedInt();
      // An unknown id is answered with a Failed call before any handler runs.
      if (id < 0 || id >= RoutingTable.Length || RoutingTable[id] == null)
      {
        _log.Error("Unknown command id {0} received", id);
        waiter.Failed(InvokationResult.Unexpected, "Unknown command");
        return;
      }
      // The reader is passed on positioned just after the command id.
      RoutingTable[id](_impl, _log, waiter, data);
    }
  }
}
