/*
 * Points two hands at the current local time, refreshing every 15 seconds and whenever the
 * component is enabled.
 */
using System;
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class ClockFaceController : MonoBehaviour
    {
        public Transform FirstHand;
        public Transform SecondHand;

        private const float UpdatePeriod = 15f;
        private float _elapsed;
        
        public Vector3 Axis = Vector3.forward;


        public void Start()
        {
            SetupHands();
        }


        public void OnEnable()
        {
            SetupHands();
        }


        public void Update()
        {
            // Unscaled time keeps the clock updating when the time scale is 0.
            _elapsed += Time.unscaledDeltaTime;
            if (_elapsed >= UpdatePeriod)
            {
                SetupHands();
            }
        }


        private void SetupHands()
        {
            _elapsed = 0;
            DateTime now = DateTime.Now;
            
            // FirstHand gets the hour angle, 30 degrees per hour plus half a degree per minute,
            // and SecondHand gets the minute angle, so 15:40 gives 110 and 240 degrees.
            FirstHand.localRotation = Quaternion.AngleAxis(now.Hour % 12 * 30 + now.Minute * 0.5f, Axis);
            SecondHand.localRotation = Quaternion.AngleAxis(now.Minute * 6, Axis);
        }
    }
}
