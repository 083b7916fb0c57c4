/*
 * Starts removal of a model and reports when it is done.
 */
namespace BelriNex.Unity.Game.Components {
    public interface IRemovableModel {
        void DoRemove();
        bool RemoveDone { get; }
    }
}
