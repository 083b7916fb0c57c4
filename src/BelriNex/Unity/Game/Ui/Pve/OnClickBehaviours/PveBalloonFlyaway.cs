/*
 * Moves the object by Speed in world units per second while it is active. It deactivates the
 * object after 120 frames in a row in which its child Renderer is not visible.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class PveBalloonFlyaway : MonoBehaviour
    {
        #region Fields
        public Vector3 Speed;

        private const int InvisibleCounter = 120;
        private Renderer _myRenderer;
        private int _invisibleCounter;
        #endregion

        public void Update()
        {
            transform.position += Speed * Time.deltaTime;

            if (_myRenderer.isVisible)
            {
                _invisibleCounter = 0;
            }
            else
            {
                _invisibleCounter++;
                // Counted in frames; any visible frame resets it to 0.
                if (_invisibleCounter >= InvisibleCounter)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        public void OnEnable()
        {
            if (_myRenderer == null)
            {
                // Looked up once and then cached; the object must have a Renderer child.
                _myRenderer = GetComponentInChildren<Renderer>();
            }
        }
    }
}
