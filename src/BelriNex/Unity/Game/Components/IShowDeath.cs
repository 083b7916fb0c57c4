/*
 * Component with a settable death state, battle preparation and a container flag.
 */
using Unity.Utils;

namespace BelriNex.Unity.Game.Components {
    public interface IShowDeath: IComponent {
        bool Death { get; set; }
        void PrepareForBattle();
        bool NeedDestroyContainer { get; }
    }
}
