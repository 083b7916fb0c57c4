/*
 * DoRemove starts a coroutine that sets RemoveDone after Pause seconds; the object itself is left
 * in place.
 */
using System.Collections;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class DestroyAfterPause : MonoBehaviour, IRemovableModel
    {
        public float Pause = 1f;

        public void DoRemove()
        {
            StartCoroutine(ShowDeath());
        }

        public bool RemoveDone { get; private set; }

        IEnumerator ShowDeath()
        {
            yield return new WaitForSeconds(Pause);
            RemoveDone = true;
        }
    }
}
