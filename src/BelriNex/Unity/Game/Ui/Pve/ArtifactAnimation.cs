/*
 * Displays a six-faced artifact with some faces lit. Each face has an animator layer whose weight
 * is 1 while the face is disabled and 0 once enabled. Set records the enabled count and leaves the
 * material and layer changes to the next Update. AddOneFace only arms a flag; Anim1 consumes it
 * and starts a timed coroutine that lights the last face, fires OnAddedNewFace and fades its layer
 * out.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
    using System;
    using System.Collections;
    using UnityEngine;

    [RequireComponent(typeof(Animator))]
    public class ArtifactAnimation : MonoBehaviour
    {
        public MeshRenderer[] Face1;
        public MeshRenderer[] Face2;
        public MeshRenderer[] Face3;
        public MeshRenderer[] Face4;
        public MeshRenderer[] Face5;
        public MeshRenderer[] Face6;
        public Material DisabledMat;
        public GameObject EffectOn;
        public Action OnAddedNewFace;
        private Animator _animator;
        private MeshRenderer[][] _faces;
        private int[] _layers;
        private Material _enabledMat;
        private int _enabledFaces;
        private bool _needUpdateAnimator;
        private bool _doAddOneFace;

        public void Set(int enabledFaces) {
            this._enabledFaces = enabledFaces;
            this._needUpdateAnimator = true;
            // Set cancels any running add-face coroutine and pending request, so a new count is
            // never mixed with an unfinished addition.
            StopAllCoroutines();
            this._doAddOneFace = false;
            EffectOn.SetActive(false);
        }
        public void AddOneFace() {
            this._doAddOneFace = true;
        }


        public void Awake()
        {
            this._animator = this.GetComponent<Animator>();
            // The enabled material is read from Face1's first renderer, so Face1 needs at least
            // one renderer holding the lit material at Awake.
            this._enabledMat = this.Face1[0].sharedMaterial;
            // _faces and _layers are index-matched. With enabledFaces 3, Face2, Face5 and Face1
            // are lit and animator layers 2, 5 and 1 get weight 0.
            this._faces = new[] { Face2, Face5, Face1, Face4, Face6, Face3 };
            this._layers = new[] { 2, 5, 1, 4, 6, 3 };
            EffectOn.SetActive(false);
        }

        public void Update()
        {
            if (this._needUpdateAnimator)
            {
                this._needUpdateAnimator = false;
                for (var i = 0; i < this._faces.Length; i++)
                {
                    var val = i < this._enabledFaces;
                    this._animator.SetLayerWeight(this._layers[i], val ? 0f : 1f);
                    foreach (var each in this._faces[i])
                    {
                        each.sharedMaterial = val ? this._enabledMat : this.DisabledMat;
                    }
                }
                // After the weights change, Idle on layer 0 restarts from its beginning.
                this._animator.Play("Idle", 0, 0f);
            }
        }

        public void Anim1() {
            if (this._doAddOneFace) {
                this._doAddOneFace = false;
                this.StartCoroutine(this.DoAddFace());
            }
        }

        private IEnumerator DoAddFace() {
            EffectOn.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            // Always lights index 5, which is Face3 with layer 3, the last face in the order.
            foreach (MeshRenderer each in this._faces[5]) {
                each.sharedMaterial = this._enabledMat;
            }
            if (this.OnAddedNewFace != null) {
                this.OnAddedNewFace();
            }
            // Timing: effect on, 0.2 s later the face lights and the callback fires, 1 s later the
            // layer weight fades, then 1.3 s more before the effect turns off.
            yield return new WaitForSeconds(1f);
            const float seconds = 0.5f;
            var startTime = Time.time;
            while (true) {
                // The weight falls from 1 to 0 over 0.5 s; at 0.25 s it is 0.5. The clamp keeps it
                // from going below 0.
                var percent = Mathf.Clamp01((Time.time - startTime) / seconds);
                this._animator.SetLayerWeight(this._layers[5], 1 - percent);
                if (percent >= 1f) {
                    break;
                }
                yield return null;
            }
            yield return new WaitForSeconds(1.3f);
            EffectOn.SetActive(false);
        }
    }
}
