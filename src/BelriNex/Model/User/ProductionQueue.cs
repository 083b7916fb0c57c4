/*
 * Keeps an ordered list of description-and-count entries whose head is being produced since
 * ProductionStart. Durations come from each description's ProduceTime, scaled for any boost
 * overlapping production. Weights and capacity come from the context. CalcProduce decides whether
 * the head can finish by a given moment, and StepProduce then removes one unit. Complete and
 * SkipTime throw NotSupportedException here.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.User {
  public class ProductionQueue: ICompletable, ISkipable {
    public ProductionQueue(IProductionQueueContext context) {
      _context = context;
    }

    public int Count { get { return Queue.Count; } }

    public bool FreeComplete { get { return _context.FreeComplete; } }

    public BuildingConfig BuildingConfig { get { return _context.BuildingConfig; } }
    public DateTime StartTime { get { return ProductionStart; } }
    public DateTime FinishTime { get { return ProductionStart + TotalDuration; } }
    public DateTime Now { get { return _context.Now; } }
    /// <summary>
    /// Sums ProduceTime × count in long ticks, then applies the boost once to the total: two 30 s
    /// items and one 60 s item give 120 s raw.
    /// </summary>
    public TimeSpan TotalDuration {
      get {
        var rawDuration = 0L;
        for (int i = 0; i != Queue.Count; ++i)
          rawDuration += _context.DescriptionById(Queue[i].Description).ProduceTime.Ticks * Queue[i].Count;
        return BoostedTime(TimeSpan.FromTicks(rawDuration));
      }
    }

    public int Used {
      get {
        int c = 0;
        foreach (var item in Queue)
          c += _context.DescriptionById(item.Description).Weight * item.Count;
        return c;
      }
    }

    public int CountInQueue(int id) {
      var c = 0;
      foreach (var item in Queue)
        if (id == item.Description)
          c += item.Count;
      return c;
    }

    public bool ImmediateCompleteAvailable {
      // Needs a non-empty queue whose used weight fits in the context's free capacity.
      get { return Queue.Count != 0 && !(Used > _context.CapacityAvailable); }
    }

    public ImmediateType ImmediateType { get { return ImmediateType.Troops; } }

    public void Complete(bool forced) {
      throw new NotSupportedException();
    }

    public int CurrentProductionDescriptionId {
      get {
        var queue = Queue;
        return queue != null && queue.Count > 0 ? queue[0].Description : 0;
      }
    }

    public void Clear() { Queue.Clear(); }

    public void Produce(int id, int count) {
      // The timer starts only for an empty queue, so adding items never resets progress on the
      // head.
      if (Queue.Count == 0)
        ProductionStart = Now;
      DoProduce(Queue, id, count);
    }

    public void Dequeue(int index, int count) {
      // A count at or above the entry's count removes the whole entry. Removing the head unpauses
      // and restarts timing, because the next entry begins fresh. A partial removal never goes
      // below zero.
      if (count >= Queue[index].Count) {
        Queue.RemoveAt(index);
        if (index == 0) {
          Paused = false;
          ProductionStart = Now;
        }
      } else
        Queue[index] = Queue[index].AddCount(-count);
    }

    public DateTime FirstStop {
      get {
        // The head entry's boosted production time measured from ProductionStart. An empty queue
        // gives a default entry with Count 0, and the result is MinValue.
        var pt = FirstProduction;
        if (pt.Count > 0) {
          var rawDuration = _context.DescriptionById(pt.Description).ProduceTime;
          var boostedDuration = BoostedTime(rawDuration);
          return ProductionStart + boostedDuration  ;
        }
        return DateTime.MinValue;
      }
    }

    public bool WillBePaused {
      get {
        var prod = FirstProduction;
        if (prod.Count == 0)
          return false;
        // Only compares the head's weight with free capacity. PausedNow also requires the head's
        // stop time to have passed.
        if (_context.DescriptionById(prod.Description).Weight > _context.CapacityAvailable)
          return true;
        return false;
      }
    }

    public bool PausedNow {
      get {
        var prod = FirstProduction;
        if (prod.Count == 0)
          return false;
        return _context.DescriptionById(prod.Description).Weight > _context.CapacityAvailable && Now > FirstStop;
      }
    }

    public TimeSpan FirstDurationLeft {
      get {
        var stop = FirstStop;
        return stop > Now ? stop - Now : TimeSpan.Zero;
      }
    }

    public TimeSpan FirstDuration {
      get {
        var stop = FirstStop;
        return stop > ProductionStart ? stop - ProductionStart : TimeSpan.Zero;
      }
    }

    public IWeaponDescription DescriptionById(int type) { 
      return _context.DescriptionById(type); 
    }

    /// <summary>
    /// Requires a non-empty queue, because queue[0] throws otherwise.
    /// </summary>
    public int StepProduce(DateTime best) {
      var queue = Queue;
      var produce = queue[0];
      if (produce.Count > 1)
        queue[0] = queue[0].AddCount(-1);
      else
        queue.RemoveAt(0);

      Paused = false;
      ProductionStart = best;
      return produce.Description;
    }

    /// <summary>
    /// best is passed by reference as the caller's earliest time so far. A head that does not fit
    /// in capacity returns false, and once its stop time passes it is marked paused. A paused head
    /// that now fits sets best to Now. Otherwise best is lowered to the head's stop time only when
    /// that is earlier. True means best was set.
    /// </summary>
    internal bool CalcProduce(ref DateTime best, int capacity) {
      var queue = Queue;
      if (queue.Count > 0) {
        var produce = queue[0];
        int t = produce.Description;
        if (_context.DescriptionById(t).Weight > capacity) {
          if (!Paused && Now > FirstStop)
            Paused = true;
          return false;
        }
        var stop = FirstStop;
        if (stop != DateTime.MinValue) {
          if (Paused) {
            best = Now;
            return true;
          }
          if (stop < best) {
            best = stop;
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Splits raw time into three parts: before the boost (unboosted), inside the window, where
    /// Power units of raw time pass per unit of wall time, and the remainder after it. Start 0,
    /// boost 10–20 s, Power 2 and 40 s raw give 10 s + 20/2 s + 10 s = 30 s.
    /// </summary>
    TimeSpan BoostedTime(TimeSpan pt) {
      if (BoostStop > ProductionStart) {
        var first = MathUtils.Min(pt, MathUtils.Max(TimeSpan.Zero, BoostStart - ProductionStart));
        var result = first;

        pt -= first;
        if (pt > TimeSpan.Zero) {
          var boost = _context.BoostConfig;
          var startBoost = MathUtils.Max(BoostStart, ProductionStart);
          var last = MathUtils.Min(pt, MathUtils.Mul(MathUtils.Max(TimeSpan.Zero, BoostStop - startBoost), boost.Power));
          pt -= last;
          result += MathUtils.Div(last, boost.Power);
        }
        result += pt;
        return result;
      }
      return pt;
    }

    /// <summary>
    /// An id equal to the last entry's id only increases that entry's count; otherwise a new entry
    /// is appended.
    /// </summary>
    void DoProduce(IList<QueuedProduction> queue, int id, int count) {
      var needAdd = true;
      if (queue.Count > 0) {
        var lastPosition = queue.Count - 1;
        var last = queue[lastPosition];
        if (last.Description == id) {
          queue[lastPosition] = queue[lastPosition].AddCount(count);
          needAdd = false;
        }
      }
      if (needAdd)
        queue.Add(new QueuedProduction(id, count));
    }

    QueuedProduction FirstProduction { 
      get {
        QueuedProduction prod;
        if (Queue.Count > 0)
          prod = Queue[0];
        else
          prod = new QueuedProduction();
        return prod;
      }
    }

    public void CopyTo(ProductionQueue virtualQueue) {
      // Entries are structs, so AddRange copies their values and the target's list is independent.
      // The context is shared with this queue.
      virtualQueue._context = _context;
      virtualQueue.ProductionStart = ProductionStart;
      virtualQueue.BoostStart = BoostStart;
      virtualQueue.BoostStop = BoostStop;
      virtualQueue.BoostLeft = BoostLeft;
      virtualQueue.Paused = Paused;
      virtualQueue.Queue.Clear();
      virtualQueue.Queue.AddRange(Queue);
    }

    public QueuedProduction this[int index] { get { return Queue[index]; } }

    public void SkipTime(TimeSpan duration) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Not readonly, because CopyTo overwrites it on the target queue.
    /// </summary>
    IProductionQueueContext _context;
    public DateTime ProductionStart;
    public DateTime BoostStart;
    public DateTime BoostStop;
    public TimeSpan BoostLeft;

    public bool Paused;

    public List<QueuedProduction> Queue = new List<QueuedProduction>();
  }
}
