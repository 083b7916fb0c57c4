/*
 * Aims turrets; SetTarget takes a function, so a moving target's position can be read when needed.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    public interface ITurretController {
        void InitTarget(Vector3 targetPos);
        void SetTarget(Func<Vector3> targetCoordinate);
        void OnTargetChanged();
        void ScaleSpeed(float scale);
        bool Rotating { get; }
    }
}
