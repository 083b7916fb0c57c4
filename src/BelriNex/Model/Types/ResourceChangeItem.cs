/*
 * Records one resource change: the resource, its new value and the delta.
 */
namespace BelriNex.Model.Types {
    public struct ResourceChangeItem {
        public ResourceId Resource;
        public int NewValue;
        public int Delta;
    }
}
