/*
 * Moves a ship; Update may change speed by ref and reports finish through done.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve {
    internal interface IShipMover {
        void Start(Transform ship, float speed);
        bool Update(Transform ship, ref float speed, out bool done);
        void _DrawGizmos(Transform ship);
    }
}
