/*
 * Two int probes of a map, each addressed by integer x and y.
 */
namespace BelriNex.Model.Battle.pathf
{
    public interface IMapDebug
    {
        int DebugMapValue(int x, int y);
        int DebugMapValue2(int x, int y);
    }
}
