/*
 * Message body naming a single object. It mentions that object unless its inner id is empty, and
 * prints as that id.
 */
using System.Collections.Generic;
using Common.Nexus;
using Model.Messages;

namespace BelriNex.Model.Messages
{
    public class ObjectMessageBody : IMessageBody
    {
        public FullObjectId Id;

        public IEnumerable<FullObjectId> MentionedObjects()
        {
            if (!Id.Id.Empty)
                yield return Id;
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
