/*
 * Builds and caches hidden, inactive building objects under one parent transform.
 * CreateTempBuilding makes grey-box placeholders per footprint size and level. The
 * combined-construction methods keep one instantiated building with its construction overlay per
 * description, level and war flag, keyed by a packed integer. The cache owns these objects:
 * replacing an entry or clearing the cache destroys the old ones.
 */
using System;
using System.Collections.Generic;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using Unity.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game
{
	public class BuildingCompound
	{
		private readonly Transform _parent;
		private readonly Material _tempBuildingMaterial;
		/// <summary>
		/// Placeholder roots keyed by (size &lt;&lt; 8) | level; the dictionary is created on first
		/// use.
		/// </summary>
		private Dictionary<int, GameObject> _cubes;
		private readonly Dictionary<int, GameObject> _combinedBuildingConstruction;

		public BuildingCompound(Transform parent, Material tempBuildingMaterial)
		{
			_parent = parent;
			_tempBuildingMaterial = tempBuildingMaterial;
			_combinedBuildingConstruction = new Dictionary<int, GameObject>(32);
		}

		public GameObject CreateTempBuilding(int size, int level)
		{
			if (_cubes == null)
				_cubes = new Dictionary<int, GameObject>(16);
			// Size 3 at level 2 gives 770; keys stay distinct while level is below 256.
			var key = (size << 8) | level;
			if (!_cubes.ContainsKey(key))
			{
				var root = new GameObject("BuildingNone_w" + size + "_lvl" + level);
				root.transform.SetParent(_parent, false);
				root.SetActive(false);
				root.hideFlags = HideFlags.HideInHierarchy;
				var obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
				// Colliders are removed so the placeholder shapes take no part in physics or
				// raycasts.
				Object.Destroy(obj.GetComponent<Collider>());
				obj.transform.SetParent(root.transform, false);
				obj.transform.localPosition = new Vector3(0, 0.3f, 0);
				// Shrinks the footprint by 0.25 and lifts the cube by half of its 0.6 height, so
				// its base sits at zero.
				obj.transform.localScale = new Vector3(size - 0.25f, 0.6f, size - 0.25f);
				obj.GetComponent<Renderer>().sharedMaterial = _tempBuildingMaterial;
				// Post positions sit 0.4 inside the half-size, corners first, then the center and
				// edge midpoints; size 3 gives off = 1.1.
				var off = size*0.5f - 0.4f;
				var colPos = new[]
					{
						new Vector2(off, off),
						new Vector2(-off, -off),
						new Vector2(off, -off),
						new Vector2(-off, off),
						new Vector2(0, 0),
						new Vector2(off, 0),
						new Vector2(-off, 0),
						new Vector2(0, off),
						new Vector2(0, -off),
					};
				// Places one cylinder per level, capped at the nine listed positions.
				for (var i = 0; i < level && i < colPos.Length; i++)
				{
					var cyl = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
					Object.Destroy(cyl.GetComponent<Collider>());
					cyl.GetComponent<Renderer>().sharedMaterial = _tempBuildingMaterial;
					cyl.transform.SetParent(root.transform, false);
					cyl.transform.localPosition = new Vector3(colPos[i].x, 0.75f, colPos[i].y);
					cyl.transform.localScale = new Vector3(0.4f, 0.3f, 0.4f);
				}
				_cubes[key] = root;
			}
			return _cubes[key];
		}

		public GameObject GetCombinedBuildingConstruction(int descriptionId, int level, bool forWar)
		{
			var hash = GetHashForCombinedBuildingConstruction(descriptionId, level, forWar);
			GameObject obj;
			_combinedBuildingConstruction.TryGetValue(hash, out obj);
			return obj;
		}

		public GameObject CreateCombinedBuildingConstruction(int descriptionId, int level, bool forWar,
		                                                     GameObject buildingPrefab, GameObject constructPrefab,
		                                                     Texture lightmapTexture)
		{
			GameObject obj;
			var building = Object.Instantiate(buildingPrefab);
			building.transform.SetParent(_parent, false);
			building.SetActive(false);
			building.hideFlags = HideFlags.HideInHierarchy;
			if (constructPrefab != null)
			{
				var construct = Object.Instantiate(constructPrefab);
				construct.transform.SetParent(building.transform, false);
				construct.transform.localPosition = Vector3.zero;
				var highlight = building.GetComponent<BuildingHighlight>();
				// The construct's renderer is added to the highlight targets only when the
				// building already lists some.
				if (highlight != null && highlight.ApplyTo != null && highlight.ApplyTo.Length > 0)
				{
					Array.Resize(ref highlight.ApplyTo, highlight.ApplyTo.Length + 1);
					highlight.ApplyTo[highlight.ApplyTo.Length - 1] = construct.GetComponent<MeshRenderer>();
				}
			}
			var randomTrees = building.GetComponent<BuildingGameObject.BuildingRandomTrees>();
			if (randomTrees != null)
			{
				randomTrees.TreeDensity = 0;
			}
			if (lightmapTexture != null)
			{
				var ground = global::Unity.Utils.Utils.FindRecursive(building, "Ground");
				if (ground != null)
				{
					var rendererGround = ground.GetComponent<MeshRenderer>();
					// Cloning the shared material keeps the lightmap change off every other
					// building that uses the same material.
					var mat = Object.Instantiate(rendererGround.sharedMaterial);
					mat.CopyPropertiesFromMaterial(rendererGround.sharedMaterial);
					mat.EnableKeyword("WELVALIO_KW_7");
					mat.SetTexture("_LightMapExtraTex", lightmapTexture);
					rendererGround.material = mat;
				}
				else
				{
					UnityEngine.Debug.LogWarning("[BuildingLinks] Undefined Ground at building=" + buildingPrefab);
				}
			}
			var hash = GetHashForCombinedBuildingConstruction(descriptionId, level, forWar);
			// An object already stored under the same key is destroyed before it is replaced.
			if (_combinedBuildingConstruction.TryGetValue(hash, out obj))
				Object.Destroy(obj);
			_combinedBuildingConstruction[hash] = building;
			return building;
		}

		public void ClearAllCombinedBuildingConstruction()
		{
			foreach (var obj in _combinedBuildingConstruction.Values)
			{
				Object.Destroy(obj);
			}
			_combinedBuildingConstruction.Clear();
		}

		private int GetHashForCombinedBuildingConstruction(int descriptionId, int level, bool forWar)
		{
			// Packs the three values: id 5, level 3 and forWar give 327680 + 768 + 2 = 328450.
			// Keys stay distinct while level is below 256.
			return (descriptionId << 16) | (level << 8) | (forWar ? 2 : 1);
		}
	}
}
