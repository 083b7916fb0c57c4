/*
 * Supplies a production queue with boost and building config, free capacity, a free-complete flag,
 * current time and weapon descriptions by id.
 */
using BelriNex.Model.Config;
using System;

namespace BelriNex.Model.User {
    public interface IProductionQueueContext {
        BoostConfig BoostConfig { get; }
        int CapacityAvailable { get; }
        bool FreeComplete { get; }
        BuildingConfig BuildingConfig { get; }
        DateTime Now { get; }
        IWeaponDescription DescriptionById(int type);
    }
}
