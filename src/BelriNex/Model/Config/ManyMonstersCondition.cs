/*
 * Quest condition that counts revealed cells in the listed areas whose fight has Monster as its
 * first monster, and is met once that count reaches Count. Areas holds area ids that index the
 * map's configured areas. Accept dispatches to the visitor's ManyMonstersCondition overload.
 */
namespace BelriNex.Model.Config
{
    public class ManyMonstersCondition : IQuestCondition
    {
        public int[] Areas;
        public int Monster;
        public int Count;

        public ManyMonstersCondition(int[] areas, int monster, int count)
        {
            Areas = areas;
            Monster = monster;
            Count = count;
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            PveConfig pve = quests.Map.PveConfig;
            var mapAreas = quests.Map.ConfigMap.Areas;
            int n = 0;
            for(int a1 = 0; a1 < Areas.Length; a1++)
            {
                PveMapArea area = mapAreas[Areas[a1]];
                var cells = area.Cells;
                for(int a2 = 0; a2 < cells.Length; a2++)
                {
                    // Hidden cells are skipped, so a matching fight counts only after its cell is
                    // revealed.
                    if (!quests.Map.Revealed(cells[a2]))
                        continue;
                    MapCell cell = quests.Map[cells[a2]];
                    if (cell.Content is PveFight && ((PveFight)cell.Content).FirstMonsterId == Monster)
                    {
                        n++;
                        // The check runs only after an increment, so even Count 0 needs one match.
                        // Example: Count 2 with matches in the first and third areas returns true
                        // at the second match and scans no further.
                        if (n >= Count)
                            return true;
                    }
                }
            }
            return false;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
