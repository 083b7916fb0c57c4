/*
 * Builds the fog over the PvE map. Update sorts each cell into a cell type, which drives the
 * exploring markers, and a fog state, which drives the mask texture and four cloud meshes. It also
 * marks cells being explored and the cursor neighbours that should be explored. The texture and
 * meshes are rebuilt only when a hash of cell types and explore coordinates changes, while markers
 * are returned to the pool and placed again on every call. Update returns the earliest finish time
 * among exploring cells, or DateTime.MaxValue.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using global::Common.Geometry;
	using BelriNex.Model.Config;
	using BelriNex.Model.Pve;
	using BelriNex.Unity.Game.Components.Pve;
	using BelriNex.Unity.Game.UserScenes;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Rendering;
	using Debug = UnityEngine.Debug;

	public class PveFogWar
	{
		#region Private fields

		/// <summary>
		/// Flat arrays indexed j * _sizeX + i. They are allocated on the first Update from that
		/// map's size and reused afterwards.
		/// </summary>
		private FogCellType[] _lastMap;

		private FogState[] _lastStateMap;

		private int _sizeX;

		private int _sizeY;

		private readonly Mesh _fogOpaque;

		private readonly Mesh _fogTransp;

		private readonly Mesh _fogHills;

		private readonly Mesh _fogHillPlanes;

		private readonly PveFogWarMask _cellsTexture;

		private bool _inited;

		/// <summary>
		/// Hash from the last rebuild. Exit resets it to 0.
		/// </summary>
		private int _lashHashCode;

		private readonly GameObject _exploringCellPrefab;

		private readonly List<KeyValuePair<Vector, TimeSpan>> _tempExploringList = new List<KeyValuePair<Vector, TimeSpan>>();

		private readonly List<GameObject> _exploreTransforms = new List<GameObject>();

		private const float GridHeight = 0.35f;

		private readonly IMapFiller _mapFiller;
		#endregion

		public PveFogWar(Transform parent, IMapFiller mapFiller, Material pveFogOpaqueMaterial, Material pveFogTranspMaterial, Material pveFogHillsMaterial, Material pveFogHillPlanesMaterial, GameObject exploringCellPrefab)
		{
			Root = new GameObject("PveFogWar");
			var tr = Root.transform;
			tr.SetParent(parent, false);
			tr.localPosition = new Vector3(2, 0.2f, 2);
			_cellsTexture = Root.AddComponent<PveFogWarMask>();

			_fogOpaque = CreateNewLayer(tr, "fogOpaque", pveFogOpaqueMaterial, Vector3.zero);
			_fogTransp = CreateNewLayer(tr, "fogTransp", pveFogTranspMaterial, Vector3.zero);
			_fogHills = CreateNewLayer(tr, "fogHills", pveFogHillsMaterial, Vector3.zero);
			_fogHillPlanes = CreateNewLayer(tr, "fogHillPlanes", pveFogHillPlanesMaterial, Vector3.zero);
			_exploringCellPrefab = exploringCellPrefab;
			_mapFiller = mapFiller;
		}

		public GameObject Root { get; private set; }

		public DateTime Update(PveMap map, Vector cursorPosition)
		{
			var mapX = map.Cols;
			var mapY = map.Rows;
			if (_lastMap == null)
			{
				_lastMap = new FogCellType[mapX * mapY];
				_lastStateMap = new FogState[mapX * mapY];
				_sizeX = mapX;
				_sizeY = mapY;
				_inited = false;
			}

			// The hash is seeded with the cell count and mixed by multiplying by 314159 and adding
			// each value. A changed cell type or explore coordinate therefore normally changes it.
			var hashCode = mapX * mapY;
			var path = map.Path;

			for (var j = 0; j != mapY; j++)
			{
				for (var i = 0; i != mapX; i++)
				{
					var v = new Vector(i, j);
					var opened = map.Revealed(v);
					var index = j * _sizeX + i;

					FogCellType t;
					FogState s;
					if (opened)
					{
						t = FogCellType.Opened;
						s = FogState.Opened;
					}
					else
					{
						t = map.Explored(v) ? FogCellType.Explored : FogCellType.Closed;
						var cell = map[v];
						// Unrevealed cells holding a campaign get the Hiding state; other
						// unrevealed cells are Closed.
						s = cell.Content is PveCampaign ? FogState.Hiding : FogState.Closed;
					}

					_lastMap[index] = t;
					_lastStateMap[index] = s;
					hashCode = hashCode * 314159 + (int) t;
				}
			}

			var closestOpenHappenAt = DateTime.MaxValue;
			if (path.Status == PveStatus.Explore)
			{
				// Exploring entries are read only while the path status is Explore. Each time is
				// now plus the entry's TimeSpan.
				path.ExploringInfo(_tempExploringList);
				if (_tempExploringList.Count > 0)
				{
					var now = DateTime.UtcNow;
					foreach (var kvp in _tempExploringList)
					{
						var happenAt = now + kvp.Value;
						if (happenAt < closestOpenHappenAt)
						{
							closestOpenHappenAt = happenAt;
						}

						var c = kvp.Key;
						// The coordinate is mixed in as Y * 100 + X, so (3, 2) adds 203.
						hashCode = hashCode * 314159 + (c.Y * 100 + c.X);
						// Only the cell type becomes Exploring; the fog state stays as computed
						// above.
						_lastMap[c.Y * _sizeX + c.X] = FogCellType.Exploring;
					}
				}
			}

			// Cursor neighbours that the path says should be explored are also shown as Exploring.
			foreach (var dp in PveMapConfig.Neighbors)
			{
				var c = cursorPosition + dp;
				if (path.ShouldExplore(c))
				{
					hashCode = hashCode * 314159 + (c.Y * 100 + c.X);
					_lastMap[c.Y * _sizeX + c.X] = FogCellType.Exploring;
				}
			}

			Share.PveAnimator.RevealedPercent = PveUtils.RevealedPercent();

			// Rebuilds on the first Update and whenever the hash differs. After Exit the stored
			// hash is 0, so the next Update rebuilds unless its own hash is 0.
			if (!_inited || _lashHashCode != hashCode)
			{
				_lashHashCode = hashCode;
				_inited = true;

				_cellsTexture.UpdateCells(_lastStateMap, _sizeX, _sizeY);
				UpdateCloudMesh(_fogOpaque, _fogTransp, _fogHills, _fogHillPlanes, _lastStateMap, Share.PrefabLinks.PveLinks.PveCloudsLowerBorderColor, Share.PrefabLinks.PveLinks.PveCloudsUpperBorderColor, Share.PrefabLinks.PveLinks.PveCloudsHillBottomColor, Share.PrefabLinks.PveLinks.PveCloudsHillTopColor,
				                Share.PrefabLinks.PveLinks.PveCloudsHillTopBorderColor);
			}

			// Markers are rebuilt on every call, even when the meshes are not.
			UpdateExploreCells(_lastMap, _lastStateMap);
			return closestOpenHappenAt;
		}

		private void UpdateExploreCells(FogCellType[] map, FogState[] states)
		{
			foreach (var go in _exploreTransforms)
			{
				Share.Pools.PvePool.ReturnToPool(go);
			}

			_exploreTransforms.Clear();
			for (var i = 0; i < map.Length; i++)
			{
				var mapCellType = map[i];
				var isExploring = mapCellType == FogCellType.Exploring;
				var isExplored = mapCellType == FogCellType.Explored;
				if (isExploring || isExplored)
				{
					// Recovers the coordinates from the flat index: with _sizeX 10, index 23 is
					// (3, 2).
					var x = i % _sizeX;
					var y = i / _sizeX;
					var v = new Vector(x, y);
					var go = Share.Pools.PvePool.GetFromPool(_exploringCellPrefab, 3);
					go.transform.position = ViewPve.CellCenter2View(v) + Vector3.up * 0.4f;
					var script = go.GetComponent<PveExploringCell>();
					// Tells the marker whether the cell is explored or still exploring, whether
					// its state is Hiding, and whether the map filler has not filled it.
					script.Init(isExplored, states[i] == FogState.Hiding, !_mapFiller.Filled(v));
					_exploreTransforms.Add(go);
				}
			}
		}

		#region Cloud mesh

		private void UpdateCloudMesh(Mesh opaqueMesh, Mesh transpMesh, Mesh hillsMesh, Mesh hillPlanesMesh, FogState[] map, Color lowerBorderColor, Color upperBorderColor, Color hillBottomColor, Color hillTopColor, Color hillTopBorderColor)
		{
			CloudBuilder.CombineMesh(opaqueMesh, transpMesh, hillsMesh, hillPlanesMesh, true, map, _sizeX, _sizeY, FogState.Opened, FogState.Hiding, 4f, 1.6f, 1.3f, 0.7f, 0.9f, 1, 1, 1, 1.5f, 3, 4, 0.54f, 0.38f, 0.15f, 1.6f, 0.58f,
			                         8, lowerBorderColor, upperBorderColor, hillBottomColor, hillTopColor, hillTopBorderColor, true, true, true, true, true);
		}
		#endregion

		/// <summary>
		/// Resetting the hash forces the next Update to rebuild the texture and meshes unless that
		/// hash is 0. The mask is exited too.
		/// </summary>
		public void Exit()
		{
			_lashHashCode = 0;
			if (_cellsTexture != null)
			{
				_cellsTexture.Exit();
			}
		}

		/// <summary>
		/// Creates a child object with a MeshFilter and MeshRenderer and returns its empty mesh,
		/// which UpdateCloudMesh later fills in place.
		/// </summary>
		private static Mesh CreateNewLayer(Transform parent, string layerName, Material material, Vector3 localPos)
		{
			var m = new Mesh();
			var obj = new GameObject(layerName);
			obj.transform.SetParent(parent, false);
			obj.transform.localPosition = localPos;
			var mf = obj.AddComponent<MeshFilter>();
			mf.mesh = m;
			var mr = obj.AddComponent<MeshRenderer>();
			mr.sharedMaterial = material;
			return m;
		}

		/// <summary>
		/// FogCellType drives the exploring markers; FogState drives the mask texture and cloud
		/// meshes.
		/// </summary>
		public enum FogCellType
		{
			Opened,
			Closed,
			Exploring,
			Explored
		}

		public enum FogState
		{
			Opened,
			Closed,
			Hiding
		}
	}
}
