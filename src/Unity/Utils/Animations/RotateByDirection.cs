/*
 * Tilts each target about the local Axis in proportion to how fast Parent is turning about world
 * Y, giving a lean into turns. Each frame, the signed angle between Parent's current and previous
 * forward directions is divided by ParentMaxAngle times deltaTime, which gives a fraction of the
 * maximum turn rate clamped to -1..1. _myPercent is eased toward that fraction, and
 * Axis*MaxAngle*_myPercent is added to each target's stored starting Euler angles. For example,
 * turning at 60 degrees per second with ParentMaxAngle 120 gives 0.5, which with MaxAngle 45 tilts
 * 22.5 degrees once eased.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class RotateByDirection : MonoBehaviour
    {
        /// <summary>
        /// На какую ось (в локальных координатах) наклонять объект
        /// </summary>
        public Vector3 Axis = Vector3.up;

        /// <summary>
        /// На сколько градусов максимум батлет может отклонить локальный Up относительно Parent.parent.up 
        /// </summary>
        public float MaxAngle = 45;

        /// <summary>
        /// На сколько градусов в секунду максимум батлет может поворачивать
        /// </summary>
        public float RotateSpeed = 4f;

        public Transform[] Targets;

        public Vector3 ParentForward = Vector3.forward;

        public float ParentMaxAngle = 120;

        public Transform Parent;

        public bool RotateOnlyWhenVisible = true;

        /// <summary>
        /// Each target's localEulerAngles at Start. The tilt is always added to these, so it never
        /// builds up from frame to frame.
        /// </summary>
        private Vector3[] _defRotation;
        private Vector3 _lastParentDirection;
        /// <summary>
        /// Current tilt fraction, in the range -1..1.
        /// </summary>
        private float _myPercent;

        public void Start()
        {
            if(Targets == null || Targets.Length == 0)
            {
                Targets = new [] { transform };
            }
            if (Parent == null)
            {
                // Parent must be set or come from the transform parent, because Start and Update
                // read its rotation.
                Parent = transform.parent;
            }
            
            var count = Targets.Length;

            _defRotation = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                _defRotation[i] = Targets[i].localEulerAngles;
            }

            if (RotateOnlyWhenVisible)
            {
                enabled = false;
            }

            // Запоминаем, куда смотрел Parent
            _lastParentDirection = Parent.rotation*ParentForward;
        }

        public void Update()
        {
            if(Time.deltaTime <= 0f)
            {
                return;// на паузе
            }

            var pLook = Parent.rotation*ParentForward;//вычисляем, куда сейчас смотрит Parent
            var angle = SignedAngle(pLook, _lastParentDirection);
            _lastParentDirection = pLook;
            float parentPercent = Mathf.Clamp(angle/(ParentMaxAngle*Time.deltaTime), -1f, 1f);

            var secViewSpeed = RotateSpeed*Time.deltaTime;
            // The fraction moves by RotateSpeed*deltaTime per frame, three times faster while its
            // magnitude is growing. The lean therefore builds quickly and relaxes slowly.
            _myPercent = Mathf.MoveTowards(_myPercent, parentPercent, secViewSpeed*(Mathf.Abs(parentPercent) > Mathf.Abs(_myPercent) ? 3f : 1f));

            var result = Axis*MaxAngle*_myPercent;

            for (int i = 0; i < Targets.Length; i++)
            {
                var t = Targets[i];
                t.localRotation = Quaternion.Euler(_defRotation[i] + result);
            }
        }

        public void OnBecameVisible()
        {
            if (RotateOnlyWhenVisible)
            {
                enabled = true;
            }
        }

        public void OnBecameInvisible()
        {
            if (RotateOnlyWhenVisible)
            {
                enabled = false;
            }
        }

        /// <summary>
        /// The sign comes only from the y of the cross product, so it tells the turn direction
        /// about world Y.
        /// </summary>
        private float SignedAngle(Vector3 vectorA, Vector3 vectorB)
        {
            var angle = Vector3.Angle(vectorA, vectorB);
            if (Vector3.Cross(vectorA, vectorB).y < 0f)
            {
                return -angle;
            }
            return angle;
        }
    }
}
