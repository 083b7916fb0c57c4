/*
 * On Awake, activates MobileObjects and deactivates DesktopObjects when Platform.MobileWithEditor
 * is true, and does the reverse otherwise. Null arrays and null entries are skipped. The choice is
 * made once, so a later change in the platform value is not applied.
 */
using UnityEngine;

namespace Unity.Utils
{
    public class DisableEnableOnMobile:MonoBehaviour
    {
        public GameObject[] MobileObjects;
        public GameObject[] DesktopObjects;
        
        public void Awake()
        {
            if (Platform.MobileWithEditor)
            {
                SetActive(MobileObjects, true);
                SetActive(DesktopObjects, false);
            }
            else
            {
                SetActive(MobileObjects, false);
                SetActive(DesktopObjects, true);
            }
        }

        private void SetActive(GameObject[] objects, bool active)
        {
            if (objects != null)
            {
                for (var i = 0; i < objects.Length; ++i)
                {
                    var obj = objects[i];
                    if (obj != null)
                        obj.SetActive(active);
                }
            }
        }
    }
}
