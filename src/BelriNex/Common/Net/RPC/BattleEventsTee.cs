/*
 * Forwards every IBattleEvents call to two implementations in turn, so one event stream can feed
 * two consumers.
 */
namespace BelriNex.Common.Net.RPC
{
  public sealed class BattleEventsTee : IBattleEvents
  {
    private IBattleEvents _pipe1;
    private IBattleEvents _pipe2;
    public BattleEventsTee(IBattleEvents pipe1, IBattleEvents pipe2)
    {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }
    public static BattleEventsTee Instantiate(IBattleEvents pipe1, IBattleEvents pipe2)
    { return new BattleEventsTee(pipe1, pipe2); }
    public void Victim(int requestId, global::Common.Nexus.ObjectId id, uint hash, BelriNex.Model.Battle.Attacker attacker, BelriNex.Model.Config.Defender defender, BelriNex.Model.Clan.ClanInfo defenderClan, int campaign, int level)
    {
      // The first pipe always runs before the second, and if it throws, the second is not called
      // and the exception reaches the caller. Both pipes get the same argument objects, so a
      // change the first makes to them is visible to the second.
      _pipe1.Victim(requestId, id, hash, attacker, defender, defenderClan, campaign, level);
      _pipe2.Victim(requestId, id, hash, attacker, defender, defenderClan, campaign, level);
    }
    public void AttackFailed(int requestId, BelriNex.Model.Types.AttackResult result)
    {
      _pipe1.AttackFailed(requestId, result);
      _pipe2.AttackFailed(requestId, result);
    }
  }
}
