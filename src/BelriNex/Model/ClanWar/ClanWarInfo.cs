/*
 * Serializable header of a clan war that implements IObjectInfo through its Id property and
 * supports cloning.
 */
using System;
using Common.Nexus;
using Model.Types;

namespace BelriNex.Model.ClanWar
{
    [Dto]
    public class ClanWarInfo : IObjectInfo, ICloneable
    {
        [Version(1, 0)]
        public ClanWarParticipant[] Participants;
        [Version(2, 0)]
        public DateTime End;
        [Version(4, 0)]
        public bool Finished;
        [Version(5, 0)]
        public int Category;

        public ClanWarInfo() { }

        #region IObjectInfo

        [Version(3, 0)]
        public ObjectId Id { get; set; }

        #endregion

        #region ICloneable

        /// <summary>
        /// MemberwiseClone is shallow, so a clone shares the Participants array with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
