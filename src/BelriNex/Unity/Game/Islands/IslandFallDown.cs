/*
 * Breaks an island's edges away piece by piece. Each of four side containers holds child pieces
 * that fall when a neighbour drops. Fallen pieces are kept in _falled, so they are never dropped
 * twice and material swaps skip them. MoveTrees must run first for trees to follow their pieces.
 * It reparents trees onto same-named pieces and records them, each with an optional burned copy,
 * in _trees, which both the falling path and the death path read.
 */
using System.Collections.Generic;
using Unity.GameEngine;
using Unity.Utils;
using static Unity.Utils.BitGrid;
using UnityEngine;

namespace BelriNex.Unity.Game.Islands
{
public class IslandFallDown : MonoBehaviour, IIslandFallDown
{
	public GameObject LeftFallSide;
	public GameObject RightFallSide;
	public GameObject UpFallSide;
	public GameObject DownFallSide;

	/// <summary>
	/// With full false, only the first active, not yet fallen piece drops per call; with full true,
	/// every such piece drops.
	/// </summary>
	public void ShowFallDown(Side side, bool full)
	{
		GameObject falledPart = GetSide(side);
		// Nothing happens while this island's own object is inactive.
		if (falledPart == null || !gameObject.activeSelf)
		{
			return;
		}
		Transform fst = falledPart.transform;
		int count = fst.childCount;
		for (int i = 0; i < count; i++)
		{
			GameObject pieceToFall = fst.GetChild(i).gameObject;
			if (pieceToFall.activeSelf && !IsPieceFalled(pieceToFall))
			{
				FallPiece(pieceToFall);
				if (!full)
				{
					return;
				}
			}
		}
	}

	public int CountFallDown(Side side)
	{
		GameObject falledPart = GetSide(side);
		// Counts every child, fallen or not.
		return (falledPart != null) ? falledPart.transform.childCount : 0;
	}

	public void SetDeathMaterial(bool toDeath)
	{
		if (Share.PrefabLinks == null)
		{
			return;
		}
		ReplaceMaterial[] deathMaterial = Share.PrefabLinks.Buildings.DeathIsland;
		if (deathMaterial == null || deathMaterial.Length == 0)
		{
			return;
		}
		// Swaps materials on the island and on the pieces that have not fallen; returnOriginal is
		// the inverse of toDeath.
		MaterialUtils.ChangeMaterial(transform, deathMaterial, !toDeath);
		ChangeMaterial(Side.Left, deathMaterial, !toDeath);
		ChangeMaterial(Side.Right, deathMaterial, !toDeath);
		ChangeMaterial(Side.Up, deathMaterial, !toDeath);
		ChangeMaterial(Side.Down, deathMaterial, !toDeath);
		BurnAllTrees();
	}

	public void MoveTrees(Transform treesLeft, Transform treesRight, Transform treesUp, Transform treesDown)
	{
		if (_trees == null)
		{
			_trees = new List<GameObject>(8);
		}
		MoveTreeSide(treesLeft, LeftFallSide.transform);
		MoveTreeSide(treesRight, RightFallSide.transform);
		MoveTreeSide(treesUp, UpFallSide.transform);
		MoveTreeSide(treesDown, DownFallSide.transform);
	}

	public void ChangeMaterial(Side side, ReplaceMaterial[] newMaterials, bool returnOriginal)
	{
		GameObject go = GetSide(side);
		if (go == null)
		{
			return;
		}
		Transform t = go.transform;
		int count = t.childCount;
		for (int childID = 0; childID < count; childID++)
		{
			Transform child = t.GetChild(childID);
			if (IsPieceFalled(child.gameObject))
			{
				continue;
			}
			MaterialUtils.ChangeMaterial(child, newMaterials, returnOriginal);
		}
	}

	private void MoveTreeSide(Transform treesContainer, Transform transformFallSide)
	{
		if (treesContainer == null)
		{
			return;
		}
		int count = transformFallSide.childCount;
		GameObject[] falledTreePrefabs = null;
		if (Share.PrefabLinks != null)
		{
			falledTreePrefabs = Share.PrefabLinks.Buildings.DeathTrees;
		}
		int childID = treesContainer.childCount;
		while (childID-- > 0)
		{
			Transform tree = treesContainer.GetChild(childID);
			if (!tree.gameObject.activeSelf)
			{
				continue;
			}
			// Trees are matched to pieces by exact name. A tree with no matching piece stays where
			// it is and is logged.
			Transform pieceTr = null;
			for (int i = 0; i < count; i++)
			{
				Transform t = transformFallSide.GetChild(i);
				if (tree.name == t.name)
				{
					pieceTr = t;
					break;
				}
			}
			if (pieceTr == null)
			{
				Debug.LogWarning("Wrong name=\"" + tree.name + "\" at tree " + global::Unity.Utils.Utils.FullName(tree.gameObject), tree.gameObject);
				continue;
			}
			// worldPositionStays true keeps the tree in place while it becomes a child of the
			// piece, so it moves with the piece when it falls.
			tree.SetParent(pieceTr, true);
			// _trees is filled in pairs: even slots hold the live tree and odd slots hold its
			// burned copy or null. This keeps the steps of 2 below aligned.
			_trees.Add(tree.gameObject);
			GameObject burned = null;
			if (falledTreePrefabs != null)
			{
				burned = Instantiate(falledTreePrefabs[Random.Range(1, falledTreePrefabs.Length)]);
				burned.transform.SetParent(pieceTr, false);
				burned.transform.position = tree.position;
				// The burned copy sits at the tree's position and stays hidden until BurnAllTrees
				// shows it.
				burned.SetActive(false);
			}
			_trees.Add(burned);
		}
	}

	/// <summary>
	/// Static, so the dust effect plays at most once per second across all islands.
	/// </summary>
	private static float _lastEffectFallingTime;

	private GameObject GetSide(Side side)
	{
		switch (side)
		{
			case Side.Left:
				return LeftFallSide;
			case Side.Left1:
				return LeftFallSide;
			case Side.Right:
				return RightFallSide;
			case Side.Right1:
				return RightFallSide;
			case Side.Up:
				return UpFallSide;
			case Side.Up1:
				return UpFallSide;
			case Side.Down:
				return DownFallSide;
			case Side.Down1:
				return DownFallSide;
		}

		return null;
	}

	private List<GameObject> _falled;

	private bool IsPieceFalled(GameObject piece)
	{
		return _falled != null && _falled.Contains(piece);
	}

	private void FallPiece(GameObject piece)
	{
		if (IsPieceFalled(piece)) return;
		if (_falled == null)
		{
			_falled = new List<GameObject>(8);
		}
		_falled.Add(piece);
		// A piece under an inactive hierarchy cannot run the fall coroutine, so it is hidden at
		// once instead.
		if (gameObject.activeInHierarchy)
		{
			if (Time.time - _lastEffectFallingTime >= 1f && Share.Pools != null && Share.Pools.BattlePool != null)
			{
				_lastEffectFallingTime = Time.time;
				var r = piece.GetComponent<MeshRenderer>();
				if (r != null)
				{
					Bounds bounds = r.bounds;
					Vector3 center = bounds.center;
					// Dust is placed at the top centre of the piece's render bounds.
					center.y = bounds.max.y;
					{
						GameObject smoke = Share.Pools.BattlePool.GetEffect(BattlePoolManager.Effect.IslansDustFalling, 8);
						smoke.transform.position = center;
					}
				}
			}
			// Trees on this piece get the fallen-tree material before the fall starts.
			ReplaceNormalTreeMaterials(piece);
			FallPieces.DoFallPiece(this, piece);
		} else
		{
			piece.SetActive(false);
		}
	}

	private List<GameObject> _trees;

	private void ReplaceNormalTreeMaterials(GameObject piece)
	{
		if (_trees == null)
		{
			return;
		}
		Transform pieceTr = piece.transform;
		for (int i = 0; i < _trees.Count; i += 2)
		{
			GameObject tree = _trees[i];
			if (tree != null && tree.activeSelf && tree.transform.parent == pieceTr)
			{
				BattleMaterials.ReplaceTreeMaterial(tree);
			}
		}
	}

	private void BurnAllTrees()
	{
		if (_trees == null)
		{
			return;
		}
		for (int i = 0; i < _trees.Count; i += 2)
		{
			var tree = _trees[i];
			if (tree != null)
			{
				// Trees on pieces that have already fallen are left alone. Otherwise the live tree
				// is hidden and its burned copy, if any, is shown.
				if (IsPieceFalled(tree.transform.parent.gameObject))
				{
					continue;
				}
				tree.SetActive(false);
			}
			tree = _trees[(i + 1)];
			if (tree != null)
			{
				tree.SetActive(true);
			}
		}
	}
}
}
