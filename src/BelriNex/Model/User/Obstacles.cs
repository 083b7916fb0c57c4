/*
 * Keeps a city's obstacles in an indexed list and handles their creation, timed generation and
 * removal. Each obstacle stores its own list slot in Index: DoAdd sets it, and Remove and
 * RemoveGraves rewrite it when entries move. Fixed-position obstacles are also stamped into the
 * city mask. NextObstacle holds one due time per configured group; each group's Generation reads
 * and advances it, calling back through IGenerationContext (Count, Generate) into
 * PutRandomObstacle. Added, Changed and Removed report list changes, and Modified marks the
 * Obstacles block dirty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Random = Common.Nexus.Random;

namespace BelriNex.Model.User
{
    public class Obstacles : CityItem,
        IList<Obstacle>,
        IGenerationContext<int>
    {
        /// <summary>
        /// Static, so every instance shares it, and each constructor call assigns it again.
        /// </summary>
        private static ILogger _log;

        public Obstacles(LogMaker.Factory logFactory, City city) : base(city)
        {
            _log = LogMaker.GetClassLogger(logFactory, typeof(Obstacles));
        }

        private readonly List<Obstacle> _obstacles = new List<Obstacle>();
        /// <summary>
        /// Seeded generator used by Complete, Remove, GenerateFlyers and group generation;
        /// RandomSeed is only set by Reseed, so before a Reseed call it does not show the seed used
        /// here.
        /// </summary>
        private RandomProxy _random = new RandomProxy(new MersenneTwister((uint) Random.Seed));

        public event Action<Obstacle> Added;
        public event Action<Obstacle> Changed;
        public event Action<Obstacle, DateTime, Cost> Removed;
        public int Count => _obstacles.Count;
        public bool IsReadOnly => true;

        public int InitialVersion { get; internal set; }
        /// <summary>
        /// Indexed by group number (the ObstacleGroup value cast to int), one entry per element of
        /// Config.Obstacle.Groups.
        /// </summary>
        public DateTime[] NextObstacle { get; private set; }
        public bool TutorialGravesAdded { get; internal set; }
        public int RandomSeed { get; private set; }
        public int RandomStep => _random.Step;

        public void Reseed(int seed)
        {
            _random = new RandomProxy(new MersenneTwister((uint) seed));
            RandomSeed = seed;
        }

        /// <summary>
        /// Obstacles are placed before any group is scheduled, so the CountOfGroup inside
        /// SetNextObstacle already counts them. Each initial obstacle gets a random rotation, and a
        /// spot that fails the location check is logged and skipped.
        /// </summary>
        public override void CreateDefault1()
        {
            var obstacleConfig = Config.Obstacle;
            InitialVersion = obstacleConfig.InitialObstaclesVersion;
            var groups = Config.Obstacle.Groups;
            var n = groups.Length;
            NextObstacle = new DateTime[n];
            var now = DateTime.UtcNow;
            for (var i = 0; i != Config.Obstacle.InitialObstacles.Length; i++)
            {
                var ob = Config.Obstacle.InitialObstacles[i];
                PutObstacle(Config.Obstacle[ob.Description], ob.Position);
            }
            for (var i = 0; i != n; i++)
                SetNextObstacle(i, now);
        }

        /// <summary>
        /// Moving every due time earlier by the skipped duration makes the next generation pass
        /// behave as if that time had passed.
        /// </summary>
        public override void SkipTime(TimeSpan duration)
        {
            for (var i = 0; i != NextObstacle.Length; i++)
                NextObstacle[i] -= duration;
            Modified();
        }

        /// <summary>
        /// Re-resolves each obstacle's Description from its DescriptionId so existing obstacles
        /// pick up the reloaded config.
        /// </summary>
        public override void ConfigUpdated(ConfigItemId id)
        {
            if (id == ConfigItemId.Obstacle)
            {
                foreach (var obstacle in _obstacles)
                    obstacle.Description = Config.Obstacle[obstacle.DescriptionId];
            }
        }

        public bool Has(int[] descIds)
        {
            for (var i = 0; i < _obstacles.Count; i++)
            {
                if (descIds.Contains(_obstacles[i].DescriptionId))
                    return true;
            }
            return false;
        }

        public Obstacle GetFirst(int[] descIds)
        {
            for (var i = 0; i < _obstacles.Count; i++)
            {
                var ob = _obstacles[i];
                if (descIds.Contains(ob.DescriptionId))
                    return ob;
            }
            return null;
        }

        public Obstacle GetFirst(int descId)
        {
            for (var i = 0; i < _obstacles.Count; i++)
            {
                var ob = _obstacles[i];
                if (ob.DescriptionId == descId)
                    return ob;
            }
            return null;
        }

        /// <summary>
        /// Only the Airplanes group is processed here, only from HQ level 2, and with the seeded
        /// generator. Process gets the due time by ref so it can move it forward, and a true result
        /// marks the block modified.
        /// </summary>
        public override void Complete()
        {
            if (this.City.Buildings.HqLevel() >= 2)
            {
                if (Config.Obstacle.Groups[(int) ObstacleGroup.Airplanes].Generation.Process(Now, ref NextObstacle[(int) ObstacleGroup.Airplanes], (int) ObstacleGroup.Airplanes, this, _random))
                    Modified();
            }
        }

        public IEnumerator<Obstacle> GetEnumerator()
        {
            return _obstacles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _obstacles.GetEnumerator();
        }

        /// <summary>
        /// Returns the first obstacle whose rectangle contains the point, so where obstacles
        /// overlap the one with the lower index wins.
        /// </summary>
        public Obstacle At(FVector p)
        {
            for (var i = 0; i < _obstacles.Count; i++)
            {
                var ob = _obstacles[i];
                if (ob.Rect.Contains(p))
                    return ob;
            }
            return null;
        }

        public void Add(Obstacle item)
        {
            DoAdd(item);
        }

        /// <summary>
        /// Draws from StaticRandom rather than the seeded generator; a placement that finds no free
        /// spot still uses up one of the count attempts.
        /// </summary>
        public void SpawnGraves(int count)
        {
            for (var i = 0; i != count; i++)
                PutRandomObstacle((int) ObstacleGroup.Graves, StaticRandom.Instance);
            Modified();
        }

        /// <summary>
        /// Graves are added at rotation R0 only where the city accepts the rectangle; the tutorial
        /// flag is set even if none fit.
        /// </summary>
        public void AddGraves(FVector[] graves, bool tutorial)
        {
            if (tutorial)
                TutorialGravesAdded = true;
            var modified = false;
            var config = Config.Obstacle[(int) ObstacleIndex.Grave];
            foreach (var position in graves)
            {
                var ob = new Obstacle(config) { Position = position, Rotation = Rotation.R0 };
                if (City.CheckLocation(ob.Rect) == ChangeCityReply.Success)
                {
                    DoAdd(ob);
                    modified = true;
                }
            }
            if (modified)
                Modified();
        }

        /// <summary>
        /// Compacts the list in place, keeping survivors in order and updating their Index.
        /// Example: [A, Grave, B] moves B to slot 1, leaves newPos at 2 and then trims one entry.
        /// Each grave's mask is cleared while scanning, and the mask is checked once after the
        /// trim.
        /// </summary>
        public void RemoveGraves()
        {
            var newPos = 0;
            for (var i = 0; i != _obstacles.Count; i++)
            {
                var ob = _obstacles[i];
                if (ob.DescriptionId != (int) ObstacleIndex.Grave)
                {
                    if (newPos != i)
                    {
                        _obstacles[newPos] = ob;
                        ob.Index = newPos;
                    }
                    newPos++;
                }
                else
                    City.ClearMask(ob.ObjectRect(), true);
            }
            if (newPos != _obstacles.Count)
            {
                _obstacles.RemoveRange(newPos, _obstacles.Count - newPos);
                City.CheckMask();
                Modified();
                SetModified(UserBlock.Header);
            }
        }

        /// <summary>
        /// Empties the list and marks it modified without raising any of the events.
        /// </summary>
        void ICollection<Obstacle>.Clear()
        {
            _obstacles.Clear();
            Modified();
        }

        public bool Contains(Obstacle item)
        {
            return _obstacles.Contains(item);
        }

        public void CopyTo(Obstacle[] array, int arrayIndex)
        {
            _obstacles.CopyTo(array, arrayIndex);
        }

        public bool Remove(Obstacle item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The loop starts at group 1, so group 0 is never generated here, and Airplanes are
        /// skipped below HQ level 2. Unlike Complete, this path uses StaticRandom.
        /// </summary>
        public void Enter(DateTime now)
        {
            var obstacleConfig = Config.Obstacle;
            var allowAirPlanes = this.City.Buildings.HqLevel() >= 2;
            for (var i = 1; i != obstacleConfig.Groups.Length; i++)
            {
                if ((i == (int)ObstacleGroup.Airplanes) && (!allowAirPlanes))
                    continue;
                if (NextObstacle != null && obstacleConfig.Groups[i].Generation.Process(now, ref NextObstacle[i], i, this, StaticRandom.Instance))
                    Modified();
            }
        }

        public int IndexOf(Obstacle item)
        {
            return _obstacles.IndexOf(item);
        }

        public void Insert(int index, Obstacle item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public Obstacle this[int index]
        {
            get { return _obstacles[index]; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Runs only when the configured initial-obstacle version differs from the stored one.
        /// Obstacle workers are completed first, walking Workers from the end. Then every stored
        /// obstacle is discarded, and their old rectangles only decide which initial obstacles come
        /// back.
        /// </summary>
        public override void CompleteRead()
        {
            var obstacles = Config.Obstacle;
            if (obstacles.InitialObstaclesVersion != InitialVersion)
            {
                var workerIndex = City.Workers.Count;
                while (workerIndex-- > 0)
                {
                    var worker = City.Workers[workerIndex];
                    if (worker is WorkerObstacle)
                        worker.Complete(true);
                }
                var existingObstacles = _obstacles.ToArray();
                _obstacles.Clear();
                InitialVersion = obstacles.InitialObstaclesVersion;
                var potentialExistingObstacles = new List<InitialObstacle>();
                for (var i = 0; i != Config.Obstacle.InitialObstacles.Length; i++)
                {
                    var ob = Config.Obstacle.InitialObstacles[i];
                    var desc = obstacles[ob.Description];
                    var rect = FRect.FromCenterAndSize(ob.Position, desc.Size(Rotation.R0));
                    var obstacleExists = false;
                    var buildingExists = false;
                    // Only fixed-position entries are tested for overlap, so a non-fixed entry
                    // returns only when it is Important.
                    if (desc.FixedPosition)
                    {
                        foreach (var building in City.Buildings)
                        {
                            var buildingRect = building.Rect();
                            if (buildingRect.Intersects(rect))
                            {
                                buildingExists = true;
                                break;
                            }
                        }
                        foreach (var existing in existingObstacles)
                        {
                            var existingRect = existing.Rect;
                            if (existingRect.Intersects(rect))
                            {
                                obstacleExists = true;
                                break;
                            }
                        }
                    }
                    // Under a building, only Important obstacles survive, and they are moved
                    // later; otherwise an entry is kept where an old obstacle overlapped its spot
                    // or when it is Important.
                    if (buildingExists)
                    {
                        if (ob.Importance == ObstacleImportance.Important)
                            potentialExistingObstacles.Add(ob);
                    }
                    else if (obstacleExists || ob.Importance == ObstacleImportance.Important)
                    {
                        var obstacle = new Obstacle(desc) { Position = ob.Position, Rotation = Rotation.R0, Reward = Random.Next(100) };
                        // The mask is left unset here and rebuilt once by RefreshMask, so the
                        // relocation searches below see every restored obstacle.
                        DoAdd(obstacle, setMask: false);
                    }
                }
                City.RefreshMask();
                foreach (var ob in potentialExistingObstacles)
                {
                    var desc = obstacles[ob.Description];
                    FVector? pos = null;
                    // The IceKingTower first tries a free spot on the city bound; if that fails it
                    // falls back, like every other relocated obstacle, to a search near its
                    // configured position.
                    if (desc.Id == (int) ObstacleIndex.IceKingTower)
                    {
                        pos = BuildingPlacementUtils.FindFreePlaceOnBound(City, desc, Rotation.R0);
                        if (pos == null)
                            _log.Error("no place on bound hqlevel={0}", this.Buildings.HqLevel());
                    }
                    if (pos == null)
                        pos = BuildingPlacementUtils.FindNearFreePlace(City, desc, Rotation.R0, ob.Position, false, false, true);
                    if (pos != null)
                    {
                        var obstacle = new Obstacle(desc) { Position = pos.Value, Rotation = Rotation.R0, Reward = Random.Next(100) };
                        DoAdd(obstacle);
                    }
                }
                // A null array makes SetNextObstacle reschedule every group from the current time.
                SetNextObstacle((DateTime[]) null);
                SetModified(UserBlock.Obstacles);
            }
        }

        internal void NotifyChanged(Obstacle obstacle)
        {
            var handler = Changed;
            if (handler != null)
                handler(obstacle);
        }

        private void Modified()
        {
            SetModified(UserBlock.Obstacles);
        }

        /// <summary>
        /// Removes in O(1) by moving the last obstacle into the freed slot, so list order is not
        /// kept. Example: with 5 obstacles, removing index 1 moves the one at index 4 to slot 1 and
        /// sets its Index to 1. The group's schedule is updated after removal, so CountOfGroup no
        /// longer counts the item.
        /// </summary>
        internal void Remove(Obstacle item, DateTime when, Cost reward)
        {
            var group = item.Description.Group;
            var index = item.Index;
            var lastIndex = _obstacles.Count - 1;
            if (index != lastIndex)
            {
                _obstacles[index] = _obstacles[lastIndex];
                _obstacles[index].Index = index;
            }
            _obstacles.RemoveAt(lastIndex);
            Config.Obstacle.Groups[group].Generation.Update(when, ref NextObstacle[group], group, CountOfGroup, _random);
            SetModified(UserBlock.Header);
            Modified();
            // Only fixed-position obstacles were stamped into the mask by DoAdd, so only they are
            // cleared.
            if (item.Description.FixedPosition)
                City.ClearMask(item.ObjectRect());
            var handler = Removed;
            if (handler != null)
                handler(item, when, reward);
        }

        /// <summary>
        /// Linear count over the list; it backs both the generation context and delay scheduling.
        /// </summary>
        private int CountOfGroup(int group)
        {
            var res = 0;
            for (var i = 0; i < _obstacles.Count; i++)
            {
                var ob = _obstacles[i];
                if (ob.Description.Group == group)
                    res++;
            }
            return res;
        }

        /// <summary>
        /// An array of the right length is taken as it is. Otherwise a new one is built: the
        /// overlapping prefix is copied and the rest is scheduled from a single shared now.
        /// Example: 4 configured groups and 3 saved values copy groups 0 to 2 and schedule group 3,
        /// while extra saved values beyond the group count are dropped.
        /// </summary>
        internal void SetNextObstacle(DateTime[] values)
        {
            var count = Config.Obstacle.Groups.Length;
            if ((values == null) || (values.Length != count))
            {
                NextObstacle = new DateTime[count];
                DateTime? now = null;
                for (var i = 0; i != count; i++)
                {
                    if ((values != null) && (i < values.Length))
                        NextObstacle[i] = values[i];
                    else
                    {
                        if (now == null)
                            now = DateTime.UtcNow;
                        SetNextObstacle(i, now.Value);
                    }
                }
                Modified();
            }
            else
                NextObstacle = values;
        }

        /// <summary>
        /// Index is taken before the append, so it equals the new element's slot; canOverlap is
        /// passed through to the city mask.
        /// </summary>
        internal void DoAdd(Obstacle value, bool canOverlap = false, bool setMask = true)
        {
            value.Parent = this;
            value.Index = _obstacles.Count;
            _obstacles.Add(value);
            if (value.Description.FixedPosition && setMask)
                City.SetMask(value, canOverlap);
            var handler = Added;
            if (handler != null)
                handler(value);
        }

        /// <summary>
        /// Weighted pick within the group. Example: weights 3 and 1 give n = 4, draws 0 to 2 pick
        /// the first and 3 picks the second. With a total weight of zero or less, j starts at -1,
        /// so the group's first description is chosen. The result is false only when the group has
        /// no descriptions or placement fails.
        /// </summary>
        private bool PutRandomObstacle(int group, IRandom random)
        {
            var obstacles = Config.Obstacle;
            var n = 0;
            for (var i = 0; i != obstacles.Descriptions.Length; i++)
            {
                var ob = obstacles.Descriptions[i];
                if (ob.Group == group)
                    n += ob.Weight;
            }
            var j = n <= 0 ? -1 : random.Next(n);
            for (var i = 0; i != obstacles.Descriptions.Length; i++)
            {
                var ob = obstacles.Descriptions[i];
                if (ob.Group == group)
                {
                    j -= ob.Weight;
                    if (j < 0)
                        return PutObstacle(ob, random: random);
                }
            }
            return false;
        }

        /// <summary>
        /// The caller's random, or StaticRandom, is drawn for rotation first and for reward second,
        /// which fixes the seeded sequence. A given position is the centre; a rejected one is
        /// logged as its corner (centre minus half the size). Non-fixed obstacles keep position
        /// zero.
        /// </summary>
        bool PutObstacle(ObstacleDescription description, FVector? temp = null, IRandom random = null)
        {
            if (random == null)
                random = StaticRandom.Instance;
            var rotaion = (Rotation) random.Next(4);
            var pos = FVector.Zero;
            if (description.FixedPosition)
            {
                if (temp != null)
                {
                    var size = description.Size(rotaion);
                    var reply = City.CheckLocation(size, temp.Value, rotaion);
                    if (reply != ChangeCityReply.Success)
                    {
                        var position = temp.Value - size/2;
                        _log.Error("Bad obstacle position {0}: {1}", position, reply);
                        return false;
                    }
                }
                else
                {
                    temp = BuildingPlacementUtils.FindRandomFreePlace(City, description, rotaion, false);
                    if (temp == null)
                        return false;
                }
                pos = temp.Value;
            }
            var reward = random.Next(100);
            var obstacle = new Obstacle(description) { Position = pos, Rotation = rotaion, Reward = reward };
            DoAdd(obstacle);
            Modified();
            return true;
        }

        /// <summary>
        /// The delay depends on the group's current obstacle count, so callers that place obstacles
        /// first get delays that reflect them.
        /// </summary>
        private void SetNextObstacle(int i, DateTime now)
        {
            NextObstacle[i] = now + Config.Obstacle.Groups[i].Generation.RandomDelay(CountOfGroup(i), StaticRandom.Instance);
        }

        /// <summary>
        /// Each pair maps a description id (Key) to a target count (Value). The loop only tops up
        /// to the target and never removes extras. A failed placement still advances count, so each
        /// missing obstacle gets one attempt.
        /// </summary>
        public void GenerateFlyers(KeyValuePair<int, int>[] flyers)
        {
            for (var i = 0; i != flyers.Length; i++)
            {
                var count = 0;
                int j;
                for (j = 0; j != _obstacles.Count; j++)
                {
                    if (_obstacles[j].DescriptionId == flyers[i].Key)
                        count++;
                }
                var description = Config.Obstacle[flyers[i].Key];
                for (; count < flyers[i].Value; count++)
                    PutObstacle(description, random: _random);
            }
        }

        /// <summary>
        /// Generation counts by group, the same key Process and Update receive.
        /// </summary>
        int IGenerationContext<int>.Count(int key)
        {
            return CountOfGroup(key);
        }

        bool IGenerationContext<int>.Generate(int key, IRandom random)
        {
            return PutRandomObstacle(key, random);
        }
    }
}
