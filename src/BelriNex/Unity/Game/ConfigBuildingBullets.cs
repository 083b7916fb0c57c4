/*
 * Holds bullet hit points for each building, keyed by building id, level and construction state.
 * The lookup dictionary is built from the serialized array on first use. GetBulletPos picks a
 * random point from the sector that faces the shooter, and falls back to a random spot near the
 * building's base. GetTopBulletPos picks the stored point closest to the shooter's offset from the
 * building.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game
{
	public class ConfigBuildingBullets : ScriptableObject
	{
		public const int MaxSectors = 8;
		public const int MaxPointsAtSector = 5;
		/// <summary>
		/// Eight sectors of 45 degrees cover the full circle.
		/// </summary>
		const int SectorAngle = 45;

		const float MinY = 1f;
		const float MaxY = 1.8f;
		
		[Serializable]
		public class BuildingBullets
		{
			public int Id;
			public int Level;
			public bool Construction;
			public Vector3[] SectorPoints;
		}

		public BuildingBullets[] AllBuildingBullets;

		[NonSerialized]
		Dictionary<int, Vector3[]> _allPoints;

		static int BuildingHash(int id, int level, bool construction)
		{
			// Packs the key as id<<16 | level<<8 | flag; id 3, level 2 under construction gives
			// 0x30201. Levels must stay below 256 or they collide with the id bits.
			return (id << 16) | (level << 8) | (construction ? 1 : 0);
		}

		public Vector3 GetBulletPos(BelriNex.Model.User.IBuilding building, Vector3 shoterPos, bool pve)
		{
			var buildPos = View.Model2View(building.Position);
			var bb = GetAllBulletsBySector(building.Description.Id, building.Level, building.UnderConstruction);
			// Needs all 40 points for sector lookup; otherwise a random point in a 0.5 sphere
			// raised by 0.5 is used.
			if (bb != null && bb.Length >= MaxSectors * MaxPointsAtSector)
			{
				var sector = GetSector(shoterPos, buildPos);
				var point = UnityEngine.Random.Range(0, MaxPointsAtSector);
				// Sector s holds indices s*5 through s*5+4; sector 2, point 3 reads index 13.
				var pos = bb[sector * MaxPointsAtSector + point];
				return buildPos + pos;
			}
			if (Share.IsDebug)
				Debug.LogWarning("Building " + building + " has not BulletsPos");
			var sphere = UnityEngine.Random.insideUnitSphere * 0.5f;
			sphere.y += 0.5f;
			return buildPos + sphere;
		}

		public Vector3 GetTopBulletPos(BelriNex.Model.User.IBuilding building, Vector3 shoterPos, bool pve)
		{
			var buildPos = View.Model2View(building.Position);
			var bb = GetAllBulletsBySector(building.Description.Id, building.Level, building.UnderConstruction);
			Vector3 pos = new Vector3();
			if (bb != null)
			{
				Vector3 trans = shoterPos - buildPos;
				var dist = float.MaxValue;
				
				for (int i = 0, count = bb.Length; i < count; i++)
				{
					Vector3 point = bb[i];
					// Horizontal distance counts twice as much as height, so the side facing the
					// shooter matters more than matching its height; an empty array leaves pos at
					// zero.
					float newDist = ((point.x - trans.x) * (point.x - trans.x) + (point.z - trans.z) * (point.z - trans.z)) * 2 + (point.y - trans.y) * (point.y - trans.y);
					if (newDist < dist)
					{
						dist = newDist;
						pos = point;
					}
				}
			}
			else
				Debug.LogWarning("Building " + building + " has not top BulletsPos");
			return buildPos + pos;
		}

		public Vector3[] GetAllBulletsBySector(int buildingId, int buildingLevel, bool underConstruction)
		{
			if (_allPoints == null)
				_allPoints = Init();
			// Building id 14 always uses the level 1 data, and any level below 1 is read as 1.
			if (buildingId == 14)
				buildingLevel = 1;
			if (buildingLevel < 1)
				buildingLevel = 1;
			var hash = BuildingHash(buildingId, buildingLevel, underConstruction);
			Vector3[] points;
			_allPoints.TryGetValue(hash, out points);
			return points;
		}

		private static int GetSector(Vector3 shoterPos, Vector3 targetPos)
		{
			var buildBullet = shoterPos - targetPos;
			// The half-sector offset centres sector 0 on +x; a shooter straight along +z gives 90
			// + 22.5 = 112.5, which is sector 2.
			var angleDegree = Mathf.Atan2(buildBullet.z, buildBullet.x) * Mathf.Rad2Deg + SectorAngle / 2f;
			if (angleDegree < 0)
				angleDegree += 360;
			return Mathf.Clamp(Mathf.FloorToInt(angleDegree / SectorAngle), 0, MaxSectors - 1);
		}

		private Dictionary<int, Vector3[]> Init()
		{
			var dict = new Dictionary<int, Vector3[]>(AllBuildingBullets.Length);
			foreach (var bullets in AllBuildingBullets)
			{
				int hash = BuildingHash(bullets.Id, bullets.Level, bullets.Construction);
				// Two entries with the same id, level and construction flag make Dictionary.Add
				// throw.
				dict.Add(hash, bullets.SectorPoints);
			}
			return dict;
		}
	}
}
