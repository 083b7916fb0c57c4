/*
 * Base for timed tasks held by a Workers owner. Finish time is StartTime plus the subclass
 * Duration, and workers compare by time left, so an ascending sort puts the soonest-finishing
 * first. SkipTime moves StartTime back, so the finish time comes closer by the same amount. Now
 * and the building config are read through the owner.
 */
using System;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
  public abstract class WorkerBase : IWorker
  {
    public Workers Owner { get; private set; }

    public DateTime StartTime { get; private set; }

    protected WorkerBase(Workers owner, DateTime? startTime)
    {
      Owner = owner;
      // A null start time means the task starts at the owner's current time.
      StartTime = startTime ?? owner.Now;
    }

    public abstract int Type { get; }

    public DateTime Now { get { return Owner.Now; } }

    public BuildingConfig BuildingConfig { get { return Owner.Config.Building; } }

    public bool ImmediateCompleteAvailable { get { return true; } }

    public abstract bool FreeComplete { get; }

    public abstract TimeSpan Duration { get; }

    public DateTime FinishTime { get { return StartTime + Duration; } }

    ImmediateType ICompletable.ImmediateType { get { return ImmediateType.Default; } }

    public int CompareTo(IWorker other)
    {
      return WorkerUtils.DurationLeft(this).CompareTo(WorkerUtils.DurationLeft(other));
    }

    public abstract void Complete(bool forced);

    public abstract void Accept(IWorkerVisitor visitor);

    public abstract void Cancel();

    public void SkipTime(TimeSpan duration)
    {
      StartTime -= duration;
    }
  }
}
