/*
 * Duplicates every IBattle call onto two implementations with the same arguments. The first is
 * always called before the second, and an exception from the first stops the second from running.
 */
namespace BelriNex.Common.Net.RPC
{
  public sealed class BattleTee : IBattle
  {
    private IBattle _pipe1;
    private IBattle _pipe2;
    public BattleTee(IBattle pipe1, IBattle pipe2)
    {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }
    public static BattleTee Instantiate(IBattle pipe1, IBattle pipe2)
    { return new BattleTee(pipe1, pipe2); }
    public void Start()
    {
      _pipe1.Start();
      _pipe2.Start();
    }
    public void Actions(global::Common.Nexus.ByteView data)
    {
      _pipe1.Actions(data);
      _pipe2.Actions(data);
    }
    public void Finish(BattleResult data)
    {
      _pipe1.Finish(data);
      _pipe2.Finish(data);
    }
  }
}
