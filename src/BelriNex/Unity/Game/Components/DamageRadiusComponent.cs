/*
 * Draws inner and outer range rings around a building. Create computes both radii, returns null
 * when the building has no outer range, and picks the air sweeper subclass for that turret type.
 * UpdateModel moves the root to the building and rebuilds the ring models only when either radius
 * has changed by at least 0.1. Each ring is a prefab instance scaled by the ratio of the wanted
 * radius to the prefab's own radius.
 */
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;
using Common.Geometry;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components
{
	public class DamageRadiusComponent : IDestroyableComponent, IComponentForBuilding, IComponentForCityObject
	{
		/// <summary>
		/// Used both as the rings' height above the ground and as the radius change that triggers a
		/// rebuild.
		/// </summary>
		protected const float DefYPos = .1f;
		
		public IBuilding Building { get; set; }
		public readonly GameObject Root;
		protected GameObject ModelInner;
		protected GameObject ModelOuter;
		
		private float _lastRadiusInner;
		private float _lastRadiusOuter;

		public DamageRadiusComponent(IBuilding building, Transform parent)
		{
			Building = building;

			Root = new GameObject("DamageRadius");
			Root.transform.SetParent(parent, false);
			
			UpdateModel();
		}

		public FRect Rect => Building.Rect();
		
		public static DamageRadiusComponent Create(IBuilding building, Transform parent)
		{
			if (building == null)
			{
				return null;
			}

			CalcRadius(building, out var radiusInner, out var radiusOuter);
			if (radiusOuter <= 0)
			{
				return null;
			}
			
			return building.Description.SpecialType == SpecialBuilding.TurretAirSweeper
					? (DamageRadiusComponent) new AirSweeperDamageRadiusComponent(building, parent)
					: new DamageRadiusComponent(building, parent) ;
		}

		public void UpdateModel()
		{
			if (Building == null || Root == null)
			{
				return;
			}
			
			Root.transform.position = View.Model2View(Building.Position);
			CalcRadius(Building, out var radiusInner, out var radiusOuter);
			// The last radii start at 0, so the first call rebuilds for any positive outer radius.
			if (NeedUpdateRadius(radiusInner, radiusOuter))
			{
				_lastRadiusInner = radiusInner;
				_lastRadiusOuter = radiusOuter;
				
				UpdateRadiusModels(radiusInner, radiusOuter);
			}
		}

		protected virtual void UpdateRadiusModels(float radiusInner, float radiusOuter)
		{
			if (ModelInner != null)
			{
				Object.Destroy(ModelInner);
				ModelInner = null;
			}
			if (radiusInner > 0)
			{
				var rPrefab = Share.PrefabLinks.Buildings.DamageRadiusInner;
				ModelInner = CreateModel(rPrefab, radiusInner);
			}
				
			if (ModelOuter != null)
			{
				Object.Destroy(ModelOuter);
				ModelOuter = null;
			}
			if (radiusOuter > 0)
			{
				var rPrefab = FindNearestPrefab(radiusOuter);
				ModelOuter = CreateModel(rPrefab, radiusOuter);
			}
		}
		
		protected virtual bool NeedUpdateRadius(float radiusInner, float radiusOuter)
		{
			// No rebuild when the outer radius is 0. For example, last outer 10 and new 10.05
			// differ by less than 0.1, so nothing is rebuilt.
			return radiusOuter > 0 && 
			       (
				    Mathf.Abs(_lastRadiusInner - radiusInner) >= DefYPos ||
				    Mathf.Abs(_lastRadiusOuter - radiusOuter) >= DefYPos
			       );
		}

		/// <summary>
		/// A clan bunker above level 0 has a fixed outer radius of 12 and no inner radius. A tower
		/// takes square roots of ModelSMinRange and ModelSRange; for example, 100 gives 10, and an
		/// XBow with Mode above 0 adds 3 for 13. Any other level gives 0 and 0.
		/// </summary>
		private static void CalcRadius(IBuilding building, out float radiusInner, out float radiusOuter)
		{
			radiusInner = 0;
			radiusOuter = 0;
			if (building == null)
			{
				return;
			}

			BuildingDescription desc = building.Description;
			if (desc == null)
			{
				return;
			}

			BuildingLevel level = desc.Level(building.Level);
			if (level is ClanBunkerLevel)
			{
				if (building.Level > 0)
				{
					radiusInner = 0;
					radiusOuter = 12f;
				}
			}
			else if (level is TowerLevel tl)
			{
				radiusInner = Mathf.Sqrt(tl.ModelSMinRange.ToFloat());
				radiusOuter = Mathf.Sqrt(tl.ModelSRange.ToFloat());
					
				if (desc.SpecialType == SpecialBuilding.TurretXBow &&
				    ((IBuildingWithMode) building).Mode > 0)
				{
					radiusOuter += 3f;
				}
			}
		}

		public void Destroy()
		{
			Object.Destroy(Root);
		}

		protected GameObject CreateModel(BuildingLinks.DamageRadius r, float radiusInner)
		{
			// For example, a prefab radius of 5 and a wanted radius of 12 give a uniform scale of
			// 2.4.
			float rScale = radiusInner / r.Radius;
			GameObject rModel = Object.Instantiate(r.Prefab);
			rModel.transform.SetParent(Root.transform, false);
			rModel.transform.localPosition = new Vector3(0, DefYPos, 0);
			rModel.transform.localScale = new Vector3(rScale, rScale, rScale);
			return rModel;
		}
		
		/// <summary>
		/// Picks the outer prefab whose radius is closest to the wanted one; on a tie the first
		/// wins, and an empty list gives null.
		/// </summary>
		protected BuildingLinks.DamageRadius FindNearestPrefab(float radius)
		{
			float minAbs = float.MaxValue;
			BuildingLinks.DamageRadius res = null;
			foreach (var r in Share.PrefabLinks.Buildings.DamageRadiusOuter)
			{
				float abs = Mathf.Abs(r.Radius - radius);
				if (abs < minAbs)
				{
					minAbs = abs;
					res = r;
				}
			}
			return res;
		}
	}
}
