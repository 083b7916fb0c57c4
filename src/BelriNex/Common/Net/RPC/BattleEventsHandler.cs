/*
 * Decodes incoming battle-event commands from a byte stream and calls the matching IBattleEvents
 * method, then reports the outcome to the reply waiter. ObjectCommand reads a 7-bit command id and
 * looks it up in a static routing table that CreateRouting builds once. It passes the
 * implementation, logger, waiter and the rest of the stream to the chosen router. Each router
 * checks a 32-bit hash, reads its arguments in a fixed order, calls the implementation and signals
 * Processed, and an exception becomes a Failed reply. All instances share the routing table, while
 * each instance holds its own implementation and logger.
 */
using System;

namespace BelriNex.Common.Net.RPC
{
  public sealed class BattleEventsHandler : global::Common.Net.ICommandHandler
  {
    private IBattleEvents _impl;
    private global::Common.Nexus.ILogger _log;
    public BattleEventsHandler(IBattleEvents impl, global::Common.Nexus.ILogger log)
    {
      _impl = impl;
      _log = log;
    }
    public static BattleEventsHandler Instantiate(IBattleEvents impl, global::Common.Nexus.ILogger log)
    { return new BattleEventsHandler(impl, log); }
    public delegate void RouterType(IBattleEvents iface, global::Common.Nexus.ILogger log, global::Common.Net.IReplyWaiter waiter, global::Common.Nexus.ByteReader data);
    /// <summary>
    /// Built once during static initialization. Index 0 is left null, so ObjectCommand rejects id 0
    /// just as it rejects an out-of-range id.
    /// </summary>
    private static RouterType[] RoutingTable = CreateRouting();
    private static void Victim(IBattleEvents impl__, global::Common.Nexus.ILogger log__, global::Common.Net.IReplyWaiter waiter__, global::Common.Nexus.ByteReader data__)
    {
      // An InvokationException is logged at Info and its own Result and Message go back through
      // the waiter. Any other exception is logged as an error and reported only as Unexpected, so
      // its details do not reach the caller.
      try
      {
        var hash__ = data__.ReadUInt32();
        // A zero hash is accepted as well as the expected one, so a sender that writes 0 skips the
        // check. Any other mismatch replies WrongHash and nothing more is read.
        if (hash__ != 2499759124u && hash__ != 0u)
        {
          log__.Error("Victim bad hash 2499759124 expected, but {0} received", hash__);
          waiter__.Failed(global::Common.Net.InvokationResult.WrongHash, "Wrong hash");
        }
        else
        {
          // Arguments must be read in exactly the order the sender wrote them, because each read
          // advances the shared stream. Swapping two reads would misparse every later field.
          var requestId = data__.Read7BitEncodedInt();
          var id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data__);
          var hash = data__.ReadUInt32();
          var attacker = BelriNex.Model.Battle.AttackerUtils.ReadAttacker(data__);
          var defender = BelriNex.Model.Config.DefenderIo.ReadDefender(data__);
          var defenderClan = BattleEventsIo.ReadClanInfo(data__);
          var campaign = data__.Read7BitEncodedInt();
          var level = data__.Read7BitEncodedInt();
          // Processed is signalled only after the implementation returns. If the implementation
          // throws, control jumps to the catch blocks and the waiter gets Failed instead.
          impl__.Victim(requestId, id, hash, attacker, defender, defenderClan, campaign, level);
          waiter__.Processed(null);
        }
      }
      catch (global::Common.Net.InvokationException ex__) { log__.Info("Victim failed: {0}", ex__); waiter__.Failed(ex__.Result, ex__.Message); }
      catch (Exception ex__) { log__.Error(ex__, "Victim failure"); waiter__.Failed(global::Common.Net.InvokationResult.Unexpected, "Unexpected exception"); }
    }
    private static void AttackFailed(IBattleEvents impl__, global::Common.Nexus.ILogger log__, global::Common.Net.IReplyWaiter waiter__, global::Common.Nexus.ByteReader data__)
    {
      try
      {
        var hash__ = data__.ReadUInt32();
        if (hash__ != 2527548641u && hash__ != 0u)
        {
          log__.Error("AttackFailed bad hash 2527548641 expected, but {0} received", hash__);
          waiter__.Failed(global::Common.Net.InvokationResult.WrongHash, "Wrong hash");
        }
        else
        {
          var requestId = data__.Read7BitEncodedInt();
          // The integer is cast to AttackResult as it is, and no check limits it to defined
          // members.
          var result = (BelriNex.Model.Types.AttackResult)data__.Read7BitEncodedInt();
          impl__.AttackFailed(requestId, result);
          waiter__.Processed(null);
        }
      }
      catch (global::Common.Net.InvokationException ex__) { log__.Info("AttackFailed failed: {0}", ex__); waiter__.Failed(ex__.Result, ex__.Message); }
      catch (Exception ex__) { log__.Error(ex__, "AttackFailed failure"); waiter__.Failed(global::Common.Net.InvokationResult.Unexpected, "Unexpected exception"); }
    }
    private static RouterType[] CreateRouting()
    {
      // Length 3 gives slots 0 to 2. A new command needs both a larger array and its own slot
      // assignment here.
      var routing = new RouterType[3];
      routing[1] = Victim;
      routing[2] = AttackFailed;
      return routing;
    }
    public void ObjectCommand(global::Common.Net.IReplyWaiter waiter, global::Common.Nexus.ByteReader data)
    {
      var id = data.Read7BitEncodedInt();
      // Any id outside 1..2 is answered with a Failed call before any handler runs.
      if (id < 0 || id >= RoutingTable.Length || RoutingTable[id] == null)
      {
        _log.Error("Unknown command id {0} received", id);
        waiter.Failed(global::Common.Net.InvokationResult.Unexpected, "Unknown command");
        return;
      }
      // The router gets the same reader, now positioned after the command id, so it reads the hash
      // next.
      RoutingTable[id](_impl, _log, waiter, data);
    }
  }
}
