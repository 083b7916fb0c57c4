/*
 * Visitor that decides whether a PvE cell's content is still active on the bound map, leaving the
 * content in Result or null. Bind must be called before visiting fights, treasures, works or NPCs,
 * since those read map state. Campaigns and mines are always kept.
 */
using BelriNex.Model.Config;

namespace BelriNex.Model.Pve
{
    internal class CellContentChecker : ICellContentVisitor
    {
        private PveMap _map;

        public CellContentChecker()
        {
        }

        /// <summary>
        /// After performing a Visit(), Result contains either the content object, or null
        /// if this object has been disabled or outdated.
        /// </summary>
        public ICellContent Result { get; private set; }

        public void Visit(PveCampaign campaign)
        {
            Result = campaign;
        }

        
        public void Visit(PveFight fight)
        {
            Result = _map.Defeated(fight.Id) ? null : fight;
        }

        public void Visit(PveMine mine)
        {
            Result = mine;
        }

        public void Visit(PveTreasure treasure)
        {
            Result = _map.Picked(treasure.Id) ? null : treasure;
        }

        public void Visit(PveWork work)
        {
            // A work stays if it was never done or if it recharges, and only when its condition is
            // absent or passes. Conditions run with no quest.
            Result = (!_map.LastWork.ContainsKey(work.Id) || work.Recharge != System.TimeSpan.Zero) &&
                     (work.Condition == null || work.Condition.Invoke(null, _map.Quests, false))
                ? work : null;                   
        }

        public void Visit(PveNpc npc)
        {
            Result = npc.Condition == null || npc.Condition.Invoke(null, _map.Quests, false) ? npc : null;
        }

        public void Bind(PveMap map)
        {
            _map = map;
        }
    }
}
