/*
 * Idle is 0 and the default; Work is 5.
 */
namespace BelriNex.Model.Config
{
    public enum PveStatus
    {
        Idle,
        Sail,
        Fight,
        Explore,
        Return,
        Work
    }
}
