/*
 * Component driven by a parameterless Tick call.
 */
using Unity.Utils;

namespace BelriNex.Unity.Game.Components {
    internal interface ITickComponent : IComponent {
        void Tick();
    }
}
