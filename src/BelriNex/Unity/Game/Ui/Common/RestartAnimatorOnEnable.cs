/*
 * Fires the configured Animator trigger each time the object is enabled, so its animation restarts
 * on every show.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Common
{
    [RequireComponent(typeof (Animator))]
    public class RestartAnimatorOnEnable : MonoBehaviour
    {
        public string AnimatorTrigger;

        public void OnEnable()
        {
            GetComponent<Animator>().SetTrigger(AnimatorTrigger);
        }
    }
}
