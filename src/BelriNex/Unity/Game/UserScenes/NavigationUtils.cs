using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.UserScenes
{
	/// <summary>
	/// Geometry of the islands villagers walk on: an island is a city object's rect, and its
	/// collider is the part in the middle that villagers walk round.
	/// </summary>
	public static class NavigationUtils
	{
		private static readonly FInt OutOfBoundsDistance = (FInt)0.01f;

		/// <summary>
		/// A city object of a battle base, which holds no model building.
		/// </summary>
		public class FakeBuilding : ICityObject
		{
			public FakeBuilding(DefenderBuilding building, BuildingConfig config)
			{
				Position = building.Position;
				Rotation = building.Rotation;
				Size = building.Size(config);
				Description = config[building.DescriptionId];
			}

			public FVector Position { get; private set; }
			public Rotation Rotation { get; private set; }
			public FSize Size { get; private set; }
			public BuildingDescription Description { get; private set; }
			public bool IsWall { get { return Description.SpecialType == SpecialBuilding.Wall; } }
		}

		/// <summary>
		/// pos pushed out through the rect's nearest edge to just beyond it.
		/// </summary>
		public static FVector GetNearestOutOfBounds(FRect rect, FVector pos)
		{
			return rect.PushOut(pos, OutOfBoundsDistance);
		}

		public static bool CityObjContainsPos(ICityObject obj, Vector pos)
		{
			return obj.Rect().Contains(new FVector(pos));
		}

		/// <summary>
		/// Walls are solid; any other object keeps a one unit rim to walk on where it is wider than
		/// two units.
		/// </summary>
		public static FRect GetCityObjectCollider(ICityObject obj)
		{
			var rect = obj.Rect();
			if (IsWall(obj) || rect.Size.Width <= 2 || rect.Size.Height <= 2)
				return rect;
			return rect.Expand(-1);
		}

		public static bool IsWall(ICityObject obj)
		{
			var building = obj as Building;
			if (building != null)
				return building.Description.SpecialType == SpecialBuilding.Wall;
			var fake = obj as FakeBuilding;
			return fake != null && fake.IsWall;
		}

		public static SpecialBuilding SpecialType(ICityObject obj)
		{
			var building = obj as Building;
			if (building != null)
				return building.Description.SpecialType;
			var fake = obj as FakeBuilding;
			return fake != null ? fake.Description.SpecialType : SpecialBuilding.None;
		}
	}
}
