/*
 * Holds a clan's settings. Check returns the first failing rule among name length, description
 * length and the packed icon fields. Clone is a shallow copy; the strings are immutable, so the
 * copy's fields can be reassigned on their own.
 */
using System;

namespace BelriNex.Model.Clan
{
    public class ClanOptions : ICloneable
    {
        public string Name;
        public int Icon;
        public string Description;
        public bool Open;
        public int Country;
        public bool ShowDescription;
        public int MinRating;
        public bool War;

        public ClanOptions()
        {}

        /// <summary>
        /// Name and Description must be non-null, or the length checks throw. The name range of 3
        /// to 15 matches MinNameLength and MaxNameLength.
        /// </summary>
        public ClanReply Check()
        {
            if (Name.Length < 3 || Name.Length > 15)
            {
                return ClanReply.BadName;
            }
            if (Description.Length > Clan.MaxDescriptionLength)
            {
                return ClanReply.BadDescription;
            }
            // Unpacks the icon in the same layout RandIcon builds: byte 0 and byte 1 are colors,
            // byte 2 is the pattern and byte 3 the shape. Each must be below its count; for
            // example, 33751041 splits into 1, 0, 3 and 2 and passes.
            if ((Icon & 255) >= Clan.IconColors 
                || (Icon >> 8 & 255) >= Clan.IconColors 
                || (Icon >> 16 & 255) >= Clan.IconPatterns
                || (Icon >> 24 & 255) >= Clan.IconShapes)
            {
                return ClanReply.BadIcon;
            }
            return ClanReply.Success;
        }

        public override string ToString()
        {
            return "{" +
                   "Name: " + Name +
                   ", Icon: " + Icon +
                   ", Description: " + Description +
                   ", Open: " + Open +
                   ", Country: " + Country +
                   ", ShowDescription: " + ShowDescription +
                   ", MinRating: " + MinRating +
                   ", War: " + War +
                   '}';
        }

        public ClanOptions Clone()
        {
            return (ClanOptions) MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
