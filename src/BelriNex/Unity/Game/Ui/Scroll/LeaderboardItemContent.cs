using BelriNex.Model.Clan;
using Common.Nexus;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    /// <summary>
    /// One row of a ranking: a player or a clan at a place with its points.
    /// </summary>
    public class LeaderboardItemContent : IScrollItemContent
    {
        public LeaderboardItemContent(Vector2 size, ObjectId id, bool isClan, int place, int points, int league = 0)
        {
            Size = size;
            Id = id;
            IsClan = isClan;
            Place = place;
            Points = points;
            League = league;
            Clan = ObjectId.Bad;
        }

        /// <summary>
        /// A row of a clan's member list: the member, shown in that clan.
        /// </summary>
        public LeaderboardItemContent(Vector2 size, ObjectId clan, ClanMember member, int place)
            : this(size, member.User, false, place, member.Rating)
        {
            Clan = clan;
            Member = member;
        }

        public Vector2 Size { get; private set; }
        public ObjectId Id { get; private set; }
        public bool IsClan { get; private set; }
        public int Place { get; private set; }
        public int Points { get; private set; }
        public int League { get; private set; }
        public ObjectId Clan { get; private set; }
        public ClanMember Member { get; private set; }

        /// <summary>
        /// The player's own row or the row of the player's clan.
        /// </summary>
        public bool Own
        {
            get { return Id == (IsClan ? Share.User.Clan : Share.User.Id); }
        }
    }
}
