/*
 * Lets a human component select a building and call StartFlighting.
 */
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Components {
    public interface IHumanComponent {
        void SelectBuilding(Building building);
        void StartFlighting();
    }
}
