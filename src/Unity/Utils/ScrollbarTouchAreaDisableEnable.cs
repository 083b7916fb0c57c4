/*
 * Chooses one of two prepared scrollbar looks once, in Awake. When Platform.MobileWithEditor is
 * true, the touch area and handle are enabled and the click ones disabled; otherwise the reverse.
 * It then points the Scrollbar's targetGraphic and handleRect at the active handle, so tinting and
 * dragging follow the visible one. All six references must be assigned, and later changes to the
 * platform are not picked up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
    [RequireComponent(typeof(Scrollbar))]
    public class ScrollbarTouchAreaDisableEnable : MonoBehaviour
    {
        public GameObject ClickArea;
        public GameObject TouchArea;

        public GameObject ClickHandle;
        public GameObject TouchHandle;

        public Image ClickHandleImage;
        public Image TouchHandleImage;

        public void Awake()
        {
            var scrollbar = GetComponent<Scrollbar>();
            if (Platform.MobileWithEditor)
            {
                ClickArea.SetActive(false);
                ClickHandle.SetActive(false);

                TouchArea.SetActive(true);
                TouchHandle.SetActive(true);

                scrollbar.targetGraphic = TouchHandleImage;
                scrollbar.handleRect = TouchHandle.transform as RectTransform;
            }
            else
            {
                ClickArea.SetActive(true);
                ClickHandle.SetActive(true);

                TouchArea.SetActive(false);
                TouchHandle.SetActive(false);

                scrollbar.targetGraphic = ClickHandleImage;
                scrollbar.handleRect = ClickHandle.transform as RectTransform;
            }
        }
    }
}
