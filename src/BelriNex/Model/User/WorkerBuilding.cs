/*
 * Timed construction of a building's next level. Create either finishes the construction at once,
 * when it is immediate or the build time is not positive, and returns null, or it returns a new
 * worker. Completion and cancellation remove the worker from its owner and notify the building
 * list. The worker also serves as a notification keyed by building index and due at the finish
 * time.
 */
using System;
using Common.Objects;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
  public class WorkerBuilding : WorkerBase, INotification
  {
    public const int Id = 1;

    public Building Building { get; private set; }

    WorkerBuilding(Building building, DateTime? startTime) : base(building.Parent.Workers, startTime)
    {
      Building = building;
    }

    public override bool FreeComplete
    {
      // && binds tighter than ||: completion is free at HQ level 1 or below, or when the city
      // allows free short immediates and under 10 minutes remain.
      get { return BuildingsUtils.HqLevel(Owner.City.Buildings) <= 1 || Owner.City.FreeShortImmediates && FinishTime - Now < TimeSpan.FromMinutes(10); }
    }

    public override TimeSpan Duration
    {
      get { return Building.NextLevelDescription.BuildTime; }
    }

    public override int Type
    {
      get { return Id; }
    }

    int INotification.Type
    {
      get { return Id; }
    }

    int INotification.Id
    {
      get { return Building.Index; }
    }

    DateTime INotification.Time
    {
      get { return FinishTime; }
    }

    public override void Complete(bool forced)
    {
      // A call before the finish time that is not forced does nothing.
      if (!(Owner.Now >= FinishTime || forced))
        return;

      Owner.Remove(this);
      // Completion time is capped at FinishTime: a forced early finish uses Now, while a late call
      // uses FinishTime; for example, finish at t+10 and now t+15 give t+10.
      DateTime now = FinishTime > Owner.Now ? Owner.Now : FinishTime;
      DoneConstruction(Building, StartTime, now);
    }

    public override void Accept(IWorkerVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override void Cancel()
    {
      Owner.Remove(this);
      Owner.Modified.Set(UserBlock.Header);
      Owner.Modified.Set(UserBlock.Header);
      // Half of the next level's cost is refunded.
      Cost compensate = Owner.Buildings.Cost(Building.Description, Building.Level + 1, true);

      Owner.Resources.Give(compensate / 2, ResourceChangeReason.CancelBuild);

      // A level-0 building was never built, so it is removed; otherwise it stays at its current
      // level.
      if (Building.Level == 0)
        Owner.Buildings.Remove(Building);
      else
        Owner.Buildings.NotifyChanged(Building, BuildingChangeReason.ConstructionCancelled);
    }

    public static WorkerBuilding Create(Building building, DateTime? now, bool immediate, int setLevel = -1)
    {
      WorkerBuilding res = null;
      if (immediate || building.NextLevelDescription.BuildTime.Ticks <= 0)
      {
        // A positive setLevel stores setLevel-1 before construction completes; for example,
        // setLevel 5 stores 4.
        if (setLevel > 0)
          building.Level = setLevel - 1;
        DoneConstruction(building, building.Parent.Now, building.Parent.Now);
      }
      else
      {
        res = new WorkerBuilding(building, now);
      }
      // The header block is marked in both branches.
      building.Parent.Modified.Set(UserBlock.Header);
      return res;
    }

    public override string ToString()
    {
      return "{Building=" + Building + ", StartTime=" + StartTime + ", FinishTime=" + FinishTime + "}";
    }

    static void DoneConstruction(Building building, DateTime startTime, DateTime now)
    {
      building.DoneConstruction(startTime, now);
      building.Parent.Modified.Set(UserBlock.Header);
      building.Parent.NotifyChanged(building, BuildingChangeReason.Constructed);
    }
  }
}
