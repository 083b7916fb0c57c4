/*
 * A Graphic that ignores material and vertex dirty marks and emits an empty mesh, so it draws
 * nothing while still being a Graphic.
 */
using UnityEngine.UI;

namespace Unity.Utils
{
    public class NonDrawingGraphic : Graphic 
    {
        public override void SetMaterialDirty ()
        {
        }

        public override void SetVerticesDirty ()
        {
        }

        protected override void OnPopulateMesh (VertexHelper vh)
        {
            vh.Clear ();
        }
    }
}
