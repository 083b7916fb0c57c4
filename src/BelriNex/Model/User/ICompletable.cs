/*
 * Extends ISkipable with completion state: immediate type, free flag, building config, start,
 * finish and current time, and a forced Complete call.
 */
using BelriNex.Model.Config;
using System;

namespace BelriNex.Model.User {
    public interface ICompletable : ISkipable {
        ImmediateType ImmediateType { get; }
        bool FreeComplete { get; }
        BuildingConfig BuildingConfig { get; }
        DateTime StartTime { get; }
        DateTime FinishTime { get; }
        DateTime Now { get; }
        bool ImmediateCompleteAvailable { get; }
        void Complete(bool forced);
    }
}
