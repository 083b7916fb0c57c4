/*
 * Stretches and places a beam object between From and To. Each frame it is centred between the
 * points, its z is pointed along From→To, it is scaled to the beam length and rolled about that
 * axis to face the main camera. Run sets the endpoints, restarts the intensity timer and activates
 * the particle objects at each end. OnDisable deactivates them. A "_TotalIntensity" float on the
 * renderer's material follows IntensityByTime over the time since Run.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class RotateToCameraRay : MonoBehaviour
    {
        public Vector3 From;
        public float FromOffset;
        public Vector3 To;
        public float ToOffset;
        public GameObject StartParticles;
        public GameObject EndParticles;

        public AnimationCurve IntensityByTime;

        public float IntensityChangingDuration;

        private Transform _cameraTransform;
        private Transform _transform;

        private float _startTime;
        /// <summary>
        /// Converts seconds since Run into curve time. For example, keys spanning 0..1 with
        /// IntensityChangingDuration 2 give 0.5, so 1 s after Run the curve is read at 0.5. With no
        /// keys it stays 0, and the curve is always read at time 0.
        /// </summary>
        private float _durationCoef;
        private Material _material;
        
        public void Start()
        {
            _transform = transform;
            var mf = GetComponentInChildren<MeshFilter>();

            if (mf != null)
            {
                // Every vertex gets the same color, with a random red, zero green and full blue.
                // MeshFilter.mesh gives this object its own mesh copy, so other beams keep their
                // colors.
                var color = new Color(Random.value, 0, 1, 1);
                var mesh = mf.mesh;
                var c = new Color[mesh.vertexCount];
                for (var i = 0; i < c.Length; i++)
                {
                    c[i] = color;
                }
                mesh.colors = c;
            }

            if (IntensityByTime.length > 0)
            {
                _durationCoef = (IntensityByTime.keys[IntensityByTime.length - 1].time - IntensityByTime.keys[0].time) / IntensityChangingDuration;
            }
            var mr = GetComponentInChildren<MeshRenderer>();
            if (mr != null)
            {
                // Renderer.material gives an instance per object, so intensity changes affect only
                // this beam.
                _material = mr.material;
            }
        }

        public void Run(Vector3 @from, Vector3 to)
        {
            From = from;
            To = to;
            _startTime = Time.time;
            if (StartParticles)
            {
                StartParticles.SetActive(true);
            }
            if (EndParticles)
            {
                EndParticles.SetActive(true);
            }
        }

        public void OnDisable()
        {
            if (StartParticles)
            {
                StartParticles.SetActive(false);
            }
            if (EndParticles)
            {
                EndParticles.SetActive(false);
            }
        }

        public void Update()
        {
            if (_material != null)
            {
                var t = (Time.time - _startTime)* _durationCoef;

                var intensity = IntensityByTime.Evaluate(t);
                _material.SetFloat("_TotalIntensity", intensity);
            }

            // Составляем кватернион на точку From и смотрим, куда укажет Up перпендикулярный  
            // Тем самым мы получим горизонтальный поворот от камеры.

            var eul = _transform.rotation.eulerAngles;

            var look = To - From;
            var distance = look.magnitude;
            // With both offsets at 0 this is the midpoint. Raising FromOffset moves the centre
            // toward From, and raising ToOffset moves it toward To.
            _transform.position = From + look*((1f-FromOffset + ToOffset)*0.5f);

            var rot = Quaternion.LookRotation(look, Vector3.up).eulerAngles;
            eul.x = rot.x;
            eul.y = rot.y;
            // Only the z scale changes. It equals the From-To distance when both offsets are 0 and
            // grows with their sum.
            _transform.localScale = new Vector3(_transform.localScale.x, _transform.localScale.y, distance * (1f + FromOffset + ToOffset));

            if (StartParticles)
            {
                StartParticles.transform.position = From;
            }
            if (EndParticles)
            {
                EndParticles.transform.position = To;
            }

            if (_cameraTransform == null)
            {
                _cameraTransform = Camera.main != null ? Camera.main.transform : null;
            }
            if (_cameraTransform == null)
            {
                // Without a camera, only pitch and yaw along the beam are applied, with no roll.
                _transform.rotation = Quaternion.Euler(eul);
                return;
            }
            var pos = _transform.InverseTransformDirection(_cameraTransform.position - _transform.position);
            // Atan2(x, y) of the camera direction in local space gives the camera's angle about
            // the beam axis, and the negated value is added as roll.
            var ang = -Mathf.Atan2(pos.x, pos.y) * Mathf.Rad2Deg;
            eul.z += ang;
            _transform.rotation = Quaternion.Euler(eul);
        }
    }
}
