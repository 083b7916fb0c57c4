/*
 * Camera that can look at a position and raises an event when its height changes.
 */
using Common.Geometry;
using System;
using UnityEngine;

namespace BelriNex.Unity.Game {
    public interface IMovableCamera {
        bool LookAtPos(FVector pos);
        event Action<float> HeightChanged;
    }
}
