/*
 * Runs a PvE click action; the lowercase enabled matches Unity's Behaviour property, so a
 * MonoBehaviour can implement it directly.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours {
    public interface IPveClickBehaviour {
        void Run(Collider targetCollider = null);
        bool enabled { get; set; }
    }
}
