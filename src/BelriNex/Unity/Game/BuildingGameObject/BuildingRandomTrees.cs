/*
 * Chooses which child trees under TreesLayer are shown for a building. The choice is seeded from
 * the building's position and rotation, so the same placement gets the same trees. SetRuined
 * scales the shown trees to zero, or back up with a staggered animation. PrepareForBattle spawns a
 * random death-tree prefab at each shown tree, and HideAllTrees turns them off. These three act on
 * whichever children are currently active, so they follow the choice UpdateEnvironment made.
 */
using Common.Geometry;
using System.Collections.Generic;
using UnityEngine;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using Unity;
using Common.Nexus;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BuildingRandomTrees : MonoBehaviour, IBuildingEnvironment, IHomeRestore
    {
        /// <summary>
        /// Shared by all instances; UpdateEnvironment seeds it from the building before each use.
        /// </summary>
        private static readonly SimpleRandom Rnd = new SimpleRandom();

        public Transform TreesLayer;

        [Range(0f, 1f)] 
        public float TreeDensity = 0.5f;

        private List<int> _tmpList;

        public void UpdateEnvironment(ICityObject building, NeighborsController2 controller = null)
        {
            // A building that the controller reports as selected keeps its current trees.
            if (controller != null && controller.IsSelected(building))
                return;

            if (TreesLayer != null)
            {
                int treeCount;

                if ((treeCount = TreesLayer.childCount) > 0)
                {
                    // The Range attribute limits only the Inspector, so values set from code are
                    // clamped here.
                    if (TreeDensity > 1)
                        TreeDensity = 1;

                    if (_tmpList == null)
                        _tmpList = new List<int>(treeCount);
                    else
                        _tmpList.Clear();

                    for (var treeIdx = 0; treeIdx < treeCount; treeIdx++)
                        _tmpList.Add(treeIdx);

                    if (TreeDensity > 0)
                    {
                        var pos = building.Position;
                        var rot = (int) building.Rotation;

                        // Uses raw fixed-point values. For example, raw Y 3, raw X 7 and rotation
                        // 1 give a seed of 3*100+7+1 = 308.
                        Rnd.SetSeed((pos.Y.RawValue*100) + pos.X.RawValue + rot);

                        // At least one tree and at most all of them are shown. For example, 5
                        // trees, an extra draw of 1 and a density of 0.5 give ceil(6*0.5) = 3.
                        var activeTrees = Mathf.Min(treeCount,
                            Mathf.Max(1, Mathf.CeilToInt((treeCount + Rnd.Next(2))*TreeDensity)));

                        while (activeTrees-- > 0)
                        {
                            // Each chosen index is removed from the list, so no tree is picked
                            // twice and the leftovers are the trees to hide.
                            var treeIdx = Rnd.Next(_tmpList.Count);
                            var tree = TreesLayer.GetChild(_tmpList[treeIdx]);
                            _tmpList.RemoveAt(treeIdx);

                            tree.gameObject.SetActive(true);
                        }
                    }

                    // With a density of 0, nothing was chosen and every tree is turned off.
                    foreach (var idx in _tmpList)
                        TreesLayer.GetChild(idx).gameObject.SetActive(false);
                }
            }
        }

        public void SetRuined(bool ruined)
        {
            var delay = 0f;
            Vector3 tmpScale = !ruined ? Vector3.one : Vector3.zero;

            foreach (var tree in AllVisibleTrees())
            {
                tree.transform.localScale = tmpScale;

                if (!ruined)
                {
                    var anim = AnimScaleUp.Create(tree);

                    anim.Delay = delay;

                    // Each tree starts 0.1 later than the one before: 0, 0.1, 0.2 and so on.
                    delay += 0.1f;
                }
            }
        }

        public void PrepareForBattle(Transform ruinedContainer)
        {
            if (ruinedContainer == null)
                return;

            if (Share.PrefabLinks != null)
            {
                var deathTrees = Share.PrefabLinks.Buildings.DeathTrees;

                foreach (var tree in AllVisibleTrees())
                {
                    // Uses UnityEngine.Random, not the seeded Rnd, so the death trees chosen vary
                    // between runs.
                    var clone = Object.Instantiate(deathTrees[UnityEngine.Random.Range(0, deathTrees.Length)]).transform;
                    clone.SetParent(ruinedContainer, false);
                    clone.position = tree.transform.position;
                }
            }
        }

        public void HideAllTrees()
        {
            foreach (var tree in AllVisibleTrees())
                tree.SetActive(false);
        }

        /// <summary>
        /// Lazy and index-based, checking activeSelf at each step; deactivating trees while the
        /// sequence is enumerated does not disturb it.
        /// </summary>
        private IEnumerable<GameObject> AllVisibleTrees()
        {
            if (TreesLayer != null)
            {
                var treeCount = TreesLayer.childCount;

                if (treeCount > 0)
                {
                    for (var treeIdx = 0; treeIdx < treeCount; treeIdx++)
                    {
                        var tree = TreesLayer.GetChild(treeIdx).gameObject;

                        if (tree.activeSelf)
                            yield return tree;
                    }
                }
            }
        }
    }
}
