/*
 * Shows, hides and, in battle, breaks apart the decorative trees around an island tile. While no
 * battle has begun, UpdateEnvironment seeds a shared random generator from the building's grid
 * position. For each of the four side containers it then hides trees that stand on occupied
 * neighbor cells and shows a random subset of the rest, scaled by TreeDensity. The first battle
 * call instantiates a hidden destroyed-island copy and records which sides are free. Later damage,
 * neighbor-fall or death calls swap the intact mesh for that copy and ask its manager to drop side
 * pieces, while SetRuined swaps the material and scales the trees out or back in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Islands
{
	public class IslandRandomTrees : MonoBehaviour, IBuildingEnvironment, IShowDestroyed, IHomeRestore, IShowDeath, IComponent
	{
		[Tooltip("Разделить деревья по сторонам")]
		public Transform TreesLeft;
		public Transform TreesRight;
		public Transform TreesUp;
		public Transform TreesDown;

		[Tooltip("Префаб разрушаемого острова")]
		public GameObject DestroyedIslandPrefab;

		[Range(0f, 1f)]
		public float TreeDensity = 0.5f;

		/// <summary>
		/// Passed to UnityEngine.Random.Range, whose upper bound is exclusive, so each side piece
		/// gets a threshold from 5 to 50.
		/// </summary>
		private const int MaxIslandSidePercent = 51;
		private const int MinIslandSidePercent = 5;
		private const float PauseBeforeChangeTextureOnDeath = 0.2f;

		/// <summary>
		/// Shared by all instances and reseeded in each UpdateEnvironment call, so a given position
		/// always gets the same draws; TmpList is cleared at the start of every UpdateTrees call,
		/// so its contents only matter within one call.
		/// </summary>
		private static readonly SimpleRandom Rnd = new SimpleRandom();
		private static readonly List<int> TmpList = new List<int>(16);

		/// <summary>
		/// Pending fall-down thresholds sorted ascending; built on the first SetDestroyedPercent
		/// and trimmed from the end as they are reached, so each piece falls once.
		/// </summary>
		private List<SideToFallDown> _sidesToFallDown;
		private GameObject _destroyedIsland;
		private IIslandFallDown _destroyedIslandManager;
		/// <summary>
		/// Side flags with no neighbor, captured once in PrepareForBattle; stays zero, meaning
		/// every side counts as occupied, if no controller was stored.
		/// </summary>
		private BitGrid.Side _freeSides;
		private bool _warStarted;
		private bool _dead;
		private bool _ruined;
		private ICityObject _building;
		private NeighborsController2 _controller;

		/// <summary>
		/// Reading reports whether death has started; setting true starts the death sequence once,
		/// and setting false does nothing.
		/// </summary>
		public bool Death
		{
			get { return _dead; }
			set
			{
				if (value)
				{
					DoDeath();
				}
			}
		}

		public bool NeedDestroyContainer
		{
			get { return false; }
		}


		public void UpdateEnvironment(ICityObject building, NeighborsController2 controller = null)
		{
			// The layout freezes once battle prep has run, and a null controller leaves nothing to
			// test cells against; in both cases the earlier building and controller are kept.
			if (_warStarted || controller == null)
			{
				return;
			}
			_building = building;
			_controller = controller;

			if (TreeDensity > 1f)
			{
				TreeDensity = 1f;
			}

			// The seed mixes Y scaled by 97 with X, e.g. Y raw 2 and X raw 5 give 199; the four
			// sides then always consume draws in the same order.
			Rnd.SetSeed(building.Position.Y.RawValue * 97 + building.Position.X.RawValue);
			UpdateTrees(TreesLeft, controller, Rnd, BitGrid.Side.Left);
			UpdateTrees(TreesRight, controller, Rnd, BitGrid.Side.Right);
			UpdateTrees(TreesUp, controller, Rnd, BitGrid.Side.Up);
			UpdateTrees(TreesDown, controller, Rnd, BitGrid.Side.Down);
		}

		public void SetDestroyedPercent(int percent)
		{
			// A percent of 100 or more is ignored here, as is any call after death.
			if (percent >= 100 || _dead)
			{
				return;
			}

			if (!_warStarted)
			{
				PrepareForBattle();
			}
			if (_destroyedIsland != null && !_destroyedIsland.activeSelf)
			{
				SwitchToDestroyedIsland();
			}

			if (_sidesToFallDown == null)
			{
				_sidesToFallDown = InitSidesToFallDown();
			}

			int i = _sidesToFallDown.Count;
			// Walks from the largest threshold down, dropping every piece whose threshold is at or
			// above percent; e.g. thresholds 10, 25, 40 and percent 30 drop the 40 piece, and 25
			// ends the loop because the list is sorted.
			while (i-- > 0 && _sidesToFallDown[i].Percent >= percent)
			{
				if (_destroyedIslandManager != null)
				{
					_destroyedIslandManager.ShowFallDown(_sidesToFallDown[i].Side, false);
				}
				_sidesToFallDown.RemoveAt(i);
			}
		}

		public void NeighborDropDown(BitGrid.Side side, bool skipAnimation)
		{
			if (_dead)
			{
				return;
			}
			// A skipped animation returns before battle prep, so nothing falls for that side.
			if (skipAnimation)
			{
				return;
			}

			if (!_warStarted)
			{
				PrepareForBattle();
			}
			if (_destroyedIslandManager != null)
			{
				SwitchToDestroyedIsland();
				_destroyedIslandManager.ShowFallDown(side, true);
			}
		}

		public void PrepareForBattle()
		{
			if (_warStarted)
			{
				return;
			}
			_warStarted = true;

			// The copy gets an identity local transform under this island so it overlaps the
			// intact one exactly, and it stays hidden until SwitchToDestroyedIsland activates it.
			if (DestroyedIslandPrefab != null)
			{
				_destroyedIsland = Instantiate(DestroyedIslandPrefab);
				Transform islandTransform = _destroyedIsland.transform;
				islandTransform.SetParent(transform, false);
				islandTransform.localPosition = Vector3.zero;
				islandTransform.localRotation = Quaternion.identity;

				_destroyedIslandManager = _destroyedIsland.GetComponent<IIslandFallDown>();
				BattleMaterials.PrepareTreesForBattle(TreesLeft, TreesRight, TreesUp, TreesDown);
				_destroyedIsland.SetActive(false);
			}

			if (_controller != null)
			{
				// Free sides are read for the stored building only here and are not refreshed
				// later.
				_freeSides = _controller.GetFreeSides(_building);
			}
		}

		public void SetRuined(bool ruined)
		{
			// Returning on an unchanged state keeps repeated calls from restarting the scale-up
			// animation.
			if (ruined == _ruined)
			{
				return;
			}
			_ruined = ruined;

			MaterialUtils.ChangeMaterial(transform, Share.PrefabLinks.Buildings.DeathIsland, !ruined);

			// The delay is shared by ref across all four containers, so trees pop up one after
			// another 0.1 s apart, e.g. the fifth tree overall starts at 0.4 s.
			float delay = 0f;
			AnimTreesUp(TreesLeft, !ruined, ref delay);
			AnimTreesUp(TreesRight, !ruined, ref delay);
			AnimTreesUp(TreesUp, !ruined, ref delay);
			AnimTreesUp(TreesDown, !ruined, ref delay);
		}

		private void AnimTreesUp(Transform treeContainer, bool startAnim, ref float delay)
		{
			// Ruining sets every tree, hidden ones included, to zero scale; restoring sets full
			// scale and attaches a staggered scale-up animation.
			Vector3 defScale = !startAnim ? Vector3.zero : Vector3.one;
			foreach (GameObject tree in GetTrees(treeContainer, false))
			{
				tree.transform.localScale = defScale;
				if (startAnim)
				{
					AnimScaleUp anim = AnimScaleUp.Create(tree);
					anim.Delay = delay;
					delay += 0.1f;
				}
			}
		}

		private void DoDeath()
		{
			if (_dead)
			{
				return;
			}
			_dead = true;

			StartCoroutine(ShowDeath());
		}

		private IEnumerator ShowDeath()
		{
			// Waits one frame after Death is set before switching to the destroyed island.
			yield return null;

			if (!_warStarted)
			{
				PrepareForBattle();
			}
			SwitchToDestroyedIsland();
			if (_destroyedIslandManager != null)
			{
				// On death only sides that have a neighbor drop their pieces.
				FallDownIfNotFree(BitGrid.Side.Left);
				FallDownIfNotFree(BitGrid.Side.Right);
				FallDownIfNotFree(BitGrid.Side.Up);
				FallDownIfNotFree(BitGrid.Side.Down);
			}

			// The death material is applied after a short pause, once the falling has already
			// begun.
			yield return new WaitForSeconds(PauseBeforeChangeTextureOnDeath);

			if (_destroyedIslandManager != null)
			{
				_destroyedIslandManager.SetDeathMaterial(true);
			}
		}

		private void SwitchToDestroyedIsland()
		{
			// Runs its body once, because the copy stays active afterwards; it hides the intact
			// mesh, and trees are moved into the copy only in HD mode.
			if (_destroyedIsland != null && !_destroyedIsland.activeSelf)
			{
				MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
				if (meshRenderer != null)
				{
					meshRenderer.enabled = false;
				}

				_destroyedIsland.SetActive(true);
				if (_destroyedIslandManager != null && HdManager.Hd)
				{
					_destroyedIslandManager.MoveTrees(TreesLeft, TreesRight, TreesUp, TreesDown);
				}
			}
		}

		private void UpdateTrees(Transform trees, NeighborsController2 controller, SimpleRandom rnd, BitGrid.Side side)
		{
			if (trees != null)
			{
				int treesCount = trees.childCount;
				if (treesCount > 0)
				{
					TmpList.Clear();
					for (int i = 0; i < treesCount; i++)
					{
						Transform tree = trees.GetChild(i);
						int x, y;
						GetGridPosition(tree.position, side, out x, out y);

						// A tree on an occupied cell is hidden; the child index of a tree on an
						// empty cell becomes a candidate.
						if (controller.IsEmpty(x, y))
						{
							TmpList.Add(i);
						}
						else
						{
							tree.gameObject.SetActive(false);
						}
					}

					int restCount = TmpList.Count;
					if (restCount > 0)
					{
						// Without HD every candidate is hidden; otherwise the count is (candidates
						// + rnd.Next(2)) × density, rounded and capped at candidates, e.g. 5
						// candidates, an extra of 1 and density 0.5 give 3.
						int showCount = !HdManager.Hd ? 0 : Mathf.Min(restCount, Mathf.RoundToInt(((restCount + rnd.Next(2)) * TreeDensity)));
						while (showCount-- > 0)
						{
							// Picks without repetition by removing each chosen index; the indices
							// left over are hidden in the loop below.
							int showIndex = rnd.Next(TmpList.Count);
							Transform showTree = trees.GetChild(TmpList[showIndex]);
							TmpList.RemoveAt(showIndex);

							showTree.gameObject.SetActive(true);
						}

						for (int i = 0; i < TmpList.Count; i++)
						{
							Transform hideTree = trees.GetChild(TmpList[i]);
							hideTree.gameObject.SetActive(false);
						}
					}
				}
			}
		}

		private List<SideToFallDown> InitSidesToFallDown()
		{
			// Stays empty when there is no manager, so SetDestroyedPercent then drops nothing.
			var result = new List<SideToFallDown>(8);
			if (_destroyedIslandManager != null)
			{
				AddSideToFallDown(BitGrid.Side.Left, result);
				AddSideToFallDown(BitGrid.Side.Right, result);
				AddSideToFallDown(BitGrid.Side.Down, result);
				AddSideToFallDown(BitGrid.Side.Up, result);
				result.Sort(IslandSideComparer);
			}
			return result;
		}

		private void AddSideToFallDown(BitGrid.Side side, List<SideToFallDown> toList)
		{
			// A free side is skipped whenever the roll is 0.6 or more, about 40% of the time,
			// while occupied sides are always added; each piece the manager reports for the side
			// gets its own random threshold.
			if ((_freeSides & side) != 0 && UnityEngine.Random.value >= 0.6f)
			{
				return;
			}

			if (_destroyedIslandManager != null)
			{
				for (int i = _destroyedIslandManager.CountFallDown(side); i-- > 0;)
				{
					toList.Add(new SideToFallDown(UnityEngine.Random.Range(MinIslandSidePercent, MaxIslandSidePercent), side));
				}
			}
		}

		private void FallDownIfNotFree(BitGrid.Side side)
		{
			if ((_freeSides & side) == 0)
			{
				_destroyedIslandManager.ShowFallDown(side, true);
			}
		}

		private IEnumerable<GameObject> GetTrees(Transform trees, bool onlyEnabled)
		{
			if (trees != null)
			{
				for (int treeCount = trees.childCount; treeCount-- > 0;)
				{
					GameObject tree = trees.GetChild(treeCount).gameObject;
					if (!onlyEnabled || tree.activeSelf)
					{
						yield return tree;
					}
				}
			}
		}

		private int IslandSideComparer(SideToFallDown x, SideToFallDown y)
		{
			// Sorts ascending by threshold; both values lie between 5 and 50.
			return x.Percent - y.Percent;
		}

		/// <summary>
		/// Maps a tree's world position to the neighbor cell it covers: the side's own axis
		/// truncates (Left, Down) or rounds (Right, Up), and the other axis truncates and then
		/// steps back if the fraction is under 0.1 or forward if it is over 0.9, e.g. 3.05 gives 2
		/// and 3.95 gives 4.
		/// </summary>
		private static void GetGridPosition(Vector3 pos, BitGrid.Side side, out int x, out int y)
		{
			if (side == BitGrid.Side.Left)
			{
				x = (int)pos.x;
			}
			else if (side == BitGrid.Side.Right)
			{
				x = Mathf.RoundToInt(pos.x);
			}
			else
			{
				x = (int)pos.x;
				float rest = pos.x - x;
				if (rest < 0.1f)
				{
					x--;
				}
				else if (rest > 0.9f)
				{
					x++;
				}
			}

			if (side == BitGrid.Side.Down)
			{
				y = (int)pos.z;
			}
			else if (side == BitGrid.Side.Up)
			{
				y = Mathf.RoundToInt(pos.z);
			}
			else
			{
				y = (int)pos.z;
				float rest = pos.z - y;
				if (rest < 0.1f)
				{
					y--;
				}
				else if (rest > 0.9f)
				{
					y++;
				}
			}
		}
	}


	/// <summary>
	/// One pending fall-down piece: the threshold percent at which it drops and the side it belongs
	/// to.
	/// </summary>
	internal class SideToFallDown
	{
		internal int Percent;
		internal BitGrid.Side Side;

		public SideToFallDown(int percent, BitGrid.Side side)
		{
			Percent = percent;
			Side = side;
		}
	}
}
