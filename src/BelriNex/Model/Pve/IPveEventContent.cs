/*
 * Accept hands the content to IPveEventContentVisitor, which has one overload per event type.
 */
namespace BelriNex.Model.Pve
{
    public interface IPveEventContent
    {
        void Accept(IPveEventContentVisitor visitor);
    }
}
