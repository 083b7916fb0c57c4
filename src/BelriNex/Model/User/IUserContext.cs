using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Common.Objects;
using System;

namespace BelriNex.Model.User {
    public interface IUserContext {
        /// <summary>
        /// This is written as Config.Config because the imported namespace BelriNex.Model.Config
        /// shares its name with the type.
        /// </summary>
        Config.Config Config { get; }
        DateTime Now { get; }
        IModifiedBlocks Modified { get; }
        Statistics Statistics { get; }
        int HqLevel { get; }
        bool FreeShortImmediates { get; }
        int CountBuildings(BuildingDescription descriptionId);
        /// <summary>
        /// Give takes a reason alongside the cost, so each resource change is labelled with its
        /// cause.
        /// </summary>
        void Give(Cost cost, ResourceChangeReason reason);
    }
}
