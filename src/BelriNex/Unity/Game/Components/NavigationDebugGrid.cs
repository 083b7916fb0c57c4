/*
 * Draws a Size x Size grid of coloured quads over the battle field for navigation debugging. Start
 * builds the quads once under a hidden root. Update turns their renderers on or off when
 * visibility changes and, while visible, colours and labels each cell from the debug navigator's
 * two map values. The grid is visible only during a fight, and it switches itself on once a
 * current debug navigator exists.
 */
using BelriNex.Model.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class NavigationDebugGrid : MonoBehaviour
    {
        /// <summary>
        /// Indexed [column, row], matching the (i, j) order used when building it.
        /// </summary>
        private GameObject[,] net;
        public bool show;
        /// <summary>
        /// Last applied visibility, so renderers are toggled only on a change rather than every
        /// frame.
        /// </summary>
        private bool _prevshow;
        private const int Size = 89;

        public GameObject QuadPrefab;

        public bool show1;
        public bool show2;
        public bool show3;

        public void Start()
        {
            net = makeNet(Size);
        }

        private GameObject[,] makeNet(int size)
        {
            var result = new GameObject[size, size];
            // A primitive quad serves only as the parent root, and its own renderer is disabled so
            // it never draws.
            var item = GameObject.CreatePrimitive(PrimitiveType.Quad);
            item.name = "quads";
            item.GetComponent<Renderer>().enabled = false;
            for (int j = 0; j < size; j++)
            {
                for (int i = 0; i < size; i++)
                {
                    // QuadPrefab needs a Renderer and a TextMesh on itself or a child, because
                    // Update uses both.
                    var go = Object.Instantiate(QuadPrefab);
                    go.name = "quad" + i + "_" + j;
                    go.transform.parent = item.transform;
                    // Cell centres span 44 units. With size 89, size/2*2 is 88, so the step is 0.5
                    // and cell i sits at (i+0.5)*0.5 - 0.25 = i*0.5. The 0.25 shift applies only
                    // to odd sizes.
                    go.transform.position = new Vector3((i + 0.5f) * 44f / (size / 2 * 2) - 0.25f * (size % 2), 0.5f, (j + 0.5f) * 44f / (size / 2 * 2) - 0.25f * (size % 2));
                    // 35.2 / 89 is about 0.40, a little under the 0.5 spacing, which leaves gaps
                    // between cells.
                    go.transform.localScale = new Vector3(35.2f / size, 35.2f / size, 35.2f / size);
                    // A 90 degree turn about X lays the quad flat in the XZ plane.
                    go.transform.rotation = Quaternion.AngleAxis(90, Vector3.right);
                    var rend = go.GetComponent<Renderer>();
                    rend.enabled = false;
                    rend.material.color = Color.magenta;
                    result[i, j] = go;
                }
            }
            return result;
        }

        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1)) show1 = !show1;
            if (Input.GetKeyDown(KeyCode.Alpha2)) show2 = !show2;
            if (Input.GetKeyDown(KeyCode.Alpha3)) show3 = !show3;
            // Once a current debug navigator appears, show latches on; this method never sets it
            // back to false.
            if (!show && BelriNex.Model.Battle.pathf.UnitNavigation.CurrentDebugNavigator != null) show = true;
            bool visible = show;
            // Hidden outside a fight even when show is set; the battle and navigator are read only
            // while visible.
            if (!Share.BattleService.Fighting)
                visible = false;
            if (visible != _prevshow)
            {
                for (int row = 0; row < Size; row++)
                {
                    for (int column = 0; column < Size; column++)
                    {
                        net[column, row].GetComponent<Renderer>().enabled = visible;
                        // Labels are cleared on every visibility change so stale numbers do not
                        // reappear.
                        net[column, row].GetComponentInChildren<TextMesh>().text = string.Empty;
                    }
                }
                _prevshow = visible;
            }
            if (visible)
            {
                var battle = Share.BattleService.Battle;
                var navigator = battle.Nav.DebugNavigator();

                for (int row = 0; row < Size; row++)
                {
                    for (int column = 0; column < Size; column++)
                    {
                        int value = navigator.DebugMapValue(column, row);
                        int value2 = navigator.DebugMapValue2(column, row);
                        // Zero cells are blue. Other values redden the cell and reach full red at
                        // 500 (500 * 0.002 = 1).
                        var color = value == 0 ? Color.blue : new Color(Mathf.Min(1f, value*0.002f), 0.5f, 0.5f);
                        int debugColor;
                        // Debug points are keyed by column + row * Size, so column 3, row 2 gives
                        // 3 + 178 = 181, and they override the value colour. The int carries its
                        // three channels in its low three bytes.
                        if (Model.Battle.Battle.DebugPoints.TryGetValue(column + row * Size, out debugColor))
                            color = new Color(debugColor >> 16, (debugColor >> 8) & 0xFF, debugColor & 0xFF);
                        net[column, row].GetComponent<Renderer>().material.color = color;
                        // The second value appears on a second line only when it is positive.
                        if (value2 > 0)
                            net[column, row].GetComponentInChildren<TextMesh>().text = string.Format("{0}\n{1}", value, value2);
                        else net[column, row].GetComponentInChildren<TextMesh>().text = string.Format("{0}", value);
                    }
                }

            }
        }
    }
}
