using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// A RawImage showing a unit's 3D model at a given level.
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class UnitRenderRawImage : MonoBehaviour
    {
        public void Set(int descriptionId, int level)
        {
            gameObject.SetActive(true);
            UnitRendererHelper.RenderUnitToImage(descriptionId, level, GetComponent<RawImage>());
        }
    }
}
