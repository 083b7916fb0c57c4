using BelriNex.Unity.Game.Ui.Scroll;
using Model.Messages;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// One journal message; its panel reports the height its text takes.
    /// </summary>
    public class JournalMessageContent : ChatItemContent
    {
        public JournalMessageContent(Vector2 size, Message message, System.Action onResetSize)
            : base(size, onResetSize)
        {
            Message = message;
        }

        public Message? Message { get; private set; }
    }
}
