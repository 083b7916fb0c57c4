/*
 * A click swaps the tied balloon for the free one, placed at BalloonFreeInitialTransform's world
 * pose, and disables the clicked collider. PveBalloonFlyaway then moves the free balloon away.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class PveBalloonBehaviour : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public GameObject BalloonTied;
        public Transform BalloonFreeInitialTransform;
        public GameObject BalloonFree;
        #endregion

        #region Implement IPveClickBehaviour
        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public void Run(Collider targetCollider = null)
        {
            if (targetCollider != null)
            {
                // The collider is disabled even when the balloon is already free, so a second
                // click is not possible.
                targetCollider.enabled = false;
            }
            // Only the first swap happens; this class never reactivates the tied balloon.
            if (BalloonTied.activeSelf)
            {
                BalloonFree.transform.position = BalloonFreeInitialTransform.position;
                BalloonFree.transform.rotation = BalloonFreeInitialTransform.rotation;
                BalloonFree.SetActive(true);
                BalloonTied.SetActive(false);
            }
        }
        #endregion
    }
}
