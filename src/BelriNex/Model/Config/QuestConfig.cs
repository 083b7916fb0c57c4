/*
 * Holds the quest definitions and the binary tagging of quest conditions. Assigning
 * QuestConfig.Quests rebuilds the id and name lookups and a count of PvE quests per name stem. It
 * also rebuilds each quest's Descendants list by walking the prerequisite graph formed from
 * CompleteQuestCondition start conditions. Quest sorts ids into tutorial and base-helper ranges,
 * and that decides which quests count toward the stems. QuestConditionWriter is a visitor that
 * must be bound to a ByteWriter before any condition accepts it; each Visit writes a numeric tag
 * followed by that condition's payload.
 */
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    /// <summary>
    /// A quest definition. Start, completion and action steps all share the IQuestCondition
    /// interface.
    /// </summary>
    public class Quest : Description
    {
        public IQuestCondition StartCondition;
        public Vector[] Points;
        public IQuestCondition StartAction;
        public IQuestCondition FinishAction;
        public IQuestCondition CompleteCondition;
        public string Icon;
        public Dialog StartDialogue;
        public Dialog EndDialogue;
        public Resources Reward;
        public RewardType RewardType;
        public Dialog ExtraDialog;
        public string ExtraData;

        /// <summary>
        /// Sorted ids of every quest this one unlocks, directly or transitively.
        /// QuestConfig.BuildTree fills it, and it stays null until then.
        /// </summary>
        public int[] Descendants { get; internal set; }

        /// <summary>
        /// Extends the text built by the base class with the start, point, completion, dialogue and
        /// reward fields.
        /// </summary>
        protected override void AppendFields(System.Text.StringBuilder sb)
        {
            base.AppendFields(sb);
            sb.Append(", Start: ").Append(StartCondition);
            sb.Append(", Points: ").Append(Output.Enumerable(Points));
            sb.Append(", Complete: ").Append(CompleteCondition);
            sb.Append(", Action: ").Append(StartAction);
            sb.Append(", Icon: ").Append(Icon);
            sb.Append(", StartDialogue: ").Append(StartDialogue);
            sb.Append(", EndDialogue: ").Append(EndDialogue);
            sb.Append(", Reward: ").Append(Reward);
            sb.Append(", RewardType: ").Append(RewardType);
        }

        /// <summary>
        /// A tutorial quest is marked as PvE when its ExtraData contains the literal "(pve)".
        /// </summary>
        public bool IsTutorialPve()
        {
            return ExtraData.Contains("(pve)");
        }

        public bool IsPve()
        {
            // A quest is PvE when it is outside the tutorial range, or is a tutorial tagged
            // "(pve)", and in either case lies outside the base-helper range. Examples: id 150000
            // without the tag is not PvE, id 500000 is, and id 250000 never is.
            return (!IsTutorial(Id) || IsTutorialPve()) && !IsBaseHelper(Id);
        }

        public bool IsBaseHelperPve()
        {
            // This is a fixed set of ids, and all of them fall inside the IsBaseHelper range.
            return Id == 200005 || Id == 200040 || Id == 200060 || Id == 200080 || Id == 200320 || Id == 200330;
        }

        public static bool IsTutorial(int q)
        {
            // Tutorial ids run from 100000 to 199999 inclusive.
            return q >= 100000 && q < 200000;
        }

        public static bool IsBaseHelper(int q)
        {
            // Base-helper ids run from 200000 to 300060, with both ends included.
            return q >= 200000 && q <= 300060;
        }

        /// <summary>
        /// Strips the trailing run of digits, so "forest12" becomes "forest". Names that share a
        /// stem are counted together by SausageLength.
        /// </summary>
        public static string CutName(string name)
        {
            int cut = 0;
            // Scans backwards from the last character for as long as it finds digits.
            while (char.IsDigit(name[name.Length - 1 - cut]))
            {
                ++cut;
            }
            return name.Substring(0, name.Length - cut);
        }
    }

    /// <summary>
    /// Serializes quest conditions through visitor dispatch. Bind sets the target writer and can be
    /// called again to reuse the same instance for another stream.
    /// </summary>
    class QuestConditionWriter : IQuestConditionVisitor
    {
        private ByteWriter _writer;

        public QuestConditionWriter() {}

        public void Bind(ByteWriter writer)
        {
            _writer = writer;
        }

        public void Visit(CompleteQuestCondition condition)
        {
            // Tag 1 is followed by the required quest ids as a length-prefixed list.
            _writer.Write7BitEncodedInt(1);
            _writer.WriteInt32SWithLen(condition.Ids);
        }

        public void Visit(CompleteCampaignLevelCondition condition)
        {
            _writer.Write7BitEncodedInt(2);
            _writer.Write7BitEncodedInt(condition.Campaign);
            _writer.Write7BitEncodedInt(condition.Level);
        }

        public void Visit(PutTreasureAction condition)
        {
            _writer.Write7BitEncodedInt(3);
            _writer.WriteResources(condition.Resources);
        }

        public void Visit(TakeTreasureCondition condition)
        {
            // Conditions that store no data write only their tag, so the type alone identifies
            // them in the stream.
            _writer.Write7BitEncodedInt(4);
        }

        public void Visit(SpawnMonsterAction condition)
        {
            _writer.Write7BitEncodedInt(5);
            _writer.WriteInt32SWithLen(condition.Monsters);
        }

        public void Visit(KillMonsterCondition condition)
        {
            _writer.Write7BitEncodedInt(6);
        }

        public void Visit(TapCloseCondition condition)
        {
            _writer.Write7BitEncodedInt(7);
        }

        public void Visit(StayCondition condition)
        {
            _writer.Write7BitEncodedInt(8);
        }

        public void Visit(KillCountCondition condition)
        {
            _writer.Write7BitEncodedInt(9);
            _writer.Write7BitEncodedInt(condition.Monster);
            _writer.Write7BitEncodedInt(condition.Count);
        }

        public void Visit(QuestTakenCondition condition)
        {
            _writer.Write7BitEncodedInt(10);
            _writer.Write7BitEncodedInt(condition.Id);
        }

        public void Visit(WorkCondition condition)
        {
            _writer.Write7BitEncodedInt(11);
            _writer.WriteStringsWithLen(condition.Works);
        }

        public void Visit(BuildCondition condition)
        {
            _writer.Write7BitEncodedInt(12);
            _writer.WriteInt32SWithLen(condition.Descriptions);
            _writer.Write7BitEncodedInt(condition.Level);
            _writer.Write7BitEncodedInt(condition.Count);
        }

        public void Visit(MakeArmyCondition condition)
        {
            _writer.Write7BitEncodedInt(13);
            _writer.Write7BitEncodedInt(condition.Weight);
        }

        public void Visit(SetNameCondition condition)
        {
            _writer.Write7BitEncodedInt(14);
        }

        public void Visit(GiveUnitsAction condition)
        {
            _writer.Write7BitEncodedInt(15);
            _writer.Write7BitEncodedInt(condition.Description);
            _writer.Write7BitEncodedInt(condition.Level);
            _writer.Write7BitEncodedInt(condition.Count);
        }

        public void Visit(RevealCondition condition)
        {
            _writer.Write7BitEncodedInt(16);
        }

        public void Visit(GiveShieldAction condition)
        {
            _writer.Write7BitEncodedInt(17);
            _writer.WriteTimeSpan(condition.Duration);
        }

        public void Visit(PvpAttackCondition condition)
        {
            _writer.Write7BitEncodedInt(18);
            _writer.Write7BitEncodedInt(condition.Count);
        }

        public void Visit(RemoveFlyerCondition condition)
        {
            _writer.Write7BitEncodedInt(19);
            _writer.Write7BitEncodedInt(condition.Count);
        }
        
        public void Visit(GenerateFlyerAction condition)
        {
            _writer.Write7BitEncodedInt(20);
            // Each flyer entry is written as a pair of ints by ByteWriterUtils.WriteIntInt.
            _writer.WriteArray(condition.Flyers, ByteWriterUtils.WriteIntInt);
        }

        public void Visit(SinkUnitsCondition condition)
        {
            _writer.Write7BitEncodedInt(21);
        }
        
        public void Visit(SailingCondition condition)
        {
            _writer.Write7BitEncodedInt(22);
        }
        
        public void Visit(NeverCondition condition)
        {
            _writer.Write7BitEncodedInt(23);
        }

        public void Visit(GiveArtifactAction condition)
        {
            _writer.Write7BitEncodedInt(24);
            // Piece is narrowed to a signed byte, so only values from -128 to 127 survive the
            // round trip.
            _writer.WriteInt8((sbyte) condition.Piece);
        }

        public void Visit(ManyMonstersCondition condition)
        {
            _writer.Write7BitEncodedInt(25);
            _writer.WriteArray(condition.Areas, ByteWriterUtils.Write7BitEncodedInt);
            _writer.Write7BitEncodedInt(condition.Monster);
            _writer.Write7BitEncodedInt(condition.Count);
        }

        public void Visit(ZorgWaveCondition condition)
        {
            // Tags are fixed identifiers in the stream. Changing or reusing a number changes what
            // stored data means.
            _writer.Write7BitEncodedInt(27);
            _writer.Write7BitEncodedInt(condition.Level);
        }

        public void Visit(FillUnitsCondition condition)
        {
            _writer.Write7BitEncodedInt(28);
        }
    }

    /// <summary>
    /// The quest configuration item: the quest array plus the lookups derived from it whenever
    /// Quests is assigned.
    /// </summary>
    public class QuestConfig : ConfigItem
    {
        public const uint Sign = 3643670543u;

        private Quest[] _quests;
        private readonly Dictionary<int, Quest> _id2Quest = new Dictionary<int, Quest>();
        private readonly Dictionary<string, Quest> _name2Quest = new Dictionary<string, Quest>();
        /// <summary>
        /// Counts PvE quests per name stem, where the stem is produced by Quest.CutName.
        /// </summary>
        private readonly Dictionary<string, int> _sausageLength = new Dictionary<string, int>();
        public int TutorialVersion;

        public QuestConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
        : base(logFactory, ConfigItemId.Quest, Sign, new ConfigSerialization<QuestConfig>(ioProvider))
        {
        }

        public Quest[] Quests
        {
            get { return _quests; }
            // Assigning a new array rebuilds every lookup and the Descendants tree. Editing the
            // array in place does not refresh them.
            set
            {
                _quests = value;
                InitQuests();
            }
        }

        public Quest this[string name]
        {
            get
            {
                Quest quest;
                if (_name2Quest.TryGetValue(name, out quest))
                {
                    return quest;
                }
                // An unknown name throws KeyNotFoundException, whereas the id indexer falls back
                // to null.
                throw new KeyNotFoundException(string.Format("Quest not found: '{0}'", name));
            }
        }

        public Quest this[int id]
        {
            get { return _id2Quest.GetOrDefault(id, null); }
        }

        public bool HasQuest(int id)
        {
            return _id2Quest != null && _id2Quest.ContainsKey(id);
        }

        public bool HasQuest(string name)
        {
            return _name2Quest != null && _name2Quest.ContainsKey(name);
        }

        /// <summary>
        /// Clears and refills the lookups in array order. Dictionary.Add throws ArgumentException
        /// on a repeated id or name, so both must be unique across the array.
        /// </summary>
        private void InitQuests()
        {
            _id2Quest.Clear();
            _name2Quest.Clear();
            _sausageLength.Clear();

            if (_quests != null)
            {
                for (int i = 0; i != _quests.Length; i++)
                {
                    Quest quest = _quests[i];
                    _id2Quest.Add(quest.Id, quest);
                    _name2Quest.Add(quest.Name, quest);
                    if (quest.IsPve())
                    {
                        // Example: the PvE quests "forest1", "forest2" and "forest10" all add to
                        // the "forest" count, giving 3.
                        _sausageLength.Increase(Quest.CutName(quest.Name), 1);
                    }
                }
                // The tree is built only when the array is non-null; assigning null leaves every
                // lookup empty.
                BuildTree();
            }
        }

        public int SausageLength(string key)
        {
            return _sausageLength.GetOrDefault(key, 0);
        }

        /// <summary>
        /// Recomputes Descendants for all quests. It adds an edge from each prerequisite id to
        /// every quest whose start condition requires it, then runs a memoized depth-first search
        /// from every quest.
        /// </summary>
        public void BuildTree()
        {
            // Clearing
            foreach (Quest quest in Quests)
            {
                // The reset is needed because Dfs treats a non-null Descendants as already
                // computed. Without it, stale results would be kept.
                quest.Descendants = null;
            }

            // Building dependency graph
            var graph = new Dictionary<int, List<int>>();
            foreach (Quest quest in Quests)
            {
                var condition = quest.StartCondition as CompleteQuestCondition;
                if (condition != null)
                {
                    int[] ids = condition.Ids;
                    foreach (int i in ids)
                    {
                        // A quest that lists its own id is skipped, so it never becomes its own
                        // descendant.
                        if (i != quest.Id)
                        {
                            if (!graph.ContainsKey(i))
                            {
                                graph.Add(i, new List<int>());
                            }
                            graph[i].Add(quest.Id);
                        }
                    }
                }
            }
            foreach (Quest quest in Quests)
            {
                Dfs(quest, graph);
            }
        }

        /// <summary>
        /// Collects the direct successors and their descendants, then sorts them. Example: if quest
        /// 2 requires 1 and quest 3 requires 2, the graph is {1:[2], 2:[3]}, giving Descendants
        /// 1:[2,3], 2:[3], 3:[]. A quest reachable through two paths is added once per path.
        /// </summary>
        private void Dfs(Quest quest, Dictionary<int, List<int>> g)
        {
            // This memoization means each quest is expanded only once per BuildTree call.
            if (quest.Descendants != null)
            {
                return;
            }

            var used = new List<int>();

            List<int> succ;
            if (g.TryGetValue(quest.Id, out succ))
            {
                foreach (int i in succ)
                {
                    Quest q = this[i];
                    Dfs(q, g);
                    used.Add(i);
                    used.AddRange(q.Descendants);
                }
            }

            used.Sort();
            quest.Descendants = used.ToArray();
        }
    }

    /// <summary>
    /// A condition that is met when the quest context reports the quest with the given Id as taken.
    /// </summary>
    public class QuestTakenCondition : IQuestCondition
    {
        public int Id;

        public QuestTakenCondition(int id)
        {
            Id = id;
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            return quests.IsTaken(Id);
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
