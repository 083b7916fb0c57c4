/*
 * Animates a bomber's model in LateUpdate: the dropped bomb's arc, the body flying off, and hiding
 * the body after death. DropBomb and StartFlyAway only record start, end and time, and LateUpdate
 * advances them each frame. While not flying away, LateUpdate keeps a smoothed body speed from
 * frame displacement, so the fly-away starts from that speed.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class BomberAnimatorUnity : MonoBehaviour
    {
        private const float RotateSpeed = 120;

        public float BombSpeed = 2.3f;
        public float FlyAwaySpeed = 7;
        public float PauseBeforeHideModel = 0.2f;

        public GameObject Bomb;
        public GameObject FlyBody;
        public GameObject FlySubBody;

        [Space(10)]
        public GameObject DeathEffectSubmesh;
        public GameObject GravePrefab;
        
        /// <summary>
        /// A start time above 0 marks a bomb in flight; it is reset to 0 on landing.
        /// </summary>
        private float _bombStartTime, _bombDuration;
        private Vector3 _bombStartPos, _bombEndPos;

        private Vector3 _bodyLastPos, _bodyEndPos;
        private Quaternion _bodyLastRot;
        private float _bodySpeed;

        private bool _flyAway;
        private float _hideAfter;

        public void ShowDeath(bool withGrave)
        {
            Bomb.SetActive(false);
            if (!_flyAway)
                _hideAfter = Time.time + PauseBeforeHideModel;
            if (DeathEffectSubmesh != null)
            {
                // When flying away, the effect is placed 80% of the way from this object to the
                // bomb.
                if (_flyAway)
                    DeathEffectSubmesh.transform.position = Vector3.Lerp(transform.position, Bomb.transform.position, 0.8f);
                DeathEffectSubmesh.SetActive(true);
            }
            if (withGrave && !_flyAway && GravePrefab != null)
            {
                var g = Instantiate(GravePrefab);
                g.transform.SetParent(transform, false);
                g.transform.localRotation = Quaternion.Euler(0, Random.Range(-180, 180), 0);
            }
        }

        [ContextMenu("Fly away")]
        public void StartFlyAway()
        {
            _flyAway = true;
            _bodyLastPos = FlyBody.transform.position;
            _bodyLastRot = FlyBody.transform.rotation;
            // The target is 20 units ahead along the body's forward direction, raised to 10 units
            // above the main camera.
            _bodyEndPos = _bodyLastPos + FlyBody.transform.TransformDirection(Vector3.forward) * 20;
            _bodyEndPos.y = Camera.main.transform.position.y + 10;
        }

        public void DropBomb(Vector3 worldPos)
        {
            _bombStartPos = Bomb.transform.position;
            _bombEndPos = worldPos;
            _bombStartTime = Time.time;
            // For example, a 4.6-unit drop at BombSpeed 2.3 takes 2 seconds.
            _bombDuration = (_bombStartPos - _bombEndPos).magnitude/BombSpeed;
        }

        public void FlyAwayWithBomb()
        {
            // Only a bomb not yet dropped is reparented, keeping its world position, so it is
            // carried off with the body.
            if (_bombStartTime <= 0 && Bomb.activeSelf)
                Bomb.transform.SetParent(FlyBody.transform, true);
            StartFlyAway();
        }

        public void LateUpdate()
        {
            float progress;
            float sqrtP;
            Vector3 curPos;

            // animate bomb
            if (_bombStartTime > 0)
            {
                progress = (Time.time - _bombStartTime)/_bombDuration;
                if (progress >= 1)
                {
                    progress = 1;
                    _bombStartTime = 0;
                }
                // Horizontal motion follows √progress (fast start) and vertical motion follows
                // progress² (accelerating fall). At progress 0.25 the bomb is halfway across but
                // has fallen only 6.25% of the height.
                sqrtP = Mathf.Sqrt(progress);
                curPos = new Vector3(Mathf.Lerp(_bombStartPos.x, _bombEndPos.x, sqrtP),
                                     Mathf.Lerp(_bombStartPos.y, _bombEndPos.y, progress * progress),
                                     Mathf.Lerp(_bombStartPos.z, _bombEndPos.z, sqrtP));
                Bomb.transform.position = curPos;
            }
            
            // animate fly
            var nextPos = FlyBody.transform.position;
            if (_flyAway)
            {
                // Speed ramps toward FlyAwaySpeed by FlyAwaySpeed per second, clamped to
                // 1..FlyAwaySpeed.
                _bodySpeed = Mathf.Clamp(Mathf.MoveTowards(_bodySpeed, FlyAwaySpeed, FlyAwaySpeed * Time.deltaTime), 1, FlyAwaySpeed);
                nextPos = Vector3.MoveTowards(_bodyLastPos, _bodyEndPos, _bodySpeed * Time.deltaTime);
                FlyBody.transform.position = nextPos;
                var dist = nextPos - _bodyEndPos;
                // Arrival within about 0.32 units (squared 0.1) ends the fly-away and hides the
                // body.
                if (dist.sqrMagnitude < 0.1f)
                {
                    _flyAway = false;
                    FlyBody.SetActive(false);
                }
                else
                {
                    var v = nextPos - _bodyLastPos;
                    if (v.sqrMagnitude > 0.001f)
                    {
                        var speed = RotateSpeed * Time.deltaTime;
                        // Turns at most 120 degrees per second toward the direction just moved.
                        _bodyLastRot = Quaternion.RotateTowards(_bodyLastRot, Quaternion.LookRotation(nextPos - _bodyLastPos), speed);
                    }
                }
                FlyBody.transform.rotation = _bodyLastRot;
            }
            else if (Time.deltaTime > 0)
            {
                var s = (nextPos - _bodyLastPos).magnitude / Time.deltaTime;
                // The first sample is taken as is; later ones move a tenth of the way, so speed 3
                // and sample 5 give 3.2.
                if (_bodySpeed <= 0) 
                    _bodySpeed = s;
                else
                    _bodySpeed += (s - _bodySpeed) / 10;
            }
            // The death hide fires PauseBeforeHideModel seconds after ShowDeath; 0 means none
            // pending.
            if (_hideAfter > 0 && _hideAfter <= Time.time)
            {
                _hideAfter = 0;
                FlyBody.SetActive(false);
            }
            // Last frame's position, used both as the base for the speed sample and as the
            // fly-away start point.
            _bodyLastPos = nextPos;
        }

    }

}
