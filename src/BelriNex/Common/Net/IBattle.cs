using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net
{
    /// <summary>
    /// Commands about the battle in progress, sent on channel 18.
    /// </summary>
    public interface IBattle
    {
        void Start();
        void Actions(ByteView data);
        void Finish(BattleResult data);
    }
    /// <summary>
    /// Replies to an attack request; requestId is the one the request carried.
    /// </summary>
    public interface IBattleEvents
    {
        void Victim(int requestId, ObjectId id, uint hash, Attacker attacker, Defender defender, ClanInfo defenderClan, int campaign, int level);
        void AttackFailed(int requestId, AttackResult result);
    }
}
