/*
 * Declares what PvE path and exploration code needs from its host: map cells by coordinate, the
 * ship, map config, reveal and explore checks, path search and work handling.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using System.Collections.Generic;

namespace BelriNex.Model.Pve {
    public interface IPvePathContext {
        MapCell this[Vector c] { get; }
        PveShip Ship { get; }
        PveMapConfig ConfigMap { get; }

        bool Revealed(Vector c);
        bool Explored(Vector c);
        void SetExplored(Vector vector);
        /// <summary>
        /// Returns a bool and writes into a list the caller supplies, rather than returning a new
        /// one.
        /// </summary>
        bool FindPath(IList<Vector> result, Vector position, Vector hq);
        void ResetWork(int work);
        void Pickup(PveTreasure treasure, PveEvent evt, IList<PveEvent> events);
        void CompleteWork(int work, PveEvent evt, IList<PveEvent> events);
        void Fight(PveFight fight, PveEvent evt, IList<PveEvent> events);
    }
}
