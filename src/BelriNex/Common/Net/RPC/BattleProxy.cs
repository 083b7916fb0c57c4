/*
 * Turns IBattle calls into outgoing messages. Each method fills the current thread's writer with a
 * command id, a fixed hash and any arguments, then hands it to the invoker with the stored object
 * id. All three methods pass the same first argument, 18. Invoke returns nothing, so no result
 * comes back to the caller.
 */
namespace BelriNex.Common.Net.RPC
{
  public sealed class BattleProxy : IBattle
  {
    private global::Common.Net.IVoidInvoker _invoker;
    private global::Common.Nexus.ObjectId _id;
    public BattleProxy(global::Common.Net.IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
    {
      _invoker = invoker;
      _id = id;
    }
    public static BattleProxy Instantiate(global::Common.Net.IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
    { return new BattleProxy(invoker, id); }
    public void Start()
    {
      var args = global::Common.Nexus.ThisThread.Writer();
      // The command id and hash must match what the receiving handler expects for this method;
      // otherwise that side rejects the message instead of decoding it.
      args.Write7BitEncodedInt(1); /*command id*/
      args.WriteUInt32(3826649487u); /*hash*/
      _invoker.Invoke(18, _id, args);
    }
    public void Actions(global::Common.Nexus.ByteView data)
    {
      var args = global::Common.Nexus.ThisThread.Writer();
      args.Write7BitEncodedInt(2); /*command id*/
      args.WriteUInt32(2740633577u); /*hash*/
      global::Common.Nexus.ByteViewUtils.WriteByteView(args, data);
      _invoker.Invoke(18, _id, args);
    }
    public void Finish(BattleResult data)
    {
      var args = global::Common.Nexus.ThisThread.Writer();
      args.Write7BitEncodedInt(3); /*command id*/
      args.WriteUInt32(3701532771u); /*hash*/
      // Finish appends the whole result through BattleIo.WriteBattleResult after the header, so
      // its layout is set by that writer.
      BattleIo.WriteBattleResult(args, data);
      _invoker.Invoke(18, _id, args);
    }
  }
}
