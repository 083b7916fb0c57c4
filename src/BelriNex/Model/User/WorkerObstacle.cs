/*
 * Timed removal of an obstacle. Cancel refunds the collect cost only when the owner actually
 * removed the worker. Complete chooses a reward entry by subtracting each eligible entry's
 * probability from the obstacle's stored Reward value. It then removes the obstacle at a capped
 * time and passes along the chosen reward, which stays zero when no entry is chosen.
 */
using System;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
  public class WorkerObstacle : WorkerBase
  {
    public const int Id = 2;

    public Obstacle Obstacle { get; private set; }

    public WorkerObstacle(Obstacle obstacle, DateTime? startTime = null) : base(obstacle.Parent.Workers, startTime)
    {
      Obstacle = obstacle;
    }

    public override int Type
    {
      get { return Id; }
    }

    public override bool FreeComplete { get { return false; } }

    public override TimeSpan Duration
    {
      get { return Obstacle.Description.CollectTime; }
    }

    public override void Cancel()
    {
      // When Remove returns false, nothing is refunded or marked.
      if (!Owner.Remove(this))
        return;

      Owner.Resources.Give(Obstacle.Description.CollectCost, ResourceChangeReason.CancelRemoveObstacle);

      Owner.Modified.Set((int) UserBlock.Header);
      Owner.Obstacles.NotifyChanged(Obstacle);
    }

    public override void Complete(bool forced)
    {
      if (Owner.Now >= FinishTime || forced)
      {
        Owner.Remove(this);

        Config.ObstacleDescription description = Obstacle.Description;

        int value = Obstacle.Reward;
        // The reward starts as zero of the description's resource and keeps that value unless an
        // entry is chosen; it is passed to Obstacles.Remove either way.
        Cost reward = new Cost(description.RewardResource, 0);
        Config.ObstacleReward[] rewards = description.Rewards;
        int hqLevel = -1;
        if (rewards != null)
        {
          for (int i = 0; i != rewards.Length; ++i)
          {
            Config.ObstacleReward rewardItem = rewards[i];
            // The HQ level is looked up once, and only when an entry needs it. Entries with
            // HqLevel 0 apply at any level; the others apply only at a matching level.
            if (rewardItem.HqLevel != 0)
            {
              if (hqLevel == -1)
                hqLevel = BuildingsUtils.HqLevel(Owner.City.Buildings);
              if (rewardItem.HqLevel != hqLevel)
                continue;
            }
            // Weighted pick: for example, Reward 7 with probabilities 5 then 4 goes 7-5=2, then
            // 2-4=-2, so the second entry's count is given.
            value -= rewardItem.Probability;
            if (value < 0)
            {
              reward.Value = rewardItem.Count;
              Owner.Resources.Give(reward, ResourceChangeReason.RemoveObstacle);
              break;
            }
          }
        }

        // Same cap as construction: the removal time is the earlier of Now and FinishTime.
        DateTime now = FinishTime > Owner.Now ? Owner.Now : FinishTime;
        Owner.Obstacles.Remove(Obstacle, now, reward);

        Owner.Modified.Set((int) UserBlock.Header);
        Owner.Modified.Set((int) UserBlock.Header);
      }
    }

    public override void Accept(IWorkerVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override string ToString()
    {
      return "{Obstacle=" + Obstacle + ", StartTime=" + StartTime + ", FinishTime=" + FinishTime + "}";
    }
  }
}
