/*
 * Abstract base for components that run one effect through Execute; subclasses decide what it
 * does.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public abstract class PveMobDeathEffect : MonoBehaviour
    {
        public abstract void Execute();
    }
}
