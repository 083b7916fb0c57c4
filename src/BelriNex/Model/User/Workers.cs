/*
 * Extension helpers let workers and completables report what they work on, the time left and the
 * cost of finishing at once. Workers is the city's list of active workers, capped by Total, the
 * number of buildings of the configured builder type. Add, Remove, Clear, Insert, RemoveAt, the
 * indexer setter and SkipTime each call Changed, which marks block 1 in Modified and raises
 * OnChanged; DoAdd does neither.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Common.Objects;
using BelriNex.Model.Config;

namespace BelriNex.Model.User {
    public static class WorkerUtils {
        public static bool WorkingOn(this IWorker worker, Building building) {
            var wb = worker as WorkerBuilding;
            // Matches by worker type first, so a worker of the other kind is never reported as
            // working on the building or obstacle.
            return wb != null && wb.Building == building;
        }

        public static bool WorkingOn(this IWorker worker, Obstacle obstacle) {
            var wb = worker as WorkerObstacle;
            return wb != null && wb.Obstacle == obstacle;
        }

        public static TimeSpan DurationLeft(this ICompletable completable) {
            // Negative once the finish time has passed.
            return completable.FinishTime - completable.Now;
        }

        public static Types.Cost ImmediateCompleteCost(this ICompletable completable) {
            // Free completion costs zero gems; otherwise the building config prices the time still
            // left.
            if (completable.FreeComplete)
                return new Types.Cost(Types.ResourceId.Gems, 0);
            var time = completable.DurationLeft();
            return completable.BuildingConfig.ImmediateCost(time, completable.ImmediateType, 1);
        }

        public static int ImmediateCompleteCostValue(this ICompletable completable) {
            return completable.ImmediateCompleteCost().Value;
        }

        public static TVisitor AcceptEx<TVisitor>(this IWorker worker, TVisitor visitor) where TVisitor : IWorkerVisitor {
            // Returns the same visitor, so results gathered during Accept can be read in one
            // expression.
            worker.Accept(visitor);
            return visitor;
        }
    }

    public class Workers : CityItem, IList<IWorker> {
        public Workers(City city) : base(city) {
        }

        public event Action OnChanged;

        private readonly List<IWorker> _active = new List<IWorker>();

        public int Total => Buildings.CountType(Config.Building[SpecialBuilding.Builder]);

        public override void CreateDefault1() {
        }

        public override void Complete() {
            // Each pass finds the worker with the earliest finish time and completes it if that
            // time is not after Now, so due workers finish in time order. The loop stops once the
            // earliest time is in the future or the list is empty, since nearest then stays
            // MaxValue.
            for (;;) {
                var nearest = DateTime.MaxValue;
                var idx = -1;
                // Scanning backwards with a strict comparison means that among equal finish times
                // the highest index is chosen.
                for (var i = _active.Count; --i >= 0;) {
                    var t = _active[i].FinishTime;
                    if (t >= nearest)
                        continue;
                    nearest = t;
                    idx = i;
                }
                if (nearest > Now)
                    break;
                _active[idx].Complete(false);
            }
        }

        public IWorker Find(Building building) {
            for (var i = 0; i != _active.Count; i++)
                if (_active[i].WorkingOn(building))
                    return _active[i];
            return null;
        }

        public int FindIndex(Building building) {
            for (var i = 0; (i != _active.Count); i++)
                if (_active[i].WorkingOn(building))
                    return i;
            return -1;
        }

        public IWorker Find(Obstacle obstacle) {
            for (var i = 0; i != _active.Count; i++)
                if (_active[i].WorkingOn(obstacle))
                    return _active[i];
            return null;
        }

        public int FindIndex(Obstacle obstacle) {
            for (var i = 0; (i != _active.Count); i++)
                if (_active[i].WorkingOn(obstacle))
                    return i;
            return -1;
        }

        /// <summary>
        /// Counts obstacle workers whose obstacle has no fixed position; building workers are
        /// ignored.
        /// </summary>
        public int RemovingFlyer() {
            var res = 0;
            for (var i = 0; i != _active.Count; i++) {
                var ob = _active[i] as WorkerObstacle;
                if (ob == null)
                    continue;
                if (!ob.Obstacle.Description.FixedPosition)
                    res++;
            }
            return res;
        }

        public override ChangeCityReply CheckConstruction(BuildingDescription description, int level, bool free) {
            // Levels that need no worker always pass; otherwise a worker must be free: 2 active
            // with a Total of 3 succeeds, while 3 of 3 gives NeedMoreWorkers.
            if (!description.Level(level).RequiresWorker)
                return ChangeCityReply.Success;
            return _active.Count < Total ? ChangeCityReply.Success : ChangeCityReply.NeedMoreWorkers;
        }

        internal void DoAdd(IWorker worker, bool forced) {
            if (!forced) {
            }
            // A null worker is skipped without error, and no change notification is raised, unlike
            // with Add.
            if (worker != null)
                _active.Add(worker);
        }

        public void Add(IWorker worker) {
            DoAdd(worker, false);
            Changed();
        }

        public override void SkipTime(TimeSpan duration) {
            foreach (var w in _active)
                w.SkipTime(duration);
            Changed();
        }

        public void Clear() {
            _active.Clear();
            Changed();
        }

        public bool Contains(IWorker item) {
            return _active.Contains(item);
        }

        public void CopyTo(IWorker[] array, int arrayIndex) {
            _active.CopyTo(array, arrayIndex);
        }

        public bool Remove(IWorker worker) {
            if (!_active.Remove(worker))
                return false;
            Changed();
            return true;
        }

        public int Count => _active.Count;
        public int CountActive => Count;
        /// <summary>
        /// Not clamped: more active workers than Total gives a negative value.
        /// </summary>
        public int Available => Total - Count;

        public bool IsReadOnly => false;

        public TimeSpan NearestAvailable {
            get {
                // With a free worker the wait is zero; otherwise it is the shortest time left
                // among the active workers.
                if (Available > 0)
                    return TimeSpan.Zero;
                return _active.Min(WorkerUtils.DurationLeft);
            }
        }

        internal ChangeCityReply CanBeTouched(Building building) {
            // A building or obstacle that is being worked on reports UnderConstruction.
            return Find(building) == null ? ChangeCityReply.Success : ChangeCityReply.UnderConstruction;
        }

        internal ChangeCityReply CanBeTouched(Obstacle obstacle) {
            return Find(obstacle) == null ? ChangeCityReply.Success : ChangeCityReply.UnderConstruction;
        }

        public IEnumerator<IWorker> GetEnumerator() {
            return _active.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return _active.GetEnumerator();
        }

        public int IndexOf(IWorker item) {
            return _active.IndexOf(item);
        }

        public void Insert(int index, IWorker item) {
            _active.Insert(index, item);
            Changed();
        }

        public void RemoveAt(int index) {
            _active.RemoveAt(index);
            Changed();
        }

        public IWorker this[int index] {
            get { return _active[index]; }
            set {
                _active[index] = value;
                Changed();
            }
        }

        public override string ToString() {
            return Output.Enumerable(_active).ToString();
        }

        /// <summary>
        /// Marks block 1 of this city item's Modified set, then notifies OnChanged subscribers, if
        /// there are any.
        /// </summary>
        void Changed() {
            Modified.Set(1);
            if (OnChanged != null)
                OnChanged();
        }
    }
}
