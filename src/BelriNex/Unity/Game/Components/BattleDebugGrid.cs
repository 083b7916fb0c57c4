/*
 * Debug overlay for the battle: a 44 by 44 grid of quads highlights the cells found by three
 * spawn-point queries. Keys 1, 2 and 3 toggle the queries. The grid shows only while a battle is
 * being fought, and each query colours one channel of its cells.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class BattleDebugGrid : MonoBehaviour
    {
        private GameObject[,] net;
        public bool show;
        private bool _prevshow;
	    private const int Size = 44;
        public GameObject QuadPrefab;

        /// <summary>
        /// Toggles for attack points near resources, safe attack points near resources for the
        /// HighSpeedJet config, and attack points near towers.
        /// </summary>
        public bool show1, show2, show3;

        public void Start()
        {
            // Built in Start, which Unity runs before the first Update that reads the grid.
            net = makeNet(Size);
        }

        private GameObject[,] makeNet(int size)
        {
            var mnet = new GameObject[size, size];
            // Parent quad that only groups the cells; its own renderer is hidden.
            var gq = GameObject.CreatePrimitive(PrimitiveType.Quad);
            gq.name = "quads";


            var mesh = gq.GetComponent<Renderer>();
            mesh.enabled = false;

            for (var i = 0; i < size; i++)
            {
                for (var j = 0; j < size; j++)
                {
                    var quad = Instantiate(QuadPrefab);
                    quad.name = "quad" + j + "_" + i;
                    quad.transform.parent = gq.transform;
                    // With size = Size = 44, the divisor is 44 and the odd-size shift is 0, so
                    // cell (j, i) sits at x = j + 0.5, z = i + 0.5.
                    quad.transform.position = new Vector3((j+0.5f)*Size/(size/2*2)-0.25f*(size%2), 0.5f, (i + 0.5f) * Size / (size / 2 * 2) - 0.25f * (size % 2));
                    // With 44 cells, each quad is 0.8 units wide on a spacing of 1.
                    quad.transform.localScale = new Vector3(35.2f / size, 35.2f / size, 35.2f / size);
                    quad.transform.rotation = Quaternion.AngleAxis(90, Vector3.right);
                    var rr = quad.GetComponent<Renderer>();
                    rr.enabled = false;
                    rr.material.color = Color.magenta;
                    mnet[j, i] = quad;
                }
            }
            return mnet;
        }

        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
                show1 = !show1;
            if (Input.GetKeyDown(KeyCode.Alpha2))
                show2 = !show2;
            if (Input.GetKeyDown(KeyCode.Alpha3))
                show3 = !show3;
            var newShow = show1 || show2 || show3;
            if (!Share.BattleService.Fighting)
                newShow = false;
            // Renderers and labels are reset only when visibility changes, not every frame.
            if (newShow != _prevshow)
            {
                for (var i = 0; i < Size; i++)
                {
                    for (var j = 0; j < Size; j++)
                    {
                        net[j, i].GetComponent<Renderer>().enabled = newShow;
                        // Requires the prefab to have a TextMesh in its hierarchy.
                        net[j, i].GetComponentInChildren<TextMesh>().text = string.Empty;
                    }
                }
                _prevshow = newShow;
            }
            if (!newShow)
                return;
            var battle = Share.BattleService.Battle;
            var p1 = new List<Vector>();
            var p2 = new List<Vector>();
            var p3 = new List<Vector>();
            if (show1)
                battle.SpawnPoints.FindAttackPointsNearResources(p1);
            if (show2)
                battle.SpawnPoints.FindSafeAttackPointsNearResources(p2, Share.ConfigCity.Unit[UnitId.HighSpeedJet]);
            if (show3)
                battle.SpawnPoints.FindAttackPointsNearTowers(p3);
            for (var i = 0; i < Size; i++)
                for (var j = 0; j < Size; j++)
                {
                    var v = new Vector(j, i);
                    var c = 0;
                    // Each list sets one byte: p1 blue, p2 green, p3 red. A cell in p1 and p3
                    // gives c = 0xff00ff, which splits into red 0xff, green 0 and blue 0xff.
                    if (p1.Contains(v))
                        c += 0xff;
                    if (p2.Contains(v))
                        c += 0xff00;
                    if (p3.Contains(v))
                        c += 0xff0000;
                    // Cells in no list are hidden; coloured cells only change colour and keep
                    // their renderer state.
                    if (c == 0)
                        net[j, i].GetComponent<Renderer>().enabled = false;
                    else
                    {
                        var color = new Color(c >> 16, (c >> 8) & 0xff, c & 0xff);
                        net[j, i].GetComponent<Renderer>().material.color = color;
                    }
                }
		}
    }
}
