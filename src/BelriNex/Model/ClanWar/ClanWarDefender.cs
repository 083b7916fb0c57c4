/*
 * Dto naming one defending user, the points an attack on that user is worth, and the user's HQ
 * level. A default instance has Points 0.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.ClanWar
{
    [Dto]
    public struct ClanWarDefender
    {
        [Version(1, 0)]
        public ObjectId Id;
        public int Points;
        [Version(2, 0)]
        public int HqLevel;

        public override string ToString()
        {
            return string.Format(
                "{{Id: {0}, Points: {1}, Hq: {2}}}",
                Id,
                Points,
                HqLevel);
        }
    }
}
