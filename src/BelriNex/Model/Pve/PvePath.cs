/*
 * Tracks one ship's PvE voyage on a grid map: its position, a planned route, an optional route
 * home, a work job and an event log. Start holds the begin time of the current step, and
 * DateTime.MaxValue there means idle. SetPath or BeginWork start a voyage, and Complete later
 * advances it step by step, moving Start on by each finished step so the next one is timed from
 * where the last ended. TimeStop, CalcPath and Play run the same sequence without side effects to
 * predict times and events. Each change of state calls Modified to flag the shared map as changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Pve
{
    public class PvePath
    {
        [Version(1)]
        public Vector Position;
        /// <summary>
        /// Planned route. After SetPath, Points[0] is the cell the voyage began on and PointIndex
        /// is the next cell to sail to, so the route is used up when PointIndex equals
        /// Points.Count.
        /// </summary>
        public IList<Vector> Points = new List<Vector>();
        /// <summary>
        /// Begin time of the current step; DateTime.MaxValue means not sailing (see Sailing).
        /// </summary>
        public DateTime Start;
        [Version(3, 4)]
        public bool __IgnoreThisTreasure;
        [Version(5)]
        public bool __Return;
        [Version(6)]
        public int PointIndex;
        [Version(7)]
        public SeenPath Seen;
        [Version(8)]
        public int Work;

        [Version(2, 3)]
        public IList<int> __PickableList = DropList<int>.Instance;
        [Version(4)]
        public IList<PveEvent> Events = new List<PveEvent>();
        /// <summary>
        /// Route home filled by DoReturnToBase; while it holds cells, ProcessPosition skips cell
        /// contents, so fights and treasures are ignored on the way back.
        /// </summary>
        public IList<Vector> Return = new List<Vector>();

        private readonly ILogger _log;
        private readonly IPveContext _context;
        private readonly IPvePathContext _pathContext;

        public PvePath(LogMaker.Factory logFactory, IPveContext context, IPvePathContext pathContext)
        {
            _log = logFactory.GetClassLogger(typeof(PvePath));
            _context = context;
            _pathContext = pathContext;
            // (-1, -1) marks a position that was never set; CompleteInit checks X < 0 and places
            // the ship at HQ.
            Position = new Vector(-1, -1);
        }

        private PveConfig PveConfig => _context.Config.Pve;
        public Vector HqPosition => _pathContext.ConfigMap.Hq;

        public event Action PositionChanged;
        public event Action SailStarted;

        public bool Sailing => Start != DateTime.MaxValue;

        public bool AtHome => Position == _pathContext.ConfigMap.Hq;

        public PveStatus Status
        {
            get
            {
                // The checks run in priority order: a running job hides the route, and a return
                // trip hides a fight on the current cell.
                if (!Sailing)
                    return PveStatus.Idle;
                if (Work != 0)
                    return PveStatus.Work;
                // A return trip is in progress while cells remain after PointIndex.
                if (Return.Count > PointIndex)
                    return PveStatus.Return;
                ICellContent content = _pathContext[Position].Content;
                if (content is PveFight)
                    return PveStatus.Fight;
                // Points left to sail to give Sail; once the route is used up, the ship waits for
                // its neighbors to be explored.
                return Points.Count != PointIndex ? PveStatus.Sail : PveStatus.Explore;
            }
        }

        public DateTime StepTimeStop
        {
            get
            {
                PveStatus status = Status;
                switch (status)
                {
                    case PveStatus.Idle:
                        return DateTime.MinValue;
                    case PveStatus.Sail:
                    case PveStatus.Return:
                        // A leg's duration depends on the departure cell and the current hold,
                        // given as Load with no extra resources.
                        return Start + _pathContext.ConfigMap.CalcSailTime(Position, _pathContext.Ship.Load(Resources.Empty));
                    case PveStatus.Fight:
                        return Start + ((PveFight)_pathContext[Position].Content).Time(_context.Config.Pve.Monsters);
                    case PveStatus.Explore:
                        return Start + ExploreTime(Position);
                    case PveStatus.Work:
                        return Start + _pathContext.ConfigMap.Work(Work, true).Time;
                }
                throw new Exception(string.Format("Unexpected status: {0}", status));
            }
        }

        public Vector Destination => Points.Count <= 0 ? Position : Points[Points.Count-1];

        public TimeSpan StepTimeLeft
        {
            get
            {
                DateTime stepTimeStop = StepTimeStop;
                // Idle yields DateTime.MinValue as a marker, which maps to zero here instead of a
                // large negative span.
                if (stepTimeStop == DateTime.MinValue)
                    return TimeSpan.Zero;
                // Clamped to zero once the step is overdue but Complete has not yet run.
                return (stepTimeStop - Now).Max(TimeSpan.Zero);
            }
        }

        private DateTime Now => _context.Now;

        public PveState State()
        {
            // The array copies keep the snapshot independent of later route changes.
            var result = new PveState
            {
                Rows = _pathContext.ConfigMap.Rows,
                Position = Position,
                Start = Start,
                Points = Points.ToArray(),
                PointIndex = PointIndex,
                Return = Return.ToArray(),
                Work = Work,
                Stop = TimeStop(false),
                FullStop = TimeStop(true),
            };
            return result;
        }

        public void Reset()
        {
            // Puts the ship back at HQ, idle, with an empty route and log, and tells listeners the
            // position changed.
            Work = 0;
            PointIndex = 0;
            Seen = new SeenPath();
            Return.Clear();
            Points.Clear();
            Start = DateTime.MaxValue;
            _log.Info("{0}) Reset", _context.Name);
            Position = HqPosition;
            Events.Clear();
            Modified();
            if (PositionChanged != null)
                PositionChanged();
        }

        public Cost ImmediateCompleteCost(bool withExploring)
        {
            // At HQ level 1 or below, finishing at once is free.
            if (_context.HqLevel <= 1)
                return new Cost(ResourceId.Gems, 0);
            // The price is computed from the time left on the whole voyage, as TimeLeft gives it.
            Cost result = _context.Config.Building.ImmediateCostSail(TimeLeft(withExploring), ImmediateType.Default, 1);
            return result;
        }

        public TimeSpan TimeLeft(bool withExploring = false)
        {
            TimeSpan result = (TimeStop(withExploring) - Now).Max(TimeSpan.Zero);
            return result;
        }

        /// <summary>
        /// Predicts how long a candidate route from the current Position takes, without changing
        /// state, and fills output with the load before each leg plus the final load, so output
        /// ends with points.Count + 1 entries. Rewards from earlier cells raise the load on later
        /// legs. Example: for two points, output holds the load leaving Position, the load leaving
        /// the first point, and the load on arrival at the second.
        /// </summary>
        public TimeSpan CalcPath(ICollection<int> output, IList<Vector> points)
        {
            TimeSpan result = TimeSpan.Zero;
            Vector pos = Position;
            TimeSpan time;
            Resources res;
            // The current cell's own content is counted first.
            ProcessPosition(pos, out time, out res, false, false);
            result += time;
            output.Clear();
            for (int i = 0; i < points.Count; i++)
            {
                Vector v = points[i];
                int load = _pathContext.Ship.Load(res);
                output.Add(load);
                // Sail time uses the departure cell and the load carried, taken before the arrival
                // cell's reward is added.
                result += _pathContext.ConfigMap.CalcSailTime(pos, load);
                pos = v;
                Resources r;
                ProcessPosition(pos, out time, out r, false, false);
                res += r;
                result += time;
            }
            output.Add(_pathContext.Ship.Load(res));
            return result;
        }

        public DateTime TimeStop(bool withExploring)
        {
            // An idle ship's voyage ends now.
            if (!Sailing)
                return Now;
            DateTime stop = Start;
            Vector pos = Position;
            if (Work != 0)
            {
                stop += _pathContext.ConfigMap.Work(Work, true).Time;
            }
            else
            {
                Resources res = Resources.Empty;
                IList<Vector> points = Return.Count <= 0 ? Points : Return;
                // The loop starts one index before PointIndex, so the first pass only processes
                // the current cell with no sailing; each later pass sails from pos and then
                // processes the arrival. Example: Points [A, B, C], PointIndex 1, Position A gives
                // Start + time(A) + sail(A) + time(B) + sail(B) + time(C). During a return,
                // ProcessPosition yields zero, so only sail times add up.
                for (int i = PointIndex - 1; i < points.Count; ++i)
                {
                    if (i >= PointIndex)
                    {
                        stop += _pathContext.ConfigMap.CalcSailTime(pos, _pathContext.Ship.Load(res));
                        pos = points[i];
                    }
                    Resources r;
                    TimeSpan time;
                    ProcessPosition(pos, out time, out r, false, false);
                    res += r;
                    stop += time;
                }
            }
            // Exploring at the final cell lasts as long as its slowest neighbor (see ExploreTime).
            if (withExploring)
            {
                TimeSpan exploreTime = ExploreTime(pos);
                stop += exploreTime;
            }
            return stop;
        }

        public void ExploringInfo(IList<KeyValuePair<Vector, TimeSpan>> result)
        {
            result.Clear();
            // Exploring happens only after the last route point is reached.
            if (!Sailing || Points.Count != PointIndex)
                return;
            for (int i = 0; i != PveMapConfig.Neighbors.Length; ++i)
            {
                Vector n = Position + PveMapConfig.Neighbors[i];
                if (!ShouldExplore(n))
                    continue;
                // Each neighbor finishes at Start plus its own explore time; finished ones are
                // left out.
                TimeSpan exploreTime = Start + _pathContext[n].ExploreTime - Now;
                if (exploreTime > TimeSpan.Zero)
                    result.Add(new KeyValuePair<Vector, TimeSpan>(n, exploreTime));
            }
        }

        public bool ShouldExplore(Vector n)
        {
            // Cells whose explore time is TimeSpan.MaxValue are never explored, and cells off the
            // map, revealed or already explored are skipped as well.
            return _pathContext.ConfigMap.InMap(n) && !_pathContext.Revealed(n) && !_pathContext.Explored(n) && _pathContext[n].ExploreTime != TimeSpan.MaxValue;
        }

        /// <summary>
        /// Neighbors are explored side by side from Start, so the wait is the longest single
        /// explore time, and zero when no neighbor qualifies.
        /// </summary>
        public TimeSpan ExploreTime(Vector position)
        {
            TimeSpan result = TimeSpan.Zero;
            for (int d = 0; d != PveMapConfig.Neighbors.Length; ++d)
            {
                Vector n = position + PveMapConfig.Neighbors[d];
                if (!ShouldExplore(n)) continue;
                result = result.Max(_pathContext[n].ExploreTime);
            }
            return result;
        }

        public void CreateDefault()
        {
            Start = DateTime.MaxValue;
            _log.Info("{0}) CreateDefault", _context.Name);
            Position = HqPosition;
        }

        /// <summary>
        /// A ship whose position was never set after construction is placed at HQ, idle.
        /// </summary>
        public void CompleteInit()
        {
            if (Position.X < 0)
                CreateDefault();
        }

        public void SetSeen(SeenPath value)
        {
            Seen = value;
            Modified();
        }

        /// <summary>
        /// With doIt false, this and the other PveReply methods only run their checks, so a caller
        /// can ask whether the action would succeed.
        /// </summary>
        public PveReply ClearEvents(bool doIt)
        {
            if (doIt)
            {
                Events.Clear();
                Modified();
            }
            return PveReply.Success;
        }

        public PveReply ResetPath(bool doIt)
        {
            // A return trip can't be cancelled while cells remain on it.
            if (Sailing && Return.Count > PointIndex)
                return PveReply.Returning;
            if (doIt)
            {
                if (Work != 0)
                {
                    // A running job is handed back to the path context before it is dropped.
                    _pathContext.ResetWork(Work);
                    Work = 0;
                }
                Return.Clear();
                Points.Clear();
                Seen = new SeenPath();
                PointIndex = 0;
                Events.Clear();
                Start = DateTime.MaxValue;
                _log.Info("{0}) ResetPath", _context.Name);
                Modified();
            }
            return PveReply.Success;
        }

        public PveReply SetPath(IList<Vector> path, DateTime now, bool doIt)
        {
            if (Sailing && Return.Count > PointIndex)
                return PveReply.Returning;
            if (AtHome)
            {
                PveReply result = _pathContext.Ship.CanSail;
                if (result != PveReply.Success)
                    return result;
            }

            Vector pos = Position;
            // Position itself isn't in the set, so only repeats inside path are refused.
            var crossCheck = new HashSet<Vector>();
            // Each step must be revealed, exactly one orthogonal move from the previous cell
            // (Manhattan distance 1), not an isle, and not a repeat; checking starts at the
            // current Position.
            for (int i = 0; i != path.Count; ++i)
            {
                Vector v = path[i];
                if (!_pathContext.Revealed(v))
                    return PveReply.NotRevealed;
                Vector p = v - pos;
                int dist = Math.Abs(p.X) + Math.Abs(p.Y);
                if (dist != 1)
                    return PveReply.InvalidMove;
                if (_pathContext[v].Isle)
                    return PveReply.CrossIsle;
                if (!crossCheck.Add(v))
                    return PveReply.SelfCross;
                pos = v;
            }

            if (doIt)
            {
                if (Work != 0)
                {
                    _pathContext.ResetWork(Work);
                    Work = 0;
                }
                Seen = new SeenPath();
                Return.Clear();
                // SetPoints puts Position in front of path, so PointIndex 1 is the first move.
                SetPoints(path);
                Events.Clear();
                // The voyage clock starts now, which makes Sailing true.
                Start = Now;
                Modified();
                if (SailStarted != null)
                    SailStarted();
            }
            return PveReply.Success;
        }

        public PveReply ImmediateComplete(bool withExploring, bool doIt)
        {
            if (!Sailing)
                return PveReply.NotAvailable;
            Cost cost = ImmediateCompleteCost(withExploring);
            if (!_context.CanPay(cost))
                return PveReply.NoResources;
            if (doIt)
            {
                _context.Pay(cost);
                // forced makes every pending step finish at once.
                Complete(true, withExploring);
            }
            return PveReply.Success;
        }

        public void SkipTime(TimeSpan duration)
        {
            if (!Sailing)
                return;
            // Moving Start back makes every pending step that much further along on the next
            // Complete.
            Start -= duration;
            Modified();
        }

        public bool OnPath(Vector v)
        {
            return Points.IndexOf(v) >= 0 || Return.IndexOf(v) >= 0;
        }

        /// <summary>
        /// Simulates the rest of the route without changing state and reports predicted events and
        /// their times to listener. It stops early when the ship would sail on with a full hold or
        /// meet a fight the units can't win, then adds the trip home; otherwise it reports
        /// exploring results. A running job reports nothing.
        /// </summary>
        public void Play(Action<PvePlayEvent, DateTime> listener)
        {
            if (!Sailing)
                return;
            if (Work != 0)
                return;

            TimeSpan time = TimeSpan.Zero;
            Vector pos = Position;
            TimeSpan at;
            Resources res;
            ProcessPosition(pos, out at, out res, false, false);
            time += at;

            // Copied once and passed to every simulated fight.
            var units = new List<Weapon>(_pathContext.Ship.Units);
            var clanUnits = new List<Weapon>(_pathContext.Ship.ClanUnits);
            bool stop = false;
            for (int i = PointIndex; i < Points.Count; ++i)
            {
                Vector p = Points[i];
                int load = _pathContext.Ship.Load(res);
                time += _pathContext.ConfigMap.CalcSailTime(pos, load);
                pos = p;
                Resources r;
                ProcessPosition(pos, out at, out r, false, false);
                res += r;
                time += at;
                // Compared using the load carried on the leg just sailed, before the new cell's
                // reward.
                if (load >= _pathContext.Ship.HoldCapacity)
                {
                    listener(PvePlayEvent.HoldFull, Start + time);
                    stop = true;
                    break;
                }
                MapCell cell = _pathContext[pos];
                var fight = cell.Content as PveFight;
                if (fight != null)
                {
                    if (!fight.CouldDefeat(_context.Config, units, clanUnits))
                    {
                        stop = true;
                        break;
                    }
                }
            }
            if (stop)
            {
                var path = new List<Vector>();
                // The return time adds each cell's SailTime along the found path; with no path,
                // nothing is reported.
                if (_pathContext.FindPath(path, pos, _pathContext.ConfigMap.Hq))
                {
                    foreach (Vector v in path)
                    {
                        time += _pathContext[v].SailTime;
                    }
                    listener(PvePlayEvent.Returned, Start + time);
                }
            }
            else
            {
                TimeSpan exploreStop = time;
                for (int i = 0; i != PveMapConfig.Neighbors.Length; ++i)
                {
                    Vector n = pos + PveMapConfig.Neighbors[i];
                    if (!ShouldExplore(n))
                        continue;
                    MapCell cell = _pathContext[n];
                    // Neighbors explore side by side, so exploring ends with the latest neighbor.
                    TimeSpan exploreTime = time + cell.ExploreTime;
                    if (exploreTime > exploreStop)
                        exploreStop = exploreTime;
                    if (cell.Content is PveCampaign)
                        listener(PvePlayEvent.CampaignFound, Start + exploreTime);
                }
                // With nothing to explore, the ship is idle at the route's end, or has returned if
                // the route ends at HQ.
                if (exploreStop != time)
                    listener(PvePlayEvent.Explored, Start + exploreStop);
                else
                    listener(Points[Points.Count - 1] != _pathContext.ConfigMap.Hq ? PvePlayEvent.Idle : PvePlayEvent.Returned, Start + time);
            }
        }

        /// <summary>
        /// Advances the voyage up to Now, or to its end when forced. A job finishes first and then
        /// either sends the ship home or starts exploring. Otherwise the current cell is resolved,
        /// then each leg whose sail time has passed moves the ship. A fight that is not yet over
        /// halts progress until a later call. forcedExploring finishes exploring as well.
        /// </summary>
        public void Complete(bool forced, bool forcedExploring)
        {
            if (!Sailing)
                return;
            if (Work != 0)
            {
                PveWork work = _pathContext.ConfigMap.Work(Work, false);
                if (work == null)
                {
                    // An id with no config is dropped so the ship isn't stuck on it.
                    _log.Error("Doing unknown work: {0}", Work);
                    Work = 0;
                    Modified();
                }
                else if (forced || Start + work.Time <= Now)
                {
                    Work = 0;
                    AddStart(forced, work.Time);
                    _pathContext.CompleteWork(work.Id, CreateEvent(), Events);
                    Modified();

                    if (_pathContext.Ship.CanSail != PveReply.Success)
                        DoReturnToBase("work done");
                    else
                        Explore(forcedExploring);
                }
                return;
            }

            PveMapConfig map = _pathContext.ConfigMap;
            TimeSpan sailTime;
            Resources res;
            bool ok = ProcessPosition(Position, out sailTime, out res, forced, true);
            if (ok)
            {
                while (Sailing)
                {
                    // Re-read on every pass, because ProcessPosition may start a return trip,
                    // which switches to Return and resets PointIndex.
                    IList<Vector> points = Return.Count <= 0 ? Points : Return;
                    if (PointIndex >= points.Count)
                        break;
                    // A forced completion needs no wait, so the sail time is zero.
                    TimeSpan rawSail = !forced ? map.CalcSailTime(Position, _pathContext.Ship.Load(Resources.Empty)) : TimeSpan.Zero;
                    if (forced || Now >= Start + rawSail)
                    {
                        Position = points[PointIndex];
                        ++PointIndex;
                        // Start moves to the end of this leg, so the next step is timed from the
                        // arrival.
                        AddStart(forced, rawSail);
                        Modified();
                        if (PositionChanged != null)
                            PositionChanged();
                        ok = ProcessPosition(Position, out sailTime, out res, forced, true);
                        // A fight on the new cell is not over yet; a later call resumes from here.
                        if (!ok)
                            return;
                    }
                    else
                    {
                        // This leg has not finished yet.
                        return;
                    }
                }
                // DoReturnToBase may have ended the voyage; only a ship that is still sailing
                // explores.
                if (Sailing)
                    Explore(forcedExploring);
            }
        }

        internal void ReturnToBase(bool jump)
        {
            if (!jump)
            {
                Start = Now;
                DoReturnToBase("external");
                return;
            }
            // Start is cleared before ResetPath so its return-trip guard doesn't refuse.
            Start = DateTime.MaxValue;
            Position = _pathContext.ConfigMap.Hq;
            ResetPath(true);
            Modified();
        }

        private void AddStart(bool forced, TimeSpan time)
        {
            // A forced step ends now; otherwise Start moves on by the step's length. The MaxValue
            // check keeps an idle ship idle and avoids the exception DateTime throws when added
            // past MaxValue.
            if (forced)
                Start = Now;
            else if (Start != DateTime.MaxValue)
                Start += time;
        }

        private PveEvent CreateEvent()
        {
            // Records the ship's hold and units before the event changes them; ToArray copies the
            // lists.
            PveShip ship = _pathContext.Ship;
            var result = new PveEvent
            {
                Position = Position,
                HoldBeforeEvent = ship.Hold,
                UnitsBeforeEvent = ship.Units.ToArray(),
                ClanUnitsBeforeEvent = ship.ClanUnits.ToArray()
            };
            return result;
        }

        /// <summary>
        /// Resolves or predicts the content of one cell. With doIt false it only reports the cell's
        /// duration and reward. With doIt true it applies the fight or pickup and returns false
        /// only for a fight whose time hasn't passed. During a return trip, cells are skipped with
        /// zero time.
        /// </summary>
        private bool ProcessPosition(Vector position, out TimeSpan time, out Resources res, bool forced, bool doIt)
        {
            time = TimeSpan.Zero;
            res = new Resources();
            if (Return.Count > 0)
                return true;
            MapCell cell = _pathContext[position];
            ICellContent content = cell.Content;
            var fight = content as PveFight;
            if (fight != null)
            {
                PveMonsterConfig monsters = _context.Config.Pve.Monsters;
                time = fight.Time(monsters);
                res = fight.Reward(monsters);
                if (doIt)
                {
                    if (forced || Now >= Start + time)
                    {
                        _pathContext.Fight(fight, CreateEvent(), Events);
                        AddStart(forced, time);
                        Modified();
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                var treasure = content as PveTreasure;
                // Remote treasures are not picked up here.
                if (treasure != null && !treasure.Remote)
                {
                    if (doIt)
                    {
                        _pathContext.Pickup(treasure, CreateEvent(), Events);
                        Modified();
                    }
                    else
                    {
                        // Only the prediction reports the treasure's resources; a real pickup
                        // leaves res empty.
                        res = treasure.Resources;
                    }
                }
            }

            if (doIt)
            {
                // After a real event, a ship that can no longer sail heads home.
                PveReply result = _pathContext.Ship.CanSail;
                if (result != PveReply.Success)
                    DoReturnToBase("cannot sail: " + result);
            }
            return true;
        }

        internal void AddEvent(IPveEventContent content)
        {
            PveEvent e = CreateEvent();
            e.Content = content;
            Events.Add(e);
        }

        internal void BeginWork(int work)
        {
            Work = work;
            Start = Now;
            Modified();
        }

        private void SetPoints(IEnumerable<Vector> points)
        {
            // The route starts with the current cell, so Points[0] records where the voyage began
            // and PointIndex 1 is the first target.
            Points.Clear();
            Points.Add(Position);
            foreach (Vector v in points)
            {
                Points.Add(v);
            }
            PointIndex = 1;
            Modified();
        }

        private void Explore(bool forced)
        {
            // A voyage that already ended is not explored.
            if (Start == DateTime.MaxValue)
                return;
            bool ok = false;
            for (int i = 0; i != PveMapConfig.Neighbors.Length; ++i)
            {
                Vector n = Position + PveMapConfig.Neighbors[i];
                if (!ShouldExplore(n))
                    continue;
                if (forced || Now >= Start + _pathContext[n].ExploreTime)
                {
                    _pathContext.SetExplored(n);
                }
                else
                {
                    // A neighbor that is still exploring keeps the voyage running.
                    ok = true;
                }
            }
            // With every neighbor done, or none to explore, the voyage ends.
            if (!ok)
            {
                _log.Info("{0}) Nothing to explore, finishing: {1}, {2}, {3}", _context.Name, forced, Now.ToDebugString(), State());
                Start = DateTime.MaxValue;
                Modified();
            }
        }

        private void Modified()
        {
            _context.SetMapModified();
        }

        /// <summary>
        /// Fills Return with a path from Position to HQ and points PointIndex at its second cell,
        /// treating Return[0] as the current one. At HQ the voyage simply ends, and with no path
        /// the ship is moved straight to HQ. Start is only changed to end the voyage.
        /// </summary>
        private void DoReturnToBase(string reason)
        {
            _log.Info("{0}) Return to base: {1}, {2}, {3}", _context.Name, reason, Now.ToDebugString(), State());
            Return.Clear();
            Vector hq = HqPosition;
            if (Position == hq)
            {
                _log.Info("{0}) Return already home", _context.Name);
                Start = DateTime.MaxValue;
            }
            else if (!_pathContext.FindPath(Return, Position, hq))
            {
                Position = hq;
                Points.Clear();
                Start = DateTime.MaxValue;
                _log.Info("{0}) Find path home failed", _context.Name);
                if (PositionChanged != null)
                    PositionChanged();
            }
            else if (_pathContext[Position].Content is PveFight)
            {
                // On a fight cell the ship moves at once to Return[1], leaving the fight, and
                // Return[2] becomes the next target.
                PointIndex = 2;
                Position = Return[1];
            }
            else
            {
                PointIndex = 1;
            }
            Modified();
        }
    }
}
