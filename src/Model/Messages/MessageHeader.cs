#region

using System;
using Common.Nexus;

#endregion

namespace Model.Messages
{
    /// <summary>
    ///     User/relation message header.
    /// </summary>
    public struct MessageHeader
    {
        /// <summary>
        ///     Message header type.
        /// </summary>
        public int Type;

        /// <summary>
        ///     ObjectId of a creator of the message.
        /// </summary>
        public ObjectId From;

        /// <summary>
        ///     Text of the message.
        /// </summary>
        public string Text;

        /// <summary>
        /// Formats the fields in braces, for logs.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{{Type: {0}, From: {1}, Text: {2}}}", Type, From, Text);
        }
    }
}
