using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes {
    /// <summary>
    /// BuildingsMassCenter is a method, so the center can be computed on each call.
    /// </summary>
    public interface IUserScene {
        CityNavigationMap NavigationMap { get; }

        // Center of all buildings in the scene
        FVector BuildingsMassCenter();
        bool TeslaVisibleOnStart();

        GameObject Root { get; }
    }
}
