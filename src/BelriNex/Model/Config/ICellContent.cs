/*
 * Pairs with ICellContentVisitor, which has one Visit overload per content type.
 */
namespace BelriNex.Model.Config
{
    public interface ICellContent
    {
        void Accept(ICellContentVisitor visitor);
    }
}
