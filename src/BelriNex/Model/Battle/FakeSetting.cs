/*
 * None is 0, so a default FakeSetting value is None.
 */
namespace BelriNex.Model.Battle
{
    public enum FakeSetting
    {
        None = 0,
        StrongBot = 1,
        WeakBot = 2
    }
}
