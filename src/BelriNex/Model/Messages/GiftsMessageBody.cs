/*
 * Clan gift message recording gems, receivers and how many gifts are left.
 */
using Common.Nexus;

namespace BelriNex.Model.Messages
{
    public class GiftsMessageBody : ClanMessageBody
    {
        public int Left;
        public int Gems;
        public ObjectId[] Receivers;

        public GiftsMessageBody(ObjectId clan, int left, int gems, ObjectId[] receivers)
            : base(clan)
        {
            Left = left;
            Gems = gems;
            Receivers = receivers;
        }

        public override string ToString()
        {
            // Total is derived as Left plus the receiver count: 3 left and 2 receivers print Total
            // 5.
            return string.Format("{{Clan: {0}, Total: {1}, Left: {2}, Receivers: {3}}}", Clan, Left + Receivers.Length, Left, Output.Enumerable(Receivers));
        }
    }
}
