/*
 * Prepares and swaps tree materials for battle, using static caches shared by every caller. Before
 * battle, each container's children are followed through their InstantiateBase prefab links. Every
 * mesh material of each prefab gets a cached copy with a shader keyword enabled, and that copy is
 * handed to MaterialWarmUp. ReplaceTreeMaterial later puts those copies on a live tree's active
 * renderers. Both paths reuse one renderer list, so neither may run while the other iterates it.
 */
using System.Collections.Generic;
using BelriNex.Model.User;
using Unity.GameEngine;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Islands
{
public static class BattleMaterials
{
	public static void PrepareTreesForBattle(Transform t1, Transform t2, Transform t3, Transform t4)
	{
		// When the battle is the first fake level, or the HQ is at level 1, the warm-up is skipped
		// entirely.
		if (IsFirstFakeBattle)
		{
			return;
		}
		PrepareTreesForBattle(t1);
		PrepareTreesForBattle(t2);
		PrepareTreesForBattle(t3);
		PrepareTreesForBattle(t4);
	}

	public static bool IsFirstFakeBattle
	{
		get
		{
			return (Share.BattleService.Battle != null && Share.BattleService.Battle.FakeLevel == 1) ||
			       BuildingsUtils.HqLevel(Share.City.Buildings) == 1;
		}
	}

	public static void ReplaceTreeMaterial(GameObject tree)
	{
		if (_tmpMeshRenderers == null)
		{
			_tmpMeshRenderers = new List<MeshRenderer>(8);
		} else
		{
			_tmpMeshRenderers.Clear();
		}
		tree.GetComponentsInChildren(false, _tmpMeshRenderers);
		for (int i = 0; i < _tmpMeshRenderers.Count; i++)
		{
			MeshRenderer mr = _tmpMeshRenderers[i];
			mr.material = GetFalledTreeMaterial(mr.sharedMaterial);
		}
	}

	/// <summary>
	/// Keyed by the original shared material, so each source material gets one copy however many
	/// trees use it.
	/// </summary>
	private static readonly Dictionary<Material, Material> FalledTreeMatrials = new Dictionary<Material, Material>(8);

	private static Material GetFalledTreeMaterial(Material material)
	{
		Material falled;
		if (!FalledTreeMatrials.TryGetValue(material, out falled))
		{
			falled = Object.Instantiate(material);
			falled.name = material.name + " (FallDown)";
			falled.CopyPropertiesFromMaterial(material);
			falled.EnableKeyword("WELVALIO_KW_5");
			FalledTreeMatrials.Add(material, falled);
		}
		return falled;
	}

	private static void PrepareTreesForBattle(Transform t)
	{
		if (t == null)
		{
			return;
		}
		int count = t.childCount;
		// Walks the children from last to first, skipping any child without InstantiateBase.
		while (count-- > 0)
		{
			Transform child = t.GetChild(count);
			InstantiateBase ib = child.GetComponent<InstantiateBase>();
			if (ib != null)
			{
				PrepareTreesForBattle(ib.PrefabLink);
			}
		}
	}

	private static HashSet<GameObject> _allTreePrefabs;

	private static void PrepareTreesForBattle(GameObject obj)
	{
		if (_allTreePrefabs == null)
		{
			_allTreePrefabs = new HashSet<GameObject>();
		}
		// HashSet.Add returns false for a prefab already seen, so each prefab is scanned only once
		// while the static set lives.
		if (_allTreePrefabs.Add(obj))
		{
			if (_tmpMeshRenderers == null)
			{
				_tmpMeshRenderers = new List<MeshRenderer>(8);
			} else
			{
				_tmpMeshRenderers.Clear();
			}
			obj.GetComponentsInChildren(true, _tmpMeshRenderers);
			for (int i = 0; i < _tmpMeshRenderers.Count; i++)
			{
				Material m = _tmpMeshRenderers[i].sharedMaterial;
				if (!FalledTreeMatrials.ContainsKey(m))
				{
					Material falled = GetFalledTreeMaterial(m);
					MaterialWarmUp.AddMaterial(falled);
				}
			}
		}
	}

	private static List<MeshRenderer> _tmpMeshRenderers;
}
}
