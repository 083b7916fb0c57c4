/*
 * Holds a clan's public summary: id, name, icon, member count, war flag and league.
 * Clan.CreateInfo builds it from ClanOptions and the live member count. Clone is a shallow
 * MemberwiseClone; every field is a value or an immutable string, so the copy's fields can be
 * changed on their own. ToString leaves out League.
 */
using System;
using Common.Nexus;
using Model.Types;

namespace BelriNex.Model.Clan
{
    public class ClanInfo : IObjectInfo, ICloneable
    {
        public static readonly ClanInfo Empty = new ClanInfo();

        public string Name;
        public int Icon;
        public int Members;
        public bool War;
        public int League;

        public ClanInfo()
        {}

        public ClanInfo(ObjectId id, ClanOptions options, int members, int league)
        {
            Id = id;
            Name = options.Name;
            Icon = options.Icon;
            Members = members;
            War = options.War;
            League = league;
        }

        public ObjectId Id { get; set; }

        public override string ToString()
        {
            return "{" + Id + ", " + Name + ", " + Icon + ", " + Members + ", " + War + "}";
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
