/*
 * Runs a weapon-producing building by owning one ProductionQueue and passing itself as that
 * queue's context, so the queue looks up descriptions, boost settings and free capacity through
 * this building. Most timing, pause and boost properties only forward to the queue, which holds
 * all of that state. Calls that change the queue (Produce, Dequeue, Complete) raise QueueChanged
 * and then mark the building modified. Boost and BoostPause set the boost window and the remaining
 * time. Construction and placement add queue length to weapon capacity, but only for spell
 * producers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
    public class ProducerBuilding: Building, ICompletable, IBoostable, IProductionQueueContext, ISkipable {
		public ProducerBuilding() {
      // The queue keeps this reference and calls back into DescriptionById, BoostConfig,
      // CapacityAvailable, FreeComplete and Now.
      _queue = new ProductionQueue(this);
    }

    public WeaponType ProduceType { get { return ProducerLevel.ProduceType; } }

    public DateTime ProductionStart {
      get { return _queue.ProductionStart; }
      internal set { _queue.ProductionStart = value; }
    }

    public DateTime BoostStart {
      get { return _queue.BoostStart; }
      internal set { _queue.BoostStart = value; }
    }
    public DateTime BoostStop {
      get { return _queue.BoostStop; }
      internal set { _queue.BoostStop = value; }
    }

    public TimeSpan BoostLeft {
      get { return _queue.BoostLeft; }
      internal set { _queue.BoostLeft = value; }
    }

    public bool Paused {
      get { return _queue.Paused; }
      internal set { _queue.Paused = value; }
    }

    public bool WillBePaused { get { return _queue.WillBePaused; } }

    public int QueueCount { get { return _queue.Count; } }

    public DateTime StartTime { get { return ProductionStart; } }
    public DateTime FinishTime { get { return _queue.FinishTime; } }

    public ProducerState State {
      // The snapshot keeps only the total used weight, not the entries, so two queues with equal
      // start, pause flag and weight compare equal.
      get { return new ProducerState{ ProductionStart = ProductionStart, Paused = Paused, Queue = _queue.Used }; }
    }

    BoostConfig IBoostable.Config { get { return BoostConfig; } }
    public BoostConfig BoostConfig { get { return ProducerLevel.Boost; } }

    public int CapacityAvailable { get { return Parent.Weapons.CapacityAvailable(ProduceType); } }

    /// <summary>
    /// Immediate completion is free while the headquarters level is 2 or lower.
    /// </summary>
    public bool FreeComplete { get { return BuildingsUtils.HqLevel(Parent) <= 2; } }

    public ProducerLevel ProducerLevel { get { return (ProducerLevel)LevelDescription; } }
    public BuildingConfig BuildingConfig { get { return Parent.Config.Building; } }
    public bool ImmediateCompleteAvailable { get { return _queue.ImmediateCompleteAvailable; } }
    ImmediateType ICompletable.ImmediateType { get { return _queue.ImmediateType; } }

    public TimeSpan FirstDuration { get { return _queue.FirstDuration; } }
    public TimeSpan FirstDurationLeft { get { return _queue.FirstDurationLeft; } }
    public int CurrentProductionDescriptionId { get { return _queue.CurrentProductionDescriptionId; } }
    
    public event Action QueueChanged;

    /// <summary>
    /// Free queue weight divided by the item's weight, using integer division: QueueLength 20, Used
    /// 14 and weight 4 give 6 / 4 = 1.
    /// </summary>
    public int MaxProduce(int id) {
      int itemWeight = DescriptionById(id).Weight;
      return (ProducerLevel.QueueLength - _queue.Used) / itemWeight;
    }

    public void Produce(int id, int count) {
      // The queue is updated before the event fires, so handlers see the new entries.
      _queue.Produce(id, count);
      if (QueueChanged != null)
        QueueChanged();
      Modified();
    }

    public IWeaponDescription DescriptionInQueue(int index) {
      var config = Parent.Config;
      return config.GetWeaponDescription(ProduceType, _queue[index].Description);
    }

    public void Dequeue(int index, int count) {
      _queue.Dequeue(index, count);
      if (QueueChanged != null)
        QueueChanged();
      Modified();
    }

    public void Complete(bool forced) {
      // Only a forced call with a non-empty queue does anything.
      if (!forced || _queue.Count == 0)
        return;
      // The entries are copied out before Clear empties the list, and timing restarts at Now, so a
      // later Produce starts from an empty queue. Each copied entry is handed to
      // Parent.Weapons.Change with this building as the source.
      var toChange = _queue.Queue.ToArray();
      _queue.Clear();
      ProductionStart = Parent.Now;
      foreach (var p in toChange)
        Parent.Weapons.Change(ProduceType, p.Description, p.Count, this, false);

      if (QueueChanged != null)
        QueueChanged();
      Modified();
    }

    /// <summary> Called when user pay gems for skip timer </summary>
    public void SkipTime(TimeSpan duration) {
      SkipTimeProduction(duration);
      // A paused or never-started boost has its times reset to the default DateTime, which equals
      // MinValue, so the boost window is shifted only while one is recorded.
      if (BoostStart > DateTime.MinValue) {
        BoostStart -= duration;
        BoostStop -= duration;
      }
    }

    public void SkipTimeProduction(TimeSpan duration) {
      // An empty queue has no timer to move. Moving ProductionStart back makes the head item's
      // stop time earlier by the same duration.
      if (_queue.Count > 0) {
        ProductionStart -= duration;
        Modified();
      }
    }

    public override int ExtraBlock { get { return 3; } }

    internal IList<QueuedProduction> Queue { get { return _queue.Queue; } }
    public int QueueUsed { get { return _queue.Used; } }
    public override void Accept(IBuildingVisitor visitor) {
      visitor.Visit(this);
    }

    /// <summary>
    /// Removes one unit of the head entry, clears the pause flag and restarts timing at best.
    /// Returns the finished item's description id.
    /// </summary>
    public int StepProduce(DateTime best) {
      return _queue.StepProduce(best);
    }

    protected override void AppendFields(StringBuilder builder) {
      base.AppendFields(builder);
      builder.Append(",productionStart=").Append(ProductionStart);
      builder.Append(",queue=").Append(Output.Enumerable(_queue.Queue));
      // A boost is printed only while it is still running. The stored remaining time is printed
      // only when BoostableUtils.Reuse holds.
      if (BoostStop > Parent.Now)
        builder.Append(",boost=").Append(BoostStart).Append("-").Append(BoostStop);
      if (BoostableUtils.Reuse(this))
        builder.Append(",boost left=").Append(BoostLeft);
      if (Paused)
        builder.Append(",paused");
    }

    public override void DoneConstruction(DateTime start, DateTime finish) {
      // Read before the base call; a building at level 0 counts as 0. Spell producers gain the
      // difference in queue length, so 10 growing to 15 adds 5. Unit producers pass 0.
      var prevQueueLength = Level != 0 ? ProducerLevel.QueueLength : 0;
      base.DoneConstruction(start, finish);
      var newCapacity = ProduceType == WeaponType.Spell ? ProducerLevel.QueueLength - prevQueueLength : 0;
      ProductionStart = finish;
      Paused = false;
      Modified();
      Parent.ChangeWeaponCapacity(ProduceType, newCapacity);
    }

    public override void Added() {
      // Placing a spell producer adds its whole queue length to spell capacity.
      if (ProduceType == WeaponType.Spell)
        Parent.ChangeWeaponCapacity(ProduceType, ProducerLevel.QueueLength);
    }

    /// <summary>
    /// Picks the unit or spell table by ProduceType. Any other type throws
    /// InvalidEnumArgumentException.
    /// </summary>
    public IWeaponDescription DescriptionById(int type) {
      if (ProduceType == WeaponType.Unit)
        return Parent.Config.Unit[type];
      if (ProduceType == WeaponType.Spell)
        return Parent.Config.Spell[type];
      throw new InvalidEnumArgumentException(String.Format("Unknown produce type: {0}, {1}",
                                                           ProduceType, type));
    }

    public void Boost() {
      BoostStart = Parent.Now;
      // If Reuse holds, the saved BoostLeft is used up and cleared: 10 minutes left gives
      // BoostStop = Now + 10 min. Otherwise the full configured duration applies.
      var leftTime = BoostLeft;

      if (BoostableUtils.Reuse(this))
        BoostLeft = TimeSpan.Zero;
      else
        leftTime = BoostableUtils.BoostConfig(this).Duration;
      BoostStop = BoostStart + leftTime;

      Modified();
      Parent.NotifyChanged(this, BuildingChangeReason.Boosted);
    }

    public void BoostPause(DateTime when) {
      // Saves what remains at the given moment, never below zero. Clearing both times to the
      // default value makes BoostedTime and SkipTime treat the boost as inactive.
      BoostLeft = MathUtils.Max(TimeSpan.Zero, BoostStop - when);
      BoostStop = BoostStart = new DateTime();
      Modified();
    }

    public bool CalcProduce(ref DateTime best, int capacity) {
      var startPaused = _queue.Paused;
      var result = _queue.CalcProduce(ref best, capacity);
      // Only a change in the pause flag marks the building modified. A change to unpaused also
      // notifies the parent.
      if (startPaused != _queue.Paused) {
        Modified();
        if (!_queue.Paused)
          Parent.NotifyUnpaused(this);
      }

      return result;
    }

    public void CopyTo(ProductionQueue virtualQueue) {
      // Also hands over this building as the target's context.
      _queue.CopyTo(virtualQueue);
    }

    readonly ProductionQueue _queue;
  }

  /// <summary>
  /// A value snapshot of producer state. Equality and the hash use all three fields; the hash
  /// multiplies by 397 in an unchecked block, so overflow wraps.
  /// </summary>
  public struct ProducerState {
    public DateTime ProductionStart;
    public bool Paused;
    public int Queue;

    #region Equals & GetHashCode & ToString
    public static bool operator ==(ProducerState lhs, ProducerState rhs) { return lhs.Equals(rhs); }
    public static bool operator !=(ProducerState lhs, ProducerState rhs) { return !(lhs == rhs); }

    public bool Equals(ProducerState other) {
      return ProductionStart.Equals(other.ProductionStart) && Paused.Equals(other.Paused) && Queue == other.Queue;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is ProducerState && Equals((ProducerState)obj);
    }

    public override int GetHashCode() {
      unchecked {
        int hashCode = ProductionStart.GetHashCode();
        hashCode = (hashCode * 397) ^ Paused.GetHashCode();
        hashCode = (hashCode * 397) ^ Queue;
        return hashCode;
      }
    }

    public override string ToString() {
      return String.Format("{{ProductionStart: {0}, Paused: {1}, Queue: {2}}}", ProductionStart, Paused, Queue);
    }
    #endregion
  }
}
