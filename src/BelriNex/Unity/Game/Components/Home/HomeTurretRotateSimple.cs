/*
 * Makes a turret swing idly around a given direction. Init scales the direction by 3, picks a
 * first target and hands MyTarget to the turret as its target source. Update picks a new target
 * every 1–5 seconds.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    public class HomeTurretRotateSimple : MonoBehaviour
    {
        private ITurretController _turret;
        private Vector3 _direction;
        private Vector3 _to;
        private float _maxAngle;
        private float _nextTime;

        public void Init(ITurretController turret, Vector3 direction, float maxAngle = 40)
        {
            _turret = turret;
            _direction = direction*3;
            _maxAngle = maxAngle;

            if (turret != null)
            {
                SetTarget();
                turret.ScaleSpeed(0.1f);
                turret.InitTarget(_to);
                turret.SetTarget(MyTarget);
            }
        }

        private void SetTarget()
        {
            // The yaw range is skewed rather than centred: with maxAngle 40 it runs from -8 to 72
            // degrees. The height of 0.8–2 is in this object's local space before TransformPoint.
            Vector3 v = Quaternion.Euler(0, Random.Range(-_maxAngle*0.2f, _maxAngle*1.8f), 0)*_direction;
            v.y = Random.Range(0.8f, 2f);

            _to = transform.TransformPoint(v);
            _nextTime = Time.time + Random.Range(1f, 5f);
        }

        private Vector3 MyTarget()
        {
            return _to;
        }

        public void Update()
        {
            if (_turret != null)
            {
                if (Time.time >= _nextTime)
                {
                    SetTarget();
                }
            }
        }
    }
}
