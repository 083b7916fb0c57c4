/*
 * Decodes incoming authentication events and calls the matching IAuthenticationEvents method.
 * ObjectCommand reads a varint command id and looks it up in a static routing table; each routed
 * method hands Run its name, a fixed hash and a decoding lambda. Run checks the hash read from the
 * data, runs the lambda, and tells the waiter Processed or Failed. The read order inside each
 * lambda is the wire layout the sender must match.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;

namespace Common.Net.RPC
{
  /// <summary>
  /// Routes incoming authentication events (code 3) by command id to an IAuthenticationEvents
  /// implementation and replies through the waiter.
  /// </summary>
  public sealed class AuthenticationEventsHandler : ICommandHandler
  {
    private IAuthenticationEvents _impl;
    private ILogger _log;
    public AuthenticationEventsHandler(IAuthenticationEvents impl, ILogger log)
    {
      _impl = impl;
      _log = log;
    }
    public static AuthenticationEventsHandler Instantiate(IAuthenticationEvents impl, ILogger log)
    { return new AuthenticationEventsHandler(impl, log); }
    public delegate void RouterType(IAuthenticationEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);
    /// <summary>
    /// Built once for all instances; slot 0 stays empty, so id 0 counts as unknown.
    /// </summary>
    private static RouterType[] RoutingTable = CreateRouting();
    private static bool CheckHash(string name, uint expected, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      var hash__ = data__.ReadUInt32();
      // A received hash of 0 passes any check; any other value must equal expected, or the call
      // fails with WrongHash before anything is decoded.
      if (hash__ != expected && hash__ != 0u)
      {
        log__.Error("{0} bad hash {1} expected, but {2} received", name, expected, hash__);
        waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
        return false;
      }
      return true;
    }
    /// <summary>
    /// Processed is sent only when the lambda returns normally; on a hash mismatch CheckHash has
    /// already reported the failure. An InvokationException keeps its own result and message, while
    /// any other exception becomes Unexpected.
    /// </summary>
    private static void Run(string name, uint hash, Action<IAuthenticationEvents, ByteReader> call, IAuthenticationEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try
      {
        if (CheckHash(name, hash, log__, waiter__, data__))
        {
          call(impl__, data__);
          waiter__.Processed();
        }
      }
      catch (InvokationException ex__) { log__.Info("{0} failed: {1}", name, ex__); waiter__.Failed(ex__.Result, ex__.Message); }
      catch (Exception ex__) { log__.Error(ex__, name + " failure"); waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception"); }
    }
    private static void LinkCode(IAuthenticationEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      Run("LinkCode", 1605234172u, (impl, data) => {
        // Layout: length-prefixed code bytes, then the expiry as a DateTime.
        var code = data.ReadBytesWithLen();
        impl.LinkCode(code, data.ReadDateTime());
      }, impl__, log__, waiter__, data__);
    }
    private static void OtherIds(IAuthenticationEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      Run("OtherIds", 3470135517u, (impl, data) => impl.OtherIds(data.ReadList<ObjectId>(ObjectIdUtils.ReadObjectId)), impl__, log__, waiter__, data__);
    }
    private static void Switched(IAuthenticationEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      Run("Switched", 3099531016u, (impl, data) => {
        var id = ObjectIdUtils.ReadObjectId(data);
        impl.Switched(id, data.ReadBytesWithLen());
      }, impl__, log__, waiter__, data__);
    }
    private static void SwitchFailed(IAuthenticationEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      Run("SwitchFailed", 1719220008u, (impl, data) => {
        var id = ObjectIdUtils.ReadObjectId(data);
        // Layout: ObjectId, then the reason as a varint cast to SwitchResult.
        impl.SwitchFailed(id, (SwitchResult)data.Read7BitEncodedInt());
      }, impl__, log__, waiter__, data__);
    }
    private static void Friends(IAuthenticationEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      Run("Friends", 1559351767u, (impl, data) => {
        // Layout: the varint command value, then the friend list read entry by entry with
        // AuthenticationIo.ReadFriend.
        var command = data.Read7BitEncodedInt();
        impl.Friends(command, data.ReadList<KeyValuePair<string, ObjectId>>(AuthenticationIo.ReadFriend));
      }, impl__, log__, waiter__, data__);
    }
    private static RouterType[] CreateRouting()
    {
      // Six slots cover command ids 1 to 5.
      var routing = new RouterType[6];
      routing[1] = LinkCode;
      routing[2] = OtherIds;
      routing[3] = Switched;
      routing[4] = SwitchFailed;
      routing[5] = Friends;
      return routing;
    }
    public void ObjectCommand(IReplyWaiter waiter, ByteReader data)
    {
      var id = data.Read7BitEncodedInt();
      // Negative ids, ids past the table and empty slots such as 0 are all rejected; e.g. id 6
      // fails with Unknown command.
      if (id < 0 || id >= RoutingTable.Length || RoutingTable[id] == null)
      {
        _log.Error("Unknown command {0} received", id);
        waiter.Failed(InvokationResult.Unexpected, "Unknown command");
        return;
      }
      // The reader is now past the id, so the router starts on the hash.
      RoutingTable[id](_impl, _log, waiter, data);
    }
  }
}
