/*
 * Animates a shipwreck obstacle made of three parts. Collected part objects fly to their connect
 * points, show an effect, and reveal the matching group of visible objects. Once all three groups
 * are shown, the propellers spin down from a burst. DoRemove shows every part and makes the ship
 * body climb with a wiggle, then fly on until it has been off-screen long enough. After that both
 * objects are deactivated and RemoveDone is set. _enabled records which groups are shown, and
 * GetVisiblePart maps part indices to the three arrays.
 */
using System;
using System.Collections;
using BelriNex.Unity.Game.Islands;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    public class ObstacleShipWreckageAnimator : MonoBehaviour, IRemovableModel
    {
        /// <summary>
        /// Indexed by part index; each entry is where that part's flight ends and which rotation it
        /// takes.
        /// </summary>
        public Transform[] ConttectParts;
        public GameObject[] VisiblePart1;
        public GameObject[] VisiblePart2;
        public GameObject[] VisiblePart3;
        public GameObject ConnectEffectPrefab;
        public Transform[] RotateProppelers;

        [Header("Улететь нафиг")]
        public GameObject ShipBody;
        /// <summary>
        /// Durations are in seconds, and FlyAwaySpeeed caps the fly-away speed in units per second.
        /// </summary>
        public float FlyPartDuration = 2;
        public float FlyHeight = 3.5f;
        public float FlyRotateY;
        public float UpDuration = 2;
        public float FlyAwaySpeeed = 2;
        public float WiggleMaxZangle = 4;
        public float WiggleMaxXangle = 6;
        public float WiggleMaxDeltaY = 0.15f;

        /// <summary>
        /// One flag per part index from 0 to 2, set by SetPartVisible.
        /// </summary>
        private readonly bool[] _enabled = new bool[3];
        private Action _onDone;

        public bool RemoveDone { get; private set; }

        public bool AllEnabled
        {
            get
            {
                for (int i = 0; i < 3; i++)
                {
                    if (!_enabled[i]) return false;
                }
                return true;
            }
            private set
            {
                // Only groups that are not yet shown are touched, so setting false never hides a
                // shown part.
                for (int i = 0; i < 3; i++)
                {
                    if (!_enabled[i]) SetPartVisible(i, value);
                }
            }
        }

        public void DoRemove()
        {
            // Unity cannot start coroutines on an inactive object, so removal finishes
            // immediately.
            if (!gameObject.activeInHierarchy)
            {
                OnFallDone();
                return;
            }
            StartCoroutine(FlyAway());
            StartCoroutine(FallPieces.Update(gameObject, null, true));
        }

        public void SetPartVisible(int partIndex, bool visible)
        {
            // An index outside 0..2 throws on _enabled before any group is touched.
            _enabled[partIndex] = visible;
            GameObject[] parts = GetVisiblePart(partIndex);
            foreach (GameObject part in parts)
            {
                part.SetActive(visible);
            }
        }

        public void AnimateCollect(int partIndex, ObstacleShipWreckagePart obj, Action onDone)
        {
            Transform part = obj.ShipPart.transform;
            // The part keeps its world pose while it is moved under this object.
            part.SetParent(transform, true);
            // Each flight copies this callback as it starts, so a later collect does not replace it.
            _onDone = onDone;
            StartCoroutine(DoAnimate(partIndex, part));
        }

        public void OnEnable()
        {
            if (ShipBody != null)
            {
                // Re-evaluated on every enable; the body stays hidden during the tutorial intro.
                ShipBody.SetActive(!QuestsUtils.IsTutorialIntro());
            }
        }

        private IEnumerator DoAnimate(int partIndex, Transform part)
        {
            Action onDone = _onDone;
            Transform destTransform = ConttectParts[partIndex];
            float startTime = Time.time;
            Vector3 startPos = part.position;
            Quaternion startRot = part.rotation;
            while (true)
            {
                // The part follows an eased lerp plus an arc of Yoyo × 2 in height. The loop exits
                // at 100% before drawing that frame, and the part is destroyed shortly afterwards.
                float percent = Mathf.Clamp01((Time.time - startTime) / FlyPartDuration);
                if (percent >= 1) break;

                float t = EaseFuctions.EaseInOutQuad(percent);
                Vector3 v = Vector3.Lerp(startPos, destTransform.position, t);
                v.y += EaseFuctions.Yoyo(percent) * 2;
                part.position = v;
                part.rotation = Quaternion.Lerp(startRot, destTransform.rotation, t);
				
                yield return null;
            }

            ConnectEffect(partIndex);
            yield return new WaitForSeconds(0.2f);
            Destroy(part.gameObject);

            SetPartVisible(partIndex, true);

            // The callback runs before the AllEnabled check, so it sees this part already shown.
            if (onDone != null)
                onDone();

            if (AllEnabled)
            {
                yield return PlayAllConnected();
            }
        }

        private void ConnectEffect(int partIndex)
        {
            // The effect sits at the top centre of the first visible object's renderer bounds;
            // without a MeshRenderer no effect is spawned.
            GameObject visiblePart = GetVisiblePart(partIndex)[0];
            var ren = visiblePart.GetComponent<MeshRenderer>();
            if (ren != null)
            {
                GameObject effect = Instantiate(ConnectEffectPrefab);
                effect.transform.SetParent(transform, false);
                Vector3 position;
                position = ren.bounds.center;
                position.y = ren.bounds.max.y;
                effect.transform.position = position;
            }
        }

        private IEnumerator PlayAllConnected()
        {
            // Decaying by ×0.98 per frame from 40 down to 0.01 takes about 411 frames, roughly 7
            // seconds at 60 fps.
            float speed = 40;
            while (speed > 0.01f)
            {
                RotatePropeller(speed);
                speed *= 0.98f;
                yield return null;
            }
        }

        private IEnumerator FlyAway()
        {
            AllEnabled = true;
            Vector3 flyDirection = Vector3.back;
            Transform target = ShipBody.transform;
            // The body keeps its world pose but no longer follows this object's transform.
            target.SetParent(transform.parent, true);
            float startTime = Time.time;
            Quaternion startRotate = target.rotation;
            Quaternion destRotate = Quaternion.Euler(5f, FlyRotateY, 0);
            Vector3 startPos = target.position;
            // The destination is one unit along the rotated back direction, with y set to the
            // absolute FlyHeight.
            Vector3 destPos = startPos + destRotate * flyDirection;
            destPos.y = FlyHeight;
            while (true)
            {
                float tm = Time.time - startTime;
                float percent = Mathf.Clamp01(tm / UpDuration);
                // The wiggle fades in over the first half of the climb.
                float wigglePercent = Mathf.Clamp01(percent * 2f);
				
                float t = EaseFuctions.EaseInOutCubic(percent);
                Vector3 v = Vector3.Lerp(startPos, destPos, t);
                // sin - 1 ranges over [-2, 0], so the bob only lowers the body, by up to 2 ×
                // WiggleMaxDeltaY.
                v.y += (Mathf.Sin(tm * 0.9f) - 1) * wigglePercent * WiggleMaxDeltaY;
                target.position = v;
				
                v = Quaternion.Lerp(startRotate, destRotate, t).eulerAngles;
                v.x += Mathf.Sin(tm * 1.1f) * wigglePercent * WiggleMaxXangle;
                v.z += Mathf.Sin(tm * 1.5f) * wigglePercent * WiggleMaxZangle;
                target.rotation = Quaternion.Euler(v);
				
                RotatePropeller(2);
				
                if (percent >= 1) break;
                yield return null;
            }

            // After the climb, each particle system gets five times the max particles, double the
            // emission rate and double the start size.
            ParticleSystem[] ps = ShipBody.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in ps)
            {
                ParticleSystem.MainModule main = p.main;
                main.maxParticles *= 5;
                ParticleSystem.EmissionModule em = p.emission;
                em.rateOverTimeMultiplier *= 2;
                main.startSizeMultiplier *= 2;
            }
			
            MeshRenderer mr = ShipBody.GetComponentInChildren<MeshRenderer>();
            float speed = 0;
            int invisibleCounter = 0;
            while (true)
            {
                if (mr.isVisible)
                {
                    invisibleCounter = 0;
                }
                else
                {
                    invisibleCounter++;
                }
                float tm = Time.time - startTime;
                // Stops no sooner than 5 s after take-off began, counting the climb. It then stops
                // after more than 90 consecutive frames unseen by any camera, or after 120 s.
                if (tm > 5 && (invisibleCounter > 90 || tm > 120)) break;
                // Accelerates at 2 units per second squared, so the default cap of 2 is reached
                // after 1 s.
                speed = Mathf.Clamp(speed + Time.deltaTime * 2, 0, FlyAwaySpeeed);
                Vector3 v = target.position + destRotate * (flyDirection * (speed * Time.deltaTime));
                v.y = FlyHeight + (Mathf.Sin(tm * 0.9f) - 1) * WiggleMaxDeltaY;
                target.position = v;
				
                v = destRotate.eulerAngles;
                v.x += Mathf.Sin(tm * 1.1f) * WiggleMaxXangle;
                v.z += Mathf.Sin(tm * 1.5f) * WiggleMaxZangle;
                target.rotation = Quaternion.Euler(v);
				
                RotatePropeller(2 + speed * 12);
                yield return null;
            }
            OnFallDone();
        }

        private void OnFallDone()
        {
            // The flag is set before deactivation, so anything polling it sees it along with the
            // hidden objects.
            RemoveDone = true;
            gameObject.SetActive(false);
            ShipBody.SetActive(false);
            Debug.Log("Ship fly away done.");
        }

        private void RotatePropeller(float speed)
        {
            Vector3 axis = Vector3.forward;
            // Degrees scale with deltaTime × 60, so speed means degrees per 1/60 s whatever the
            // frame rate.
            float angle = speed * Time.deltaTime * 60;
            foreach (Transform t in RotateProppelers)
            {
                t.Rotate(axis, angle);
            }
        }

        private GameObject[] GetVisiblePart(int partIndex)
        {
            switch (partIndex)
            {
                case 0:
                    return VisiblePart1;
                case 1:
                    return VisiblePart2;
                // Index 2 and any other value fall through to the third group.
                default:
                    return VisiblePart3;
            }
        }
    }

}
