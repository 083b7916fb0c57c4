/*
 * Shows a 2D collect effect for a resource count at a Unity position.
 */
using BelriNex.Model.Types;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui {

    public interface ICollectResources2D {
        void ShowResourceCollectEffect2D(ResourceId resourceId, int count, Vector3 unityPosition);
    }
}
