/*
 * Drives an Animator through its integer Mode parameter. When the current layer-0 animation has
 * played through and no transition is running, it waits a random 5 to 10 seconds of real time,
 * then switches Mode to one of the two other values in 0..2. The methods in the last region spawn
 * steam or dust effect prefabs at set transforms, using the PvE pool when it exists.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    // Анимирует Бренди на пве. 
    // * Выдувание пара, взмахивание лапами 
    // * Ходненье
    public class PveBrenderAnimator : MonoBehaviour
    {
        private Animator _animator;
        private int _mode;

        public GameObject BodySteamPrefab;
        public Transform BodySteamPlace;
        public GameObject EarSteamPrefab;
        public Transform[] EarSteamPlaces;

        [Space(10)]
        public GameObject DustPrefab;
        public Transform DustLeftLegPlace;
        public Transform DustRightLegPlace;
        public Transform DustLeftHandPlace;
        public Transform DustRightHandPlace;

        /// <summary>
        /// Bounds, in seconds, of the random pause between one animation finishing and the next
        /// Mode change.
        /// </summary>
        private const float PauseMin = 5f;
        private const float PauseMax = 10f;
        /// <summary>
        /// Real-time moment of the next Mode change; 0 means none is scheduled and Update is
        /// waiting for the current animation to end.
        /// </summary>
        private float _nextAnimationStartTime;

        public void Start()
        {
            _animator = GetComponent<Animator>();
            _mode = _animator.GetInteger("Mode");
        }

        public void Update()
        {
            if (_nextAnimationStartTime > 0f)
            {
                // realtimeSinceStartup ignores Time.timeScale, so the pause runs even when game
                // time is scaled or paused.
                if (Time.realtimeSinceStartup > _nextAnimationStartTime)
                {
                    // randomly change to 2 other anim
                    _mode = (_mode + (int)(Random.value + 1.5f))%3;
                    _animator.SetInteger("Mode", _mode);
                    // Clearing the schedule makes Update wait for the new animation to finish
                    // before scheduling again.
                    _nextAnimationStartTime = 0f;
                }
            }
            else
            {
                // Skipping transitions keeps a fading-out state's normalizedTime from triggering
                // the next pause.
                if (!_animator.IsInTransition(0))
                {
                    // normalizedTime of 1 or more means the current state has played at least once
                    // through.
                    if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                    {
                        _nextAnimationStartTime = Time.realtimeSinceStartup + PauseMin + Random.value*(PauseMax - PauseMin);
                    }
                }
            }
        }

        #region вызывается из анимации

        public void ReleaseBodySteam()
        {
            if (BodySteamPrefab == null)
            {
                return;
            }
            CreateEffect(BodySteamPrefab, BodySteamPlace);
        }

        public void ReleaseEarsSteam()
        {
            if (EarSteamPrefab == null || EarSteamPlaces == null)
            {
                return;
            }
            // One ear steam effect is spawned at each listed place.
            foreach (var earSteamPlace in EarSteamPlaces)
            {
                CreateEffect(EarSteamPrefab, earSteamPlace);
            }
        }

        public void LeftFootBlows()
        {
            CreateEffect(DustPrefab, DustLeftLegPlace);
        }

        public void RightFootBlows()
        {
            CreateEffect(DustPrefab, DustRightLegPlace);
        }

        /// <summary>
        /// Spawns dust at both legs, left first.
        /// </summary>
        public void BothFeetBlow()
        {
            LeftFootBlows();
            RightFootBlows();
        }

        public void LeftHandBlows()
        {
            CreateEffect(DustPrefab, DustLeftHandPlace);
        }

        public void RightHandBlows()
        {
            CreateEffect(DustPrefab, DustRightHandPlace);
        }

        public void BothHandBlow()
        {
            LeftHandBlows();
            RightHandBlows();
        }

        private void CreateEffect(GameObject prefab, Transform place)
        {
            // Without Share.Pools no effect is spawned at all. A missing PvePool or an empty
            // result from it falls back to Instantiate, and place must be non-null.
            if (Share.Pools == null)
            {
                return;
            }
            var pool = Share.Pools.PvePool;
            GameObject effectObject = null;
            if (pool != null)
            {
                effectObject = pool.GetFromPool(prefab, 2);
            }
            if (effectObject == null)
            {
                effectObject = Instantiate(prefab);
            }
            effectObject.transform.position = place.position;
            effectObject.transform.rotation = place.rotation;
        }

        #endregion

    }
}
