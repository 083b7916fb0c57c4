/*
 * A map indexed by Vector that returns a MapCell, with status, position, destination and both
 * configs. AddDynamic places an ICellContent at a point.
 */
using Common.Geometry;

namespace BelriNex.Model.Config
{
    public interface IPveMap
    {
		MapCell this[Vector point] { get; }
		PveStatus Status { get; }
		Vector Position { get; }
		Vector Destination { get; }
		PveConfig PveConfig { get; }
		PveMapConfig ConfigMap { get; }
        bool Revealed(Vector point);
        void AddDynamic(Vector point, ICellContent content);
        void SinkUnits();
        void FillUnitsInTutorial();
    }
}
