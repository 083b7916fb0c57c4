/*
 * Tip layer whose route position is simply the point last passed to Set.
 */
using Common.Geometry;

namespace BelriNex.Unity.Game.Ui.Pve
{
  public class PveRouteInfoLayer : PveTipLayerWithRouteButton
  {
    private Vector _routePos;
    public void Set(Vector pos)
    {
      _routePos = pos;
    }
    public override Vector RoutePos
    {
      get { return _routePos; }
    }
  }
}
