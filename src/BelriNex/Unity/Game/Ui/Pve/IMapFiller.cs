/*
 * Reports whether a map cell is filled.
 */
using Common.Geometry;

namespace BelriNex.Unity.Game.Ui.Pve {
    public interface IMapFiller {
        bool Filled(Vector v);
    }
}
