/*
 * Holds a war's battle list and marks block 2 of the war's modified tracker each time a battle is
 * appended.
 */
using System.Collections.Generic;
using Common.Nexus;
using Common.Objects;

namespace BelriNex.Model.ClanWar
{
    public class ClanWarBattles
    {
        private readonly ILogger _log;
        private readonly ModifiedBlocks<ClanWar> _modified;

        [Version(1, 0)]
        public IList<ClanWarBattle> Value = new List<ClanWarBattle>();

        public ClanWarBattles(ILogger log, ModifiedBlocks<ClanWar> modified)
        {
            _log = log;
            _modified = modified;
        }

        /// <summary>
        /// Drops the battle with a logged error when the same attacking clan and attacker already
        /// hit the same defender with at least one star. Earlier attempts with zero stars do not
        /// block a retry.
        /// </summary>
        public void Add(ClanWarBattle battle)
        {
            foreach(var alreadyDone in Value)
            {
                if(alreadyDone.AttackerClan == battle.AttackerClan &&
                   alreadyDone.Attacker == battle.Attacker &&
                   alreadyDone.Defender == battle.Defender &&
                   alreadyDone.Stars > 0)
                {
                    _log.Error("Repeating attack: {0} and {1}", alreadyDone, battle);
                    return;
                }
            }
            Value.Add(battle);
            _modified.Set(2);
        }

        public int[] ClansActivity()
        {
            // Counts attacks per attacking participant index; the array holds only indices 0 to 3.
            int[] ret = new int[4];
            foreach(var battle in Value)
            {
                ++ret[battle.AttackerClan];
            }
            return ret;
        }
    }
}
