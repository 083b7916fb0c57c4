/*
 * After DoRemove, the object spins about its local Y axis and bobs up and down, and it reports
 * RemoveDone once Duration has passed. The motion keeps running after that unless
 * _stopBeforeDelete is set.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class DestroyWithRotate : MonoBehaviour, IRemovableModel
    {
        public float Duration = 2f;
        public float DegreesPerSecond = 720f;
        public float JiggleSpeed = 20f;
        public float Jiggle = .5f;

        private float _endTime;
        private float _last;
        private bool _stopBeforeDelete;

        public void DoRemove()
        {
            _endTime = Time.time + Duration;
        }

        public bool RemoveDone { get; private set; }
        
        public void Update()
        {
            // An _endTime of 0 means DoRemove has not been called, so nothing moves.
            if (_endTime > 0)
            {
                if (Time.time >= _endTime)
                {
                    RemoveDone = true;
                    if (_stopBeforeDelete)
                    {
                        _endTime = 0;
                    }
                }
                
                float degrees = DegreesPerSecond*Time.deltaTime;
                transform.Rotate(new Vector3(0, degrees, 0), Space.Self);

                // Only the change in the sine since the last frame is added, so the offset from
                // the starting height equals the current sine value, within ±Jiggle, and does not
                // drift.
                float jiggle = Jiggle*Mathf.Sin(Time.time*JiggleSpeed);
                float jigglePlus = jiggle - _last;
                Vector3 localPosition = transform.localPosition;
                localPosition.y += jigglePlus;
                transform.localPosition = localPosition;
                _last = jiggle;
            }
        }
    }
}
