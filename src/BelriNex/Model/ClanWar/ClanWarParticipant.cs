/*
 * One clan in a war: its id, its defenders and a combined rating in which whole millions encode
 * the league.
 */
using System;
using Common.Nexus;
using Model.Types;

namespace BelriNex.Model.ClanWar
{
    [Dto]
    public struct ClanWarParticipant
    {
        [Version(1, 0)]
        public ObjectId Id;
        public ClanWarDefender[] Defenders;
        public int Rating;

        public const int LeagueMul = 1000000;

        public int League { get { return Rating / LeagueMul; } }

        public override string ToString()
        {
            return string.Format(
                "{{Id: {0}, Defenders: {1}, Rating: {2}}}",
                Id,
                Output.Enumerable(Defenders),
                Rating);
        }

        /// <summary>
        /// Example: rating 1500, league 2 and nonzero stability give 1500 + 2000000 + 1500*13/10
        /// (1950) = 2003450. League reads back as 2 only while the added rating stays below
        /// 1000000.
        /// </summary>
        public void SetRating(int clanWarRating, int league, int stability)
        {
            Rating = clanWarRating + league * LeagueMul;
            if(stability != 0)
            {
                Rating += clanWarRating * 13 / 10;
            }
        }
    }
}
