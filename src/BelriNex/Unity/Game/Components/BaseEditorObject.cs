/*
 * Wraps a city object for editing against a Layout. A building's position and mode come from the
 * Layout once it has positioned that building's index, and otherwise from the original object.
 * Setters write only into the Layout, and non-building objects ignore writes. Obstacles still
 * supply a description id and display name, while other kinds give 0 or null.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using Common.Geometry;

namespace BelriNex.Unity.Game.Components
{
	public class BaseEditorObject : IBuildingWithMode, IMovingObject, IBuilding, ICityObject
	{
		public ICityObject OriginalObject
		{
			get;
			private set;
		}

		public Layout Layout
		{
			get;
			private set;
		}

		public FVector Position
		{
			get
			{
				Building building = Building;
				// Example: a building whose index the Layout has not positioned yet reports its
				// original position. After the setter stores a position, the Layout's value wins.
				if (building != null && Layout.Positioned(building.Index))
				{
					return Layout.GetPosition(building);
				}
				return OriginalObject.Position;
			}
			set
			{
				if (Building != null)
				{
					Layout.SetPosition(Building, value);
				}
			}
		}

		public int Mode
		{
			get
			{
				// Only tower buildings report a mode. Other buildings and non-buildings read as 0.
				TowerBuilding towerBuilding = Building as TowerBuilding;
				if (towerBuilding == null)
				{
					return 0;
				}
				if (Layout.Positioned(towerBuilding.Index))
				{
					return Layout.GetMode(towerBuilding);
				}
				return towerBuilding.Mode;
			}
			// The setter calls ChangeMode for any Building, although the getter reads the mode
			// back only for towers.
			set
			{
				if (Building != null)
				{
					Layout.ChangeMode(Building.Index, value);
				}
			}
		}

		public Rotation Rotation => OriginalObject.Rotation;

		public FSize Size => OriginalObject.Size;

		public int DescriptionId
		{
			get
			{
				Building building = Building;
				if (building != null)
				{
					return building.DescriptionId;
				}
				Obstacle obstacle = OriginalObject as Obstacle;
				if (obstacle != null)
				{
					return obstacle.DescriptionId;
				}
				return 0;
			}
		}

		public bool IsWall => Building?.Description.IsWall ?? false;

		public BuildingDescription Description => Building?.Description;

		public int Level => Building?.Level ?? 0;

		public Building Building => OriginalObject as Building;

		/// <summary>
		/// Always BuildingFill.Empty, whatever object is wrapped.
		/// </summary>
		public BuildingFill Fill => BuildingFill.Empty;

		public bool UnderConstruction => Building?.UnderConstruction ?? false;

		public string DisplayName
		{
			get
			{
				Building building = Building;
				if (building != null)
				{
					return ShareUtils.DisplayName(building.Description);
				}
				Obstacle obstacle = OriginalObject as Obstacle;
				if (obstacle != null)
				{
					return ShareUtils.DisplayName(obstacle.Description);
				}
				return null;
			}
		}

		public int DisplayLevel => (Building != null) ? BuildingUtils.DisplayLevel(Building) : 0;

		public BaseEditorObject(ICityObject obj, Layout layout)
		{
			OriginalObject = obj;
			Layout = layout;
		}

		public override string ToString()
		{
			return $"[BaseEditorObject {OriginalObject}]";
		}
	}
}
