/*
 * Holds one touch's Id, its start and current positions in screen space and on a plane, and
 * TotalManhtattanDistance. Delta is the start plane position minus the current one.
 */
using UnityEngine;

namespace Unity.GameEngine
{
    public struct FingerInfo
    {
        internal int Id;
        internal float TotalManhtattanDistance;
        internal Vector2 InitialScreenPos;
        internal Vector3 InitialPlanePos;
        internal Vector2 CurrentScreenPos;
        internal Vector3 CurrentPlanePos;

        public Vector3 Delta
        {
            get
            {
                return InitialPlanePos - CurrentPlanePos;
            }
        }
    }
}
