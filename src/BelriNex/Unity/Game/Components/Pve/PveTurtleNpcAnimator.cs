/*
 * Drives an NPC turtle that plays an eating animation at random intervals until a configured quest
 * is complete, then runs a scripted death: it rises, flies along a spline, explodes at the
 * destination marker and disables itself. Update polls the quest once per second, the death
 * coroutine starts only once, and EventStopAggressive and EventStopDie end its rise and its final
 * wait early.
 */
using System.Collections;
using WELVALIO.Scripts;
using BelriNex.Model.Config;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveTurtleNpcAnimator : MonoBehaviour
    {
        public float EatingPeriod;

        public string AnimationQuestName;

        public BezierSpline FlyPath;

        public AnimationCurve SpeedCurve;

        public float FlySpeedMultiplier = 1.2f;

        public float FlyDuration;

        public GameObject ExplosionDiePrefab;

        private Quest _quest;
        private Animator _myAnimator;

        private Animator MyAnimator
        {
            get
            {
                if (_myAnimator == null)
                {
                    _myAnimator = GetComponent<Animator>();
                }
                return _myAnimator;
            }
        }

        private float _nextEatTime;
        private float _nextQuestCheck;
        private bool _animatingDie;
        private bool _stopAggressive;
        private bool _stopDie;

        public void EventStopAggressive()
        {
            _stopAggressive = true;
        }

        public void EventStopDie()
        {
            _stopDie = true;
        }

        public void Update()
        {
            var t = Time.time;
            // The first frame only schedules; each Eat trigger is followed by a new interval of
            // 0.5 to 1.5 EatingPeriod. No Eat fires while dying.
            if (!_animatingDie && _nextEatTime > 0 && _nextEatTime < t)
            {
                MyAnimator.SetTrigger("Eat");
                _nextEatTime = 0;
            }
            if (_nextEatTime <= 0)
            {
                _nextEatTime = t + EatingPeriod * Random.Range(0.5f, 1.5f);
            }

            if (!_animatingDie && _nextQuestCheck <= t)
            {
                _nextQuestCheck = t + 1;
                // Looked up by lowercased name and cached; the lookup is retried each second until
                // the quest exists.
                if (_quest == null && Share.Client != null)
                {
                    var config = Share.ConfigCity;
                    if (config.Quest.HasQuest(AnimationQuestName.ToLowerInvariant()))
                    {
                        _quest = Share.ConfigCity.Quest[AnimationQuestName.ToLowerInvariant()];
                    }
                }

                if (_quest != null && Share.Client != null && Share.Quests.IsComplete(_quest.Id))
                {
                    StartAnimategDie();
                }
            }
        }

        [ContextMenu("Start die anim")]
        void StartAnimategDie()
        {
            // With no Animator the flag is still set, so eating and quest checks stop and no death
            // is shown.
            if (_animatingDie) return;
            _animatingDie = true;

            if (MyAnimator != null)
            {
                StartCoroutine(AnimategDie());
            }
        }

        IEnumerator AnimategDie()
        {
            MyAnimator.SetTrigger("Aggressive");

            var t = transform;
            var pos1 = t.localPosition;
            var pos2 = pos1;
            pos2.y += 1;
            var startTime = Time.time;
            float percent;
            // Rises 1 unit over 4 seconds.
            while (!_stopAggressive)
            {
                percent = (Time.time - startTime)/4;
                if (percent >= 1) break;
                t.localPosition = Vector3.Lerp(pos1, pos2, EaseFuctions.EaseInOutQuad(percent));
                yield return null;
            }

            MyAnimator.SetInteger("Fly", 1);
            var flySpeedHash = Animator.StringToHash("FlySpeed");
            // Overwrites the spline's first two points, in its local space, so the path starts at
            // the turtle and leaves along its forward axis; the spline object itself is changed.
            pos1 = FlyPath.transform.InverseTransformPoint(t.position);
            FlyPath.Points[0] = pos1;
            FlyPath.Points[1] = pos1 + FlyPath.transform.InverseTransformDirection(t.TransformDirection(new Vector3(0, 0, 0.5f)));

            var table = new CurveDistanceTable();
            table.Init(20, FlyPath.GetPoint);
            startTime = Time.time;
            while (true)
            {
                percent = (Time.time - startTime)/FlyDuration;
                if (percent >= 1)
                    break;
                MyAnimator.SetFloat(flySpeedHash, Mathf.Lerp(1, FlySpeedMultiplier, EaseFuctions.EaseOutCirc(percent)));
                
                // SpeedCurve maps time fraction to fraction of arc length, which the table turns
                // into a spline parameter, so speed does not depend on how the points are spaced.
                var p1 = SpeedCurve.Evaluate(percent);
                var p2 = table.GetTimeByDist(table.TotalArcLength*p1);
                t.position = FlyPath.GetPoint(p2);
                var dir = FlyPath.GetDirection(p2);
                var q = Quaternion.LookRotation(dir);
                // Turns toward the tangent by at most 30° per second.
                t.rotation = Quaternion.RotateTowards(t.rotation, q, Time.deltaTime*30);
                yield return null;
            }
            MyAnimator.SetTrigger("Die");
            
            var tPos = PveTurtleNpcDestination.Instance;
            if (tPos != null)
            {
                pos2 = tPos.transform.position;
            }
            else
            {
                pos2 = t.position;
                Debug.LogError("Undefined PveTurtleNpcDestination");
            }

            // Parented to the turtle's parent and placed at the destination, or at the turtle when
            // none is registered.
            var explosion = Instantiate(ExplosionDiePrefab, t.parent, false);
            explosion.transform.position = pos2;

            yield return new WaitForSeconds(0.7f);

            if (tPos != null)
            {
                tPos.gameObject.SetActive(false);
            }
            startTime = Time.time;

            // Waits up to 15 seconds before hiding the turtle.
            while (Time.time - startTime < 15 && !_stopDie)
            {
                yield return null;
            }
            gameObject.SetActive(false);
        }
    }
}
