using BelriNex.Unity.Game.Ui.Scroll;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// A journal panel; each kind of message has its own.
    /// </summary>
    public abstract class JournalMessageItem : RealScrollItem<JournalMessageContent>
    {
        protected override void ApplyContent()
        {
        }
    }
}
