/*
 * Inspector-only data for a grid gizmo: its line colour and a flag for server-format cell numbers.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
    public class DrawPveGrid : MonoBehaviour
    {
        public Color GizmoLineColor = new Color(0.4f, 0.4f, 0.3f, 1f);
        public bool CellNumbersAtServerFormat;
    }
}
