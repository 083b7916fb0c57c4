/*
 * A gift pool whose Left is Total minus receivers so far; Total 10 with 3 receivers leaves 7.
 */
using System.Collections.Generic;
using Common.Nexus;

namespace BelriNex.Model.Clan
{
    public class Gifts
    {
        public long Id;
        public int Total;
        public int Gems;
        public List<ObjectId> Receivers = new List<ObjectId>();

        public int Left { get { return Total - Receivers.Count; } }
    }
}
