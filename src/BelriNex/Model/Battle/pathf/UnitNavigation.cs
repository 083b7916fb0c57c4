/*
 * Keeps the battle's pathfinding navigators, created lazily per unit description or per damage
 * mask, and forwards object changes to them as invalidations. Navigator caps rebuilds per tick:
 * once three validations have reported work, new navigators are not created and invalid ones are
 * withheld unless forced. Tick resets that count, so it must run once per tick.
 * UnitNavigatorAir.Init resets distances, building ids, weights and wave owners over the whole map
 * or a bound, stamps in target buildings, and on a full pass gathers the starting front.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Battle;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle.pathf
{
    public class UnitNavigation
    {
        /// <summary>
        /// Bit flags for cell types; TypeAllBuildings combines to 632 and TypeStd to 112.
        /// </summary>
        public const int TypeObstacle = 1 << 9;
        public const int TypeGeneric = 1 << 6;
        public const int TypeResource = 1 << 5;
        public const int TypeTower = 1 << 4;
        public const int TypeWall = 1 << 3;
        public const int TypeAttackers = 1 << 2;

        public const int TypeAllBuildings = TypeWall | TypeTower | TypeResource | TypeGeneric | TypeObstacle;
        public const int TypeStd = TypeGeneric | TypeTower | TypeResource;

        /// <summary>
        /// Ground navigators by unit description; air descriptions are stored as null, so the loops
        /// below skip nulls.
        /// </summary>
        private Dictionary<UnitDescription, UnitNavigatorBase> navigators;
        UnitNavigatorAir _navigatorAir;
        Battle _battle;
        DefendersMap _defenderMap;
        /// <summary>
        /// Validations this tick that returned true, compared against ValidatesInOneTick.
        /// </summary>
        int _validatesThisTick;
        /// <summary>
        /// Within this class, only InvalidateHeavy changes this, when found paths are to be
        /// dropped.
        /// </summary>
        internal int Mod;
        public int PathsThisTick;

        const int ValidatesInOneTick = 3;

        internal UnitNavigatorAir NavigatorAir
        {
            get
            {
                var n = _navigatorAir;
                if (n == null)
                    _navigatorAir = n = new UnitNavigatorAir(_battle.Config.Unit[6], _battle);
                return n;
            }
        }

        public UnitNavigation(Battle battle)
        {
            _battle = battle;
            navigators = new Dictionary<UnitDescription, UnitNavigatorBase>();
        }

        /// <summary>
        /// force bypasses both budget checks, and noValidate returns the navigator without
        /// validating it. Creating a navigator is not counted; only a Validate call that returns
        /// true adds to the tick's count.
        /// </summary>
        public UnitNavigatorBase Navigator(UnitDescription unit, bool force = false, bool noValidate = false)
        {
            UnitNavigatorBase nav;
            if (!navigators.TryGetValue(unit, out nav))
            {
                if (!force && _validatesThisTick >= ValidatesInOneTick)
                    return null;
                InitNavigator(unit);
                nav = navigators[unit];
            }
            if (!force && nav.Invalid && _validatesThisTick >= ValidatesInOneTick)
                return null;
            if (!noValidate)
                if (nav.Validate())
                    _validatesThisTick++;
            return nav;
        }

        public DefendersMap DefendersNavigationMap()
        {
            if (_defenderMap == null)
                _defenderMap = new DefendersMap(_battle);
            return _defenderMap;
        }


        private Dictionary<DamageBits, UnitNavigatorBase> _antiDefenders = new Dictionary<DamageBits, UnitNavigatorBase>();

        /// <summary>
        /// The budget is checked only when a navigator for this mask is created; an existing one is
        /// always validated, and its result is not counted.
        /// </summary>
        public UnitNavigatorBase AntiDefendersMeleeNavigator(DamageBits damage)
        {
            UnitNavigatorBase nav;
            if (!_antiDefenders.TryGetValue(damage, out nav))
            {
                if (_validatesThisTick >= ValidatesInOneTick)
                    return null;
                nav = new UnitNavigatorMeleeAntiDefenders(_battle, damage);
                _antiDefenders[damage] = nav;
            }
            nav.Validate();
            return nav;
        }

        public IMapDebug DebugNavigator()
        {
            // The dictionary indexer throws KeyNotFoundException if no navigator for
            // Config.Unit[3] has been created yet.
            return navigators[_battle.Config.Unit[3]];
        }

        /// <summary>
        /// Picks the navigator by the first matching test: IsAir, then IsKamikadzee, then
        /// HasSpecificTarget, else the standard UnitNavigator.
        /// </summary>
        private void InitNavigator(UnitDescription desc)
        {
            if (desc.IsAir())
                navigators[desc] = null;
            else if (desc.IsKamikadzee())
                navigators[desc] = new UnitNavigatorKamikadzee(desc, _battle);
            else if (desc.HasSpecificTarget)
                navigators[desc] = new UnitNavigatorTargeted(desc, _battle);
            else
                navigators[desc] = new UnitNavigator(desc, _battle);
        }

        /// <summary>
        /// Анализирует какое-то множество объектов (целей, походу).
        /// </summary>
        public void InvalidateOnRemove(List<BattleObject> removedObjects)
        {
            List<int> remIds = null;
            if (removedObjects.Count > 0)
                remIds = removedObjects.Where(o => o is BattleBuilding || o is BattleUnit && o.Side == BattleSide.Defender).Select(o => o.Id).ToList();
            if (remIds == null || remIds.Count == 0)
                return;
            foreach (var nav in navigators.Values)
            {
                if (nav != null)
                    nav.Invalidate(remIds);
            }
            foreach (var nav in _antiDefenders.Values)
            {
                nav.Invalidate(remIds);
            }
        }

        /// <summary>
        /// Both navigator groups get a heavy invalidation; Mod changes only when found paths should
        /// be dropped.
        /// </summary>
        public void InvalidateHeavy(bool invalidateFoundPaths = false)
        {
            if (invalidateFoundPaths)
                Mod++;
            foreach (var nav in _antiDefenders.Values) 
                nav.InvalidateHeavy();
            foreach (var nav in navigators.Values)
                if (nav != null)
                    nav.InvalidateHeavy();
        }

        public void InvalidateDeferred(int id)
        {
            foreach (var nav in _antiDefenders.Values)
                nav.InvalidateDeferred(id);
            foreach (var nav in navigators.Values)
                if (nav != null)
                    nav.InvalidateDeferred(id);
        }

        public void Invalidate(BattleObject o)
        {
            // Attacker-side objects never trigger invalidation. The defenders map is invalidated
            // for buildings other than walls and traps, if it exists.
            if (o.Side == BattleSide.Attacker)
                return; // кемп нельзя
            if (_defenderMap != null && o is BattleBuilding
                && o.Type != BattleObjectType.BldWall && o.Type != BattleObjectType.BldTrap)
                _defenderMap.Invalidate();
            bool defUnit = o.Type == BattleObjectType.DefenderUnit;
            // A defender unit invalidates only anti-defender navigators whose damage mask overlaps
            // the unit's received damage bits; any other object invalidates all of them. The cast
            // holds because every value here is created as UnitNavigatorMeleeAntiDefenders.
            foreach (var nav in _antiDefenders.Values)
            {
                if (!defUnit || (((UnitNavigatorMeleeAntiDefenders)nav).Damage
                    & ((BattleUnit)o).Description.ReceiveDamageBits) != 0)
                        nav.Invalidate(o.Id);
            }
            // Defender units stop here, leaving the ground navigators untouched.
            if (defUnit)
                return;
            foreach (var nav in navigators.Values)
            {
                if (nav != null)
                    nav.Invalidate(o.Id);
            }
        }

        public void Tick()
        {
            PathsThisTick = 0;
            _validatesThisTick = 0;
        }

        public static UnitNavigatorBase CurrentDebugNavigator;
    }

    public sealed class UnitNavigator : UnitNavigatorBase
    {
        internal UnitNavigator(UnitDescription unit, Battle battle)
            : base(unit, battle)
        {
            // Builds the full map at construction, outside the per-tick validation count.
            Init(null, true);
        }
    }

    public sealed class UnitNavigatorAir : UnitNavigatorBase
    {
        public UnitNavigatorAir(UnitDescription unit, Battle battle)
            : base(unit, battle)
        {
            Init(null, true);
        }

        /// <summary>
        /// bound limits the reset and rebuild to a local rectangle; full also resets Map and
        /// WaveIds and gathers the front.
        /// </summary>
        protected override void Init(Rect? bound = null, bool full = false)
        {
            // The attack range gets 0.1 added before use.
            FInt range = ModelBattleUtils.UnitAttackRange(Battle, Unit) + (FInt)0.1f;

            this.InitFronts();

            if (full)
            {
                Map.Fill(int.MaxValue);
                WaveIds.Fill(0);
            }

            if (!bound.HasValue)
            {
                BldIds.Fill(0);
                Weights.Fill(0);
                ArrayUtils.Fill(DistMap, int.MaxValue);
            }
            else
            {
                BldIds.FillRectLocal(bound.Value, 0);
                Weights.FillRectLocal(bound.Value, 0);
                Rect rr = bound.Value;
                rr.FillInner(DistMap, int.MaxValue, Map.W);
            }

            // Margin in local cells for skipping buildings: a range of 3.1 gives ceil(6.2) + 2 =
            // 9.
            int insertDist = (range * 2).Ceil() + 2;

            _targetTempList.Clear();
            UnitBehaviourUtils.TargetBuildings(Unit, Battle, _targetTempList);
            foreach (BattleBuilding b in _targetTempList)
            {
                Rect rect = b.RectTiles();
                Rect buildRect = PFMap.MakeDoublePrecisionRect(rect);
                // With a bound, only buildings whose rectangle, widened by insertDist, reaches the
                // bound are stamped again.
                if (bound.HasValue && !buildRect.Expand(insertDist).Intersects(bound.Value))
                    continue;
                // Melee units go through AddWithColliders. Other units get Map cells within the
                // doubled range set to 0 and BldIds set to the building id, with DistMap passed
                // along.
                if (Unit.IsMelee())
                    AddWithColliders(buildRect, b, b.Id, 0, bound, range);
                else
                {
                    Map.FillInnerRangeLocal(buildRect, range * 2, 0, bound);

                    BldIds.FillInnerRangeLocal(buildRect, range * 2, b.Id, bound, DistMap);
                }
            }

            if (full)
            {
                int[] blds = BldIds._map;
                int[] waves = WaveIds._map;
                int[] map = Map._map;

                // Each cell that a building reached and whose Map value is 0 takes that building
                // id as its wave owner.
                for (int i = 0; i < blds.Length; i++)
                {
                    int b = blds[i];
                    if (b != 0 && map[i] == 0)
                        waves[i] = b;
                }
            }

            if (full) // hole map was inited
            {
                // Zero cells that border a non-zero cell become the starting front before
                // MakeMapInit runs.
                Map.FillFront(Front);
                this.MakeMapInit(int.MaxValue);
            }
        }

        /// <summary>
        /// Cleared at the start of each Init and refilled by TargetBuildings, so one list serves
        /// every call.
        /// </summary>
        private readonly List<BattleObject> _targetTempList = new List<BattleObject>();
    }
}
