/*
 * Achievements tracks one user's progress for every AchievementId in an array. Its constructor
 * subscribes to city, user and PvE map events, which feed Add, Set and SetLevel. Each of these
 * goes through Modify with a modifier strategy: Apply updates the stored value, then the level
 * rises while the next configured level counts as achieved. After that the state is stored, the
 * user's achievement block is marked modified, and Complete fires once per gained level. Collect
 * later pays gems and experience for levels that have been reached but not yet claimed.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public class Achievements
    {
        readonly User _user;
        /// <summary>
        /// One slot per AchievementId, indexed by the enum cast to int; a default slot means level
        /// 0, value 0, nothing collected.
        /// </summary>
        public readonly AchievementState[] States = new AchievementState[EnumUtils.MapSize<AchievementId>()];

        public Achievements(User user)
        {
            _user = user;

            // User.City, its Buildings and Obstacles, and Pve.Map must already exist when this
            // constructor runs.
            user.City.Buildings.Changed += BuildingChanged;
            user.City.Obstacles.Removed += ObstacleRemoved;
            user.InfoUpdated += InfoUpdated;
            user.City.AttackComplete += AttackComplete;
            user.City.DefenceComplete += DefenceComplete;
            user.Pve.Map.CellRevealed += CellRevealed;
        }

        public AchievementState this[AchievementId index]
        {
            get { return States[(int) index]; }
        }

        public event System.Action<AchievementId, int> Complete;


        #region Clear & Change

        public void Reset()
        {
            // Clearing to the default also zeroes Collected, and no Complete events fire.
            for (var i = 0; i != States.Length; ++i) States[i] = default(AchievementState);
            Modified();
        }

        public void Reset(AchievementId achievement)
        {
            States[(int) achievement] = default(AchievementState);
            Modified();
        }

        public void Add(AchievementId achievement, long value)
        {
            Modify(achievement, value, AchievementAdder.Instance);
        }

        public void Set(AchievementId achievement, long value)
        {
            Modify(achievement, value, AchievementSetter.Instance);
        }

        public void SetLevel(AchievementId achievement, int value)
        {
            Modify(achievement, value, AchievementLevelSetter.Instance);
        }

        public ChangeCityReply ClientSetLevel(AchievementId achievement, int value)
        {
            // Always refuses, so a client request cannot set an achievement level.
            return ChangeCityReply.NotAvailable;
        }

        public ChangeCityReply Collect(AchievementId achievement, bool doIt)
        {
            var state = States[(int) achievement];
            // Collected counts claimed levels and must stay below Level. With Level 3 and
            // Collected 1, one call pays the rewards of config level 2.
            if (state.Collected >= state.Level) return ChangeCityReply.NotAvailable;
            if (doIt)
            {
                // Collected is incremented before indexing, so configs[0] is never paid out; level
                // 0 is the unreached baseline. When doIt is false the call only reports whether
                // collecting is possible.
                state.Collected += 1;
                var configs = ConfigLevels(achievement);
                _user.City.Resources.Add(ResourceId.Gems, configs[state.Collected].Gems, ResourceChangeReason.Achievement);
                _user.AddExperience(configs[state.Collected].Exp);
                // state is a local copy of the struct, so it has to be written back into the
                // array.
                States[(int) achievement] = state;
                Modified();
            }
            return ChangeCityReply.Success;
        }

        #endregion

        public void CheckRevealIslands()
        {
            // Runs only while the achievement is unreached. It needs a "fisher" entry in the
            // island table and every one of its cells revealed; a missing entry or any hidden cell
            // leaves the level unchanged.
            var state = this[AchievementId.RevealFisherIsland];
            if (state.Level != 0)
                return;
            Vector[] cells;
            if (!_user.Pve.Map.ConfigMap.Islands.TryGetValue("fisher", out cells))
                return;
            for (var i = 0; i != cells.Length; ++i)
                if (!_user.Pve.Map.Revealed(cells[i]))
                    return;

            SetLevel(AchievementId.RevealFisherIsland, 1);
        }

        void Achieved(AchievementId achievement, int level)
        {
            Modified();
            // Copying the delegate to a local means the null check and the call see the same
            // handler list.
            var action = Complete;
            if (action != null)
                action(achievement, level);
        }

        void Modified()
        {
            _user.SetModified(UserBlock.Achievement);
        }

        void Modify(AchievementId achievement, long value, IAchievementModifier modifier)
        {
            var configs = ConfigLevels(achievement);
            var state = States[(int) achievement];
            if (modifier.Apply(ref state, value))
            {
                // Example with config values [0, 10, 50, 100], starting at level 0 and value 0:
                // Add 60 sets value 60, passes 10 and 50 but not 100, so the level ends at 2 and
                // Complete fires for levels 1 and 2.
                var oldLevel = state.Level;
                while (state.Level + 1 < configs.Length && modifier.Achieved(state, configs[state.Level + 1], value)) ++state.Level;
                // The comparison covers Level and Value only, so an Apply that changes nothing,
                // such as a level setter at or below the current level, neither stores the state
                // nor marks the block modified.
                if (States[(int) achievement] != state)
                {
                    States[(int) achievement] = state;
                    Modified();
                }
                // Events are raised only after the new state is stored, so handlers read the
                // updated level.
                while (oldLevel != state.Level)
                    Achieved(achievement, ++oldLevel);
            }
        }

        AchievementLevel[] ConfigLevels(AchievementId achievement)
        {
            // Config levels are indexed by achievement; within each array, index 0 is the baseline
            // and index n describes level n.
            return _user.Config.Achievement.Achievements[(int) achievement];
        }

        void ObstacleRemoved(Obstacle obstacle, System.DateTime when, Cost reward)
        {
            Add(AchievementId.Obstacles, 1);
        }

        void BuildingChanged(Building building, BuildingChangeReason reason)
        {
            if (reason == BuildingChangeReason.Constructed)
            {
                var conf = _user.Config.Building;
                // Only completed construction counts, and Set is a high-water mark, so a lower
                // building level never reduces progress.
                if (building.DescriptionId == conf[SpecialBuilding.GoldStorage].Id)
                    Set(AchievementId.GoldStorage, building.Level);
                else if (building.DescriptionId == conf[SpecialBuilding.Hq].Id)
                    Set(AchievementId.Hq, building.Level);
                else if (building.DescriptionId == conf[SpecialBuilding.Factory].Id)
                {
                    var units = ConfigLevels(AchievementId.Units);
                    // For the Units achievement, each config level's Value is a unit id. The loop
                    // grants levels in order until a unit needs a higher producer level than this
                    // factory has: with units needing 1, 2 and 4 and a level 3 factory, it stops
                    // at level 2.
                    for (var i = this[AchievementId.Units].Level + 1; i < units.Length; ++i)
                    {
                        var u = units[i].Value;
                        var udesc = _user.Config.Unit[u];
                        if (udesc.ProducerLevel > building.Level)
                            break;
                        SetLevel(AchievementId.Units, i);
                    }
                }
            }
        }

        void InfoUpdated()
        {
            // Set ignores values at or below the stored one, so a falling rating does not lower
            // this achievement.
            Set(AchievementId.Rating, _user.Rating);
        }

        void AttackComplete(BattleSummary summary, BattleDamage damage, bool pve)
        {
            // PvE battles never count toward these achievements.
            if (pve)
                return;

            Add(AchievementId.StealGold, (int) summary.Resources.Gold);
            Add(AchievementId.StealSteam, (int) summary.Resources.Steam);
            if (summary.AttackerWon)
                Add(AchievementId.WinAttack, 1);

            var building = _user.Config.Building;
            for (var i = 0; i != damage.BuildingId.Length; ++i)
                if (damage.BuildingDamage[i] == 100)
                {
                    var b = damage.BuildingId[i];
                    if (b == building[SpecialBuilding.Builder].Id)
                        Add(AchievementId.DestroyBuilder, 1);
                    else if (b == building[SpecialBuilding.Hq].Id)
                        Add(AchievementId.DestroyHq, 1);
                    else if (b == building[SpecialBuilding.Wall].Id)
                        Add(AchievementId.DestroyWall, 1);
                    else if (b == building[SpecialBuilding.TurretMortar].Id)
                        Add(AchievementId.DestroyMortar, 1);
                }
        }

        void DefenceComplete(BattleSummary summary)
        {
            if (summary.DefenderWon)
                Add(AchievementId.WinDefence, 1);
        }

        void CellRevealed(Vector v)
        {
            // Gives the revealed share as a whole percent: 45 revealed of 300 hidden gives 4500 /
            // 300 = 15. Multiplying by 100L does the arithmetic in long, and HiddenCells must be
            // nonzero.
            Set(AchievementId.RevealMap, _user.Statistics[StatisticId.PveRevealed] * 100L / _user.Pve.Map.ConfigMap.HiddenCells);
            CheckRevealIslands();
        }
    }

    public struct AchievementState
    {
        public int Level;
        public long Value;
        // Не входит в операцию
        public int Collected;

        public static bool operator ==(AchievementState lhs, AchievementState rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(AchievementState lhs, AchievementState rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Collected takes no part in equality, so Modify treats two states differing only in
        /// Collected as unchanged.
        /// </summary>
        public bool Equals(AchievementState other)
        {
            return Level == other.Level && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is AchievementState && Equals((AchievementState) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses the same two fields as Equals, keeping equal states' hashes equal.
                return (Level*397) ^ Value.GetHashCode();
            }
        }
    }

    abstract class AchievementValueModifier : IAchievementModifier
    {
        #region IAchievementModifier Members

        public abstract bool Apply(ref AchievementState state, long value);

        public bool Achieved(AchievementState state, AchievementLevel level, long value)
        {
            // For the value-based modifiers a level is reached once the accumulated Value meets
            // that level's threshold; the value argument is unused here.
            return state.Value >= level.Value;
        }

        #endregion
    }

    class AchievementAdder : AchievementValueModifier
    {
        public static readonly AchievementAdder Instance = new AchievementAdder();

        #region IAchievementModifier Members

        public override bool Apply(ref AchievementState state, long value)
        {
            // Adding zero reports no change, so Modify skips the level checks entirely.
            if (value != 0)
            {
                state.Value += value;
                return true;
            }
            return false;
        }

        #endregion
    }

    class AchievementSetter : AchievementValueModifier
    {
        public static readonly AchievementSetter Instance = new AchievementSetter();

        #region IAchievementModifier Members

        public override bool Apply(ref AchievementState state, long value)
        {
            // Only a larger value counts: with a stored Value of 5, Set 3 or Set 5 changes
            // nothing.
            if (value > state.Value)
            {
                state.Value = value;
                return true;
            }
            return false;
        }

        #endregion
    }

    class AchievementLevelSetter : IAchievementModifier
    {
        public static readonly AchievementLevelSetter Instance = new AchievementLevelSetter();

        #region IAchievementModifier Members

        public bool Apply(ref AchievementState state, long value)
        {
            // Apply always reports a change and leaves Value untouched; the level rise is decided
            // entirely by Achieved.
            return true;
        }

        public bool Achieved(AchievementState state, AchievementLevel level, long value)
        {
            // Modify calls this with the not-yet-raised state, so the level climbs one step at a
            // time until it equals value or the config runs out, and it never goes down.
            return state.Level < value;
        }

        #endregion
    }
}
