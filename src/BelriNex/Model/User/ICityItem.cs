/*
 * Declares lifecycle hooks for a city item: two default creators, a construction check, config
 * update, completion, time skip and a step after reading.
 */
using BelriNex.Model.Config;
using System;

namespace BelriNex.Model.User {
    internal interface ICityItem {
        void CreateDefault1();
        void CreateDefault2();
        ChangeCityReply CheckConstruction(BuildingDescription description, int level, bool free);
        void ConfigUpdated(ConfigItemId id);
        void Complete();
        void SkipTime(TimeSpan duration);
        void CompleteRead();
    }
}
