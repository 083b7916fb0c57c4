/*
 * Computes a quest's progress as Current out of Max. Set stores the quest and flag, sends the
 * quest's CompleteCondition through Accept to the matching Visit overload, and returns this
 * instance so the caller can read Max and Current. Conditions with no countable progress reset
 * both values to 0. Counting conditions take the target from the condition and the current value
 * from the context. An instance can be reused, and each Set replaces the previous results.
 */
namespace BelriNex.Model.Config
{
    #region Usings

    using global::Common.Nexus;

    #endregion

    public class ProgressConditionVisitor : IQuestConditionVisitor
    {
        /// <summary>
        /// Supplies the map, the per-quest state and the PVE counters that the Visit overloads
        /// read.
        /// </summary>
        private readonly IQuestContext _context;
        /// <summary>
        /// Set assigns this before dispatching, and the Visit overloads that count need it, so call
        /// them through Set rather than directly.
        /// </summary>
        private Quest _quest;
        /// <summary>
        /// Passed on to the building and flyer counters when Set is called with allowIncomplete.
        /// </summary>
        private bool _allowIncomplete;
        public int Max { get; private set; }
        public int Current { get; private set; }

        public ProgressConditionVisitor( IQuestContext context )
        {
            _context = context;
        }

        /// <summary>
        /// The dispatch happens inside Set, so Max and Current are ready when it returns.
        /// </summary>
        public ProgressConditionVisitor Set(Quest quest, bool allowIncomplete = false )
        {
            _quest = quest;
            _allowIncomplete = allowIncomplete;
            quest.CompleteCondition.Accept( this );
            return this;
        }

        /// <summary>
        /// Shared reset for conditions that have no measurable progress.
        /// </summary>
        private void Zero()
        {
            Max = 0;
            Current = 0;
        }

        public void Visit( CompleteQuestCondition condition )
        {
            Zero();
        }

        public void Visit( GiveArtifactAction condition )
        {
            Zero();
        }

        public void Visit( ManyMonstersCondition condition )
        {
            Zero();
        }

        public void Visit( ZorgWaveCondition condition )
        {
            Zero();
        }

        public void Visit( CompleteCampaignLevelCondition condition )
        {
            Zero();
        }

        public void Visit( PutTreasureAction condition )
        {
            Zero();
        }

        public void Visit( TakeTreasureCondition condition )
        {
            Zero();
        }

        public void Visit( SpawnMonsterAction condition )
        {
            Zero();
        }

        /// <summary>
        /// Max is the number of quest points. A point still counts as pending while it holds a
        /// fight tagged with this quest's id, and Current ends as the points that are no longer
        /// pending. Example: 3 points with 1 tagged fight left gives Max 3 and Current 2. A point
        /// whose content is anything else counts as done.
        /// </summary>
        public void Visit( KillMonsterCondition condition )
        {
            Zero();
            IPveMap _map = _context.Map;
            foreach ( var p in _quest.Points )
            {
                ++Max;
                PveFight f = _map[p].Content as PveFight;
                if ( f != null && f.Quest == _quest.Id )
                    ++Current;
            }
            // Turns the count of pending fights into the count of cleared points.
            Current = Max - Current;
        }

        public void Visit( TapCloseCondition condition )
        {
            Zero();
        }

        public void Visit( StayCondition condition )
        {
            Zero();
        }

        /// <summary>
        /// The kill count is read from the context's state for this quest id.
        /// </summary>
        public void Visit( KillCountCondition condition )
        {
            Max = condition.Count;
            Current = _context.State( _quest.Id );
        }

        public void Visit( QuestTakenCondition condition )
        {
            Zero();
        }

        public void Visit( WorkCondition condition )
        {
            Zero();
        }

        /// <summary>
        /// Compares the army count, obtained with false as its argument, against the condition's
        /// Weight.
        /// </summary>
        public void Visit( MakeArmyCondition condition )
        {
            Max = condition.Weight;
            Current = _context.PveContext.CountArmy(false);
        }

        /// <summary>
        /// Counts buildings that match the condition's descriptions and level. _allowIncomplete
        /// decides whether incomplete ones count.
        /// </summary>
        public void Visit( BuildCondition condition )
        {
            Max = condition.Count;
            Current = _context.PveContext.CountBuilding(condition.Descriptions, condition.Level, _allowIncomplete );
        }

        public void Visit( SetNameCondition condition )
        {
            Zero();
        }

        public void Visit( GiveUnitsAction condition )
        {
            Zero();
        }

        public void Visit( RevealCondition condition )
        {
            Zero();
        }

        public void Visit( GiveShieldAction condition )
        {
            Zero();
        }

        /// <summary>
        /// Current comes from the context's PvP attack total.
        /// </summary>
        public void Visit( PvpAttackCondition condition )
        {
            Max = condition.Count;
            Current = _context.PveContext.PvpAttacks;
        }

        /// <summary>
        /// Current is the count of removed flyers, with _allowIncomplete passed on.
        /// </summary>
        public void Visit( RemoveFlyerCondition condition )
        {
            Max = condition.Count;
            Current = _context.PveContext.FlyersRemoved( _allowIncomplete );
        }

        public void Visit( GenerateFlyerAction condition )
        {
            Zero();
        }

        public void Visit( SinkUnitsCondition condition )
        {
            Zero();
        }

        public void Visit( FillUnitsCondition condition )
        {
            Zero();
        }

        public void Visit( SailingCondition condition )
        {
            Zero();
        }

        public void Visit( NeverCondition condition )
        {
            Zero();
        }
    }
}
