/*
 * Holds and changes a player's sea-map state and answers questions about it. The layout comes from
 * the config selected by MapVersion. The per-player sets and timers here hide or replace that
 * content, and the indexer merges the two. Player actions (Reveal, Collect, Work) check their
 * conditions first and change state only when doIt is true. Voyage outcomes arrive through the
 * IPvePathContext members (the path is built with this map as its context), and monster spawns
 * arrive through IGenerationContext. Every change ends in Modified and then raises the matching
 * event.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Pve
{
    /// <summary>
    /// A player's state on the sea map: the ship and its path, revealed and explored cells, taken
    /// treasures, defeated fights, mine and work timers and the monsters spawned by the areas.
    /// Cells whose ExploreTime is zero are visible from the start; the others are revealed one by
    /// one, each bit of RevealedMask standing for the cell Y * Cols + X.
    /// </summary>
    public class PveMap : IPveMap, IPvePathContext, IGenerationContext<int>
    {
        /// <summary>
        /// Time of each area's next monster generation, indexed by area id. CompleteInit sizes it
        /// to MaxAreaId + 1.
        /// </summary>
        [Version(6)]
        public DateTime[] NextGeneration = new DateTime[0];
        public PveShip Ship { get; private set; }
        public PvePath Path { get; private set; }
        /// <summary>
        /// Bit set of revealed cells, grown on demand by SetRevealed. A missing word reads as all
        /// hidden.
        /// </summary>
        [Version(1)]
        public List<uint> RevealedMask = new List<uint>();
        /// <summary>
        /// Cells that are explored but not yet revealed. SetRevealed removes a cell from this set
        /// whenever the cell's revealed state changes.
        /// </summary>
        public HashSet<Vector> ExploredSet = new HashSet<Vector>();
        [Version(2)]
        public HashSet<int> PickedSet = new HashSet<int>();
        [Version(3)]
        public IDictionary<int, DateTime> LastCollect = new Dictionary<int, DateTime>();
        [Version(4)]
        public HashSet<int> DefeatedSet = new HashSet<int>();
        [Version(5)]
        public IDictionary<Vector, ICellContent> Dynamic = new Dictionary<Vector, ICellContent>();
        [Version(7)]
        public IDictionary<int, DateTime> LastWork = new Dictionary<int, DateTime>();
        [Version(8)]
        public int MapVersion;

        public Quests Quests { get; set; }

        public event Action<Vector> CellRevealed;
        public event Action<Vector, PveTreasure> TreasurePicked;
        public event Action<Vector, PveFight, bool> FightCompleted;
        public event Action<Vector, PveWork> WorkCompleted;

        private readonly ILogger _log;
        private readonly IPveContext _context;
        /// <summary>
        /// A single checker is reused for every cell read and is bound to this map in the
        /// constructor.
        /// </summary>
        private readonly CellContentChecker _checker = new CellContentChecker();

        public PveMap(LogMaker.Factory logFactory, IPveContext context)
        {
            _log = LogMaker.GetClassLogger(logFactory, typeof(PveMap));
            _context = context;
            _checker.Bind(this);
            // The path is built with this map as its context, and the ship is given that path.
            Path = new PvePath(logFactory, context, this);
            Ship = new PveShip(logFactory, context, Path);
        }

        public PveConfig PveConfig => _context.Config.Pve;
        /// <summary>
        /// Every layout query goes through MapVersion, so changing it changes rows, columns and
        /// cells together.
        /// </summary>
        public PveMapConfig ConfigMap => PveConfig.Map(MapVersion);
        public int Rows => ConfigMap.Rows;
        public int Cols => ConfigMap.Cols;
        public PveStatus Status => Path.Status;
        public Vector Position => Path.Position;
        public Vector Destination => Path.Destination;
        private DateTime Now => _context.Now;

        /// <summary>
        /// The configured cell with its content replaced by the spawned one, if any; content that
        /// is used up (a defeated fight, a taken treasure, a done work) reads as null.
        /// </summary>
        public MapCell this[Vector point]
        {
            get
            {
                var cell = ConfigMap.GetCell(point);
                ICellContent content;
                if (Dynamic.TryGetValue(point, out content))
                    cell.Content = content;
                if (cell.Content != null)
                {
                    // Result is read right after Accept because the same checker instance serves
                    // every lookup.
                    cell.Content.Accept(_checker);
                    cell.Content = _checker.Result;
                }
                return cell;
            }
        }

        public bool Revealed(Vector point)
        {
            return Revealed(point.X, point.Y);
        }

        public bool Revealed(int x, int y)
        {
            var map = ConfigMap;
            if (!map.InMap(x, y))
                return false;
            // A cell with zero ExploreTime counts as revealed whatever the mask holds.
            if (map.Cells[y][x].ExploreTime == TimeSpan.Zero)
                return true;
            // For example, with 10 columns the cell (3, 4) has index 43, so it lives in word 1 at
            // bit 11.
            var index = y * map.Cols + x;
            var word = index / 32;
            // A word beyond the end of the list means the bit was never set.
            return word < RevealedMask.Count && (RevealedMask[word] & (1u << (index % 32))) != 0;
        }

        public void SetRevealed(Vector point, bool value)
        {
            // Nothing happens when the state already matches or the point is outside the map, so
            // no event fires twice for one cell.
            if (Revealed(point) == value || !ConfigMap.InMap(point))
                return;
            var index = point.Y * Cols + point.X;
            var word = index / 32;
            // Pads the mask with empty words up to the word that holds this cell.
            while (RevealedMask.Count <= word)
                RevealedMask.Add(0);
            if (value)
                RevealedMask[word] |= 1u << (index % 32);
            else
                RevealedMask[word] &= ~(1u << (index % 32));
            // The explored mark is cleared on any change of state, whether the cell is revealed or
            // hidden.
            ExploredSet.Remove(point);
            Modified();
            if (value)
            {
                // The context and CellRevealed are told only about reveals, never about a cell
                // being hidden.
                _context.Revealed();
                if (CellRevealed != null)
                    CellRevealed(point);
            }
        }

        public void RevealAll()
        {
            // Goes through SetRevealed for every cell, so each newly revealed cell raises its own
            // event and cells that are already visible raise none.
            for (var y = 0; y != Rows; ++y)
                for (var x = 0; x != Cols; ++x)
                    SetRevealed(new Vector(x, y), true);
        }

        public bool Explored(Vector point)
        {
            return ExploredSet.Contains(point);
        }

        public void SetExplored(Vector point)
        {
            // Adding a cell a second time is ignored and does not flag the map.
            if (ExploredSet.Add(point))
                Modified();
        }

        /// <summary>
        /// Opens an explored cell.
        /// </summary>
        public PveReply Reveal(Vector point, bool doIt)
        {
            // The checks run in this order, so a cell that is both revealed and explored reports
            // NotAvailable.
            if (Revealed(point))
                return PveReply.NotAvailable;
            if (!Explored(point))
                return PveReply.NotExplored;
            if (doIt)
                SetRevealed(point, true);
            return PveReply.Success;
        }

        public bool Defeated(int fight)
        {
            return DefeatedSet.Contains(fight);
        }

        public bool Picked(int treasure)
        {
            return PickedSet.Contains(treasure);
        }

        /// <summary>
        /// A mine gives again once CollectInterval has passed since it was last collected.
        /// </summary>
        public bool Collectable(int mine)
        {
            DateTime last;
            // For example, with a one-hour interval, a mine collected at time T can be collected
            // again from T plus one hour.
            return !LastCollect.TryGetValue(mine, out last) || last + ConfigMap.CollectInterval <= Now;
        }

        /// <summary>
        /// Collects a revealed mine into the player's storages, or a revealed remote treasure
        /// into the ship's hold.
        /// </summary>
        public PveReply Collect(Vector point, bool doIt)
        {
            if (!Revealed(point))
                return PveReply.NotRevealed;
            var content = this[point].Content;
            var treasure = content as PveTreasure;
            // A remote treasure skips the cooldown and storage checks and goes straight into the
            // hold.
            if (treasure != null && treasure.Remote)
            {
                if (doIt)
                    Pick(point, treasure);
                return PveReply.Success;
            }
            var mine = content as PveMine;
            if (mine == null)
                return PveReply.NotExist;
            if (!Collectable(mine.Id))
                return PveReply.NotAvailable;
            var resources = mine.Resources;
            // A dry run of the add tells whether the storages have room. Nothing changes yet.
            if (!_context.AddResource(ref resources, false))
                return PveReply.StorageFilled;
            if (doIt)
            {
                // The value is read again from the mine because the check took it by ref and may
                // have changed it.
                resources = mine.Resources;
                _context.AddResource(ref resources, true);
                // The cooldown starts at the moment of collection.
                LastCollect[mine.Id] = Now;
                Modified();
            }
            return PveReply.Success;
        }

        /// <summary>
        /// Starts a work next to the ship; the ship must stand still and be able to sail.
        /// </summary>
        public PveReply Work(Vector point, bool doIt)
        {
            if (!Revealed(point))
                return PveReply.NotRevealed;
            var work = this[point].Content as PveWork;
            if (work == null)
                return PveReply.NotExist;
            DateTime last;
            // A work whose recharge since its last completion has not yet run out is refused.
            if (LastWork.TryGetValue(work.Id, out last) && last + work.Recharge > Now)
                return PveReply.NotAvailable;
            if (Path.Sailing)
                return PveReply.Sailing;
            // The work must be on the ship's cell or on a neighbouring one.
            if (point != Path.Position && !point.IsNeighbor(Path.Position))
                return PveReply.TooFar;
            var canSail = Ship.CanSail;
            if (canSail != PveReply.Success)
                return canSail;
            if (doIt)
                Path.BeginWork(work.Id);
            return PveReply.Success;
        }

        public bool CouldDefeat(PveFight fight)
        {
            return fight.CouldDefeat(_context.Config, Ship.Units, Ship.ClanUnits);
        }

        public void AddDynamic(Vector point, ICellContent content)
        {
            Dynamic[point] = content;
            Modified();
        }

        /// <summary>
        /// Units used in a campaign battle fought by the ship's army leave the ship.
        /// </summary>
        public void AttackDone(Weapon[] usedUnits, Weapon[] clanUnits)
        {
            // A null argument is treated as an empty list.
            Ship.RemoveUnits(usedUnits ?? Weapon.EmptyWeapons, clanUnits ?? Weapon.EmptyWeapons);
            Ship.Cleanup();
        }

        public void SinkUnits()
        {
            // Does nothing on an empty ship, so the map is flagged only when something was
            // removed.
            if (!Ship.HasUnits)
                return;
            Ship.Units.Clear();
            Ship.ClanUnits.Clear();
            Modified();
        }

        /// <summary>
        /// In the tutorial an empty ship at home is filled, free, with the first unit the player
        /// has learned, as many as its room takes.
        /// </summary>
        public void FillUnitsInTutorial()
        {
            var ship = _context.Ship;
            // Does nothing when the context has no ship, when units are already aboard, or when
            // the path is away from home.
            if (ship == null || Ship.HasUnits || !Path.AtHome)
                return;
            // Units are tried in config order. The first learned unit with a positive weight is
            // the one used.
            foreach (var unit in _context.Config.Unit.Descriptions)
            {
                var level = _context.LearnedLevel(WeaponType.Unit, unit.Id);
                if (level <= 0 || unit.Weight <= 0)
                    continue;
                // For example, room 20 and weight 3 give 6 units, and the remaining room stays
                // free.
                var count = ship.Room / unit.Weight;
                // If the chosen unit does not fit even once, no other unit is tried.
                if (count <= 0)
                    return;
                Ship.Units.Add(new Weapon(WeaponType.Unit, unit.Id, level, count));
                Modified();
                return;
            }
        }

        public void CreateDefault(int mapVersion)
        {
            // All per-player state is cleared before CompleteInit, so every area timer is rebuilt
            // and set to now.
            MapVersion = mapVersion;
            RevealedMask.Clear();
            ExploredSet.Clear();
            PickedSet.Clear();
            DefeatedSet.Clear();
            LastCollect.Clear();
            LastWork.Clear();
            Dynamic.Clear();
            NextGeneration = new DateTime[0];
            Ship.Reset();
            Path.CreateDefault();
            CompleteInit(_log);
            Modified();
        }

        public void Reset()
        {
            CreateDefault(MapVersion);
            // The path is reset after the defaults are in place.
            Path.Reset();
        }

        /// <summary>
        /// After loading: places a new path at HQ and gives every area a generation timer.
        /// </summary>
        public void CompleteInit(ILogger log)
        {
            Path.CompleteInit();
            var areas = ConfigMap.Areas;
            // Area ids index the timer array directly, so it needs MaxAreaId + 1 entries. With no
            // areas it is empty.
            var count = areas == null ? 0 : ConfigMap.MaxAreaId + 1;
            if (NextGeneration == null || NextGeneration.Length != count)
            {
                var old = NextGeneration ?? new DateTime[0];
                NextGeneration = new DateTime[count];
                // Timers that already existed keep their value and new ones start at now. For
                // example, 3 old timers and a MaxAreaId of 4 give 5 entries, and the last two are
                // due at once.
                for (var i = 0; i != count; ++i)
                    NextGeneration[i] = i < old.Length ? old[i] : Now;
                log.Info("{0}) Generation timers for {1} areas", _context.Name, count);
            }
        }

        /// <summary>
        /// On enter the voyage is brought up to now and the areas spawn their monsters.
        /// </summary>
        public void Enter(DateTime now)
        {
            // The path catches up before any spawn, so Generate sees the ship's current position
            // and route.
            Path.Complete(false, false);
            var areas = ConfigMap.Areas;
            if (areas == null)
                return;
            // The seed mixes the player's seed with the low 32 bits of the time's ticks.
            var random = new SimpleRandom(_context.Seed ^ (int) now.Ticks);
            foreach (var area in areas)
            {
                // Areas whose id has no timer are skipped.
                if (area.Key >= NextGeneration.Length)
                    continue;
                // The timer is passed by ref so the generator can move it forward in place.
                if (area.Value.Generation.Process(now, ref NextGeneration[area.Key], area.Key, this, random))
                    Modified();
            }
        }

        public void SkipTime(TimeSpan duration)
        {
            Path.SkipTime(duration);
            // Pulls every pending timer earlier by the duration. A MaxValue timer, and one that
            // would fall below MinValue, stay as they are.
            for (var i = 0; i != NextGeneration.Length; ++i)
                if (NextGeneration[i] != DateTime.MaxValue && DateTime.MinValue + duration < NextGeneration[i])
                    NextGeneration[i] -= duration;
            // Cooldown start times move back by the same amount, so a one-hour skip shortens each
            // remaining cooldown by one hour.
            Shift(LastCollect, duration);
            Shift(LastWork, duration);
            Modified();
        }

        private static void Shift(IDictionary<int, DateTime> times, TimeSpan duration)
        {
            // The keys are copied first because writing to a dictionary while enumerating it
            // throws.
            foreach (var key in new List<int>(times.Keys))
                times[key] -= duration;
        }

        /// <summary>
        /// Breadth-first search over revealed sea cells; the result starts with from and ends
        /// with to.
        /// </summary>
        public bool FindPath(IList<Vector> result, Vector from, Vector to)
        {
            return FindPath(result, from, to, null, false);
        }

        /// <summary>
        /// Like FindPath, but avoids the given cells and the fights the ship could not win; the
        /// result holds the steps after from.
        /// </summary>
        public bool FindSafePath(IList<Vector> result, Vector from, Vector to, ICollection<Vector> avoid)
        {
            if (!FindPath(result, from, to, avoid, true))
                return false;
            // Removes from itself. When from equals to, the result ends up empty.
            result.RemoveAt(0);
            return true;
        }

        private bool FindPath(IList<Vector> result, Vector from, Vector to, ICollection<Vector> avoid, bool safe)
        {
            // prev serves both as the visited set and as the back links. from points to itself as
            // the root.
            result.Clear();
            var prev = new Dictionary<Vector, Vector>();
            var queue = new Queue<Vector>();
            prev[from] = from;
            queue.Enqueue(from);
            while (queue.Count > 0)
            {
                var p = queue.Dequeue();
                // Because the search is breadth-first, the first time to is dequeued the path has
                // the fewest steps.
                if (p == to)
                {
                    var path = new List<Vector>();
                    // Walks back from to along prev, then reverses. When from equals to, the
                    // result is just from.
                    for (var c = to; c != from; c = prev[c])
                        path.Add(c);
                    path.Add(from);
                    for (var i = path.Count - 1; i >= 0; --i)
                        result.Add(path[i]);
                    return true;
                }
                foreach (var d in PveMapConfig.Neighbors)
                {
                    var n = p + d;
                    // Cells outside the map count as not revealed, so the search stays within
                    // bounds.
                    if (prev.ContainsKey(n) || !Revealed(n))
                        continue;
                    var cell = this[n];
                    // Isles are never entered. Avoided cells are skipped, except the destination
                    // itself.
                    if (cell.Isle || avoid != null && n != to && avoid.Contains(n))
                        continue;
                    var fight = cell.Content as PveFight;
                    // In safe mode an unwinnable fight blocks its cell, even when that cell is the
                    // destination.
                    if (safe && fight != null && !CouldDefeat(fight))
                        continue;
                    prev[n] = p;
                    queue.Enqueue(n);
                }
            }
            // The queue is exhausted, so to is unreachable and result stays empty.
            return false;
        }

        void IPvePathContext.ResetWork(int work)
        {
            // A work left unfinished may be started again at once.
            LastWork.Remove(work);
        }

        void IPvePathContext.Pickup(PveTreasure treasure, PveEvent evt, IList<PveEvent> events)
        {
            // The event records what was picked before Pick changes state and raises
            // TreasurePicked.
            evt.Content = new PvePickedTreasure { Resources = treasure.Resources };
            events.Add(evt);
            Pick(evt.Position, treasure);
        }

        private void Pick(Vector point, PveTreasure treasure)
        {
            // A spawned treasure simply disappears. A configured one is remembered by id so the
            // indexer hides it.
            if (Dynamic.ContainsKey(point))
                Dynamic.Remove(point);
            else
                PickedSet.Add(treasure.Id);
            Ship.AddResources(treasure.Resources);
            Modified();
            if (TreasurePicked != null)
                TreasurePicked(point, treasure);
        }

        void IPvePathContext.CompleteWork(int id, PveEvent evt, IList<PveEvent> events)
        {
            var work = ConfigMap.Work(id);
            // Setting this time starts the recharge that Work checks.
            LastWork[id] = Now;
            Ship.AddResources(work.Reward);
            evt.Content = new PveWorkComplete { Resources = work.Reward, Artifact = work.Artifact };
            events.Add(evt);
            Modified();
            if (WorkCompleted != null)
                WorkCompleted(evt.Position, work);
        }

        /// <summary>
        /// The ship wins when CouldDefeat says so. Either way the monsters strike at random
        /// units until their power, scaled by LoseMultiplier (VulnerabilityLoseMultiplier when
        /// the ship carries units the first monster is weak to), is spent.
        /// </summary>
        void IPvePathContext.Fight(PveFight fight, PveEvent evt, IList<PveEvent> events)
        {
            var point = evt.Position;
            var monsters = PveConfig.Monsters;
            // Winning is decided from the units aboard before any are lost in this fight.
            var win = CouldDefeat(fight);
            // A positive UnitsWeightAgains selects the vulnerability multiplier.
            var multiplier = Ship.UnitsWeightAgains(fight.FirstMonsterId) > 0 ? monsters.VulnerabilityLoseMultiplier : monsters.LoseMultiplier;
            // The multiplier is a percentage: power 500 with a multiplier of 150 gives 750 to
            // spend on hits.
            var power = fight.MonsterPower(monsters) * multiplier / 100;
            var lostUnits = new List<Weapon>();
            var lostClanUnits = new List<Weapon>();
            // Seeded from the player's seed, the cell and the time, so each fight draws its own
            // sequence.
            var random = new SimpleRandom(_context.Seed ^ (point.X << 16) ^ point.Y ^ (int) Now.Ticks);
            // Each round strikes a random unit. The loop ends when the power is spent, when no
            // units are left, or when a hit removes nothing, which keeps it from looping forever.
            for (var count = Ship.CountUnits(); power > 0 && count > 0; count = Ship.CountUnits())
            {
                var hit = Ship.RemoveUnit(random.Next(count), lostUnits, lostClanUnits, power, random);
                if (hit <= 0)
                    break;
                power -= hit;
                Ship.Cleanup();
            }
            var reward = new Resources();
            if (win)
            {
                // Only a win clears the fight. A loss leaves it on the map and gives no reward.
                if (Dynamic.ContainsKey(point))
                    Dynamic.Remove(point);
                else
                    DefeatedSet.Add(fight.Id);
                reward = fight.Reward(monsters);
                Ship.AddResources(reward);
            }
            evt.Content = new PveFightResult
            {
                Win = win,
                Monsters = fight.Monsters,
                Reward = reward,
                LostUnits = lostUnits.ToArray(),
                LostClanUnits = lostClanUnits.ToArray()
            };
            events.Add(evt);
            Modified();
            if (FightCompleted != null)
                FightCompleted(point, fight, win);
        }

        int IGenerationContext<int>.Count(int area)
        {
            var count = 0;
            // Only spawned cells holding a fight are counted, not configured fights.
            foreach (var cell in ConfigMap.Areas[area].Cells)
                if (Dynamic.ContainsKey(cell) && this[cell].Content is PveFight)
                    ++count;
            return count;
        }

        /// <summary>
        /// Spawns one of the area's monsters on a random empty sea cell of the area, away from
        /// the ship and its path.
        /// </summary>
        bool IGenerationContext<int>.Generate(int area, IRandom random)
        {
            var config = ConfigMap.Areas[area];
            if (config.Monsters == null || config.Monsters.Length == 0)
                return false;
            var free = new List<Vector>();
            foreach (var cell in config.Cells)
            {
                var c = this[cell];
                // A free cell is open sea with no content and nothing spawned, and it is neither
                // the ship's cell nor on its path.
                if (!c.Isle && c.Content == null && !Dynamic.ContainsKey(cell) && cell != Path.Position && !Path.OnPath(cell))
                    free.Add(cell);
            }
            if (free.Count == 0)
                return false;
            // The cell is drawn before the monster, so swapping the two draws changes what a given
            // random sequence spawns.
            this.Spawn(free[random.Next(free.Count)], config.Monsters[random.Next(config.Monsters.Length)]);
            return true;
        }

        /// <summary>
        /// Every change passes through here so the context records that the map changed.
        /// </summary>
        private void Modified()
        {
            _context.SetMapModified();
        }
    }
}
