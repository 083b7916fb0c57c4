/*
 * Extension helpers that find the worker assigned to an obstacle through its parent's worker list.
 * A null worker means no collection is under way, and the time queries then return a zero
 * `TimeSpan`.
 */
using
    System;

namespace BelriNex.Model.User
{
    public static class ObstacleUtils
    {
        public static IWorker Worker(this Obstacle obstacle)
        {
            return obstacle.Parent.Workers.Find(obstacle);
        }

        public static TimeSpan CollectTimeLeft(this Obstacle obstacle)
        {
            IWorker worker = obstacle.Worker();
            return worker != null ? worker.DurationLeft() : default(TimeSpan);
        }

        public static TimeSpan CollectDuration(this Obstacle obstacle)
        {
            // Only a `WorkerObstacle` carries a total duration; any other worker type also gives
            // zero.
            var worker = obstacle.Worker() as WorkerObstacle;
            return worker != null ? worker.Duration : default(TimeSpan);
        }

        public static bool InCollectProgress(this Obstacle obstacle)
        {
            return obstacle.Worker() != null;
        }

        public static bool IsFlyingObstacle(this Obstacle obstacle)
        {
            // An obstacle counts as flying when its description does not fix its position.
            return !obstacle.Description.FixedPosition;
        }
    }
}
