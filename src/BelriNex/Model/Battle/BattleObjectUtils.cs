using Common.Geometry;

namespace BelriNex.Model.Battle
{
	public static class BattleObjectUtils
	{
		/// <summary>
		/// The cells the object covers, as BuildingExtensions.RectTiles gives for city objects.
		/// </summary>
		public static Rect RectTiles(this BattleObject obj)
		{
			return Rect.FromCenterAndSize(obj.Position.ToVector(), obj.Size.ToSize());
		}
	}
}
