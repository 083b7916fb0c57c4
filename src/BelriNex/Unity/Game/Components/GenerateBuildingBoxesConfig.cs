/*
 * Exports a ground-plane footprint of each building's BoxColliders to a JSON file, and is started
 * from the component's context menu. For every building description and every level from 1 to
 * MaxLevel, it requests the Home prefab. It also requests the Construction prefab, stored under
 * the name plus "_uc", when the building's type uses a combined model. The loads report back
 * through callbacks, and a shared pending counter lets the coroutine wait frame by frame until
 * every callback has run before writing the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Bundles;
using Common.Nexus.MiniJSON;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class GenerateBuildingBoxesConfig : MonoBehaviour
    {
        [ContextMenu("Export Buildings")]
        public void DoExport()
        {
            StartCoroutine(DoExport2());
        }

        private IEnumerator DoExport2()
        {
            var data = new Dictionary<string, object>();
            // Number of prefab loads still pending. It goes up before each request and down in its
            // callback, and the one-element array is shared by all the callbacks.
            int[] waitCount = new[] {0};

            foreach (var b in Share.ConfigCity.Building.Descriptions)
            {
                // Pass 0 handles the Home model and pass 1 the Construction variant, which is
                // skipped for types without a combined model.
                for (int i = 0; i < 2; i++)
                {
                    bool isUc = i == 1;
                    if (isUc && !Share.PrefabLinks.Buildings.UseCombinedModel(b.SpecialType))
                    {
                        continue;
                    }

                    var arr = new List<List<List<string>>>();
                    // The list is indexed by level minus one, so arr[0] holds the boxes of level
                    // 1.
                    data[b.Name + (isUc ? "_uc" : string.Empty)] = arr;

                    for (int i1 = 1; i1 <= b.MaxLevel; i1++)
                    {
                        // Copies taken for the callback. The lambda would otherwise capture the
                        // shared loop variable, and the error message could report the wrong
                        // level.
                        var lvl = i1;
                        var d = b;

                        var boxes = new List<List<string>>();
                        // The list is added before the load completes, so the order of arr follows
                        // the level order whatever order the callbacks arrive in. A failed load
                        // leaves its entry empty.
                        arr.Add(boxes);

                        waitCount[0]++;
                        Share.PrefabLinks.Buildings.LoadBuildingPrefab(d,
                            i1,
                            isUc ? BuildingDestination.Construction : BuildingDestination.Home,
                            (prefabName, prefab) =>
                            {
                                // The counter is decremented before the early returns, so failed
                                // loads still count as finished and the wait loop can end.
                                waitCount[0]--;
                                var buildModel = prefab as GameObject;
                                if (buildModel == null)
                                {
                                    return;
                                }

                                var colliders = buildModel.GetComponentsInChildren<BoxCollider>(true);
                                if (colliders == null || colliders.Length == 0)
                                {
                                    Debug.LogError("Undefined BoxCollider at building " + d + " level=" + lvl);
                                    return;
                                }

                                AddColliders(colliders, boxes);
                            });
                    }
                }
            }

            // If every load completed synchronously, the counter is already zero and the file is
            // written without yielding.
            while (waitCount[0] > 0)
            {
                yield return null;
            }

            // The path is relative to the process's working directory.
            File.WriteAllText("../config/buildingcolliders.json", Json.Serialize(data, false));
            Debug.Log("Done export buildings.");
        }

        /// <summary>
        /// Each collider becomes four strings: center.x, center.z, size.x and size.z. The y values
        /// are dropped because only the ground footprint is exported.
        /// </summary>
        private void AddColliders(BoxCollider[] colliders, List<List<string>> boxes)
        {
            foreach (var boxCollider in colliders)
            {
                var box = new List<string>();
                boxes.Add(box);

                // Formats to one decimal and then trims, so 2.5 becomes "2.5" and 4.0 becomes
                // "4.0", then "4.", then "4".
                box.Add(boxCollider.center.x.ToString("F1").TrimEnd('0').TrimEnd('.'));
                box.Add(boxCollider.center.z.ToString("F1").TrimEnd('0').TrimEnd('.'));
                box.Add(boxCollider.size.x.ToString("F1").TrimEnd('0').TrimEnd('.'));
                box.Add(boxCollider.size.z.ToString("F1").TrimEnd('0').TrimEnd('.'));
            }
        }
    }
}
