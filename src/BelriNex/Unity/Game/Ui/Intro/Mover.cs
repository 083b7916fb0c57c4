/*
 * Drives the intro ship flight in two scripted moves while a sky object follows and spins and
 * three cloud particle groups switch in timed phases. StartMove1, optionally after Delay, pushes
 * the object along world X at a speed shaped by the Acceleration curve. StartMove2 cross-fades
 * that motion into a flat heading away from the camera over TurnDuration and fades the ship trail
 * out. Update dispatches on _currentMove, which is 0 until StartMove1, so nothing moves before
 * then. Cloud phases 1–2 belong to move 1 and 3–4 to move 2, each timed from the start of its
 * move.
 */
using System.Collections.Generic;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Intro
{
    public class Mover : MonoBehaviour
    {
        /// <summary>
        /// Units per second at a curve value of 1; InitSky also derives the sky spin from it.
        /// </summary>
        public float Speed;
        public float Delay;
        public float AccelerationDuration;
        /// <summary>
        /// Evaluated at elapsed time divided by AccelerationDuration, so curve time 0 to 1 spans
        /// the ramp; after that the curve's own wrap mode decides the value.
        /// </summary>
        public AnimationCurve Acceleration;
        public float TurnDuration;
        /// <summary>
        /// Weight curve for move 2, evaluated at turn progress for the new heading and at its
        /// complement for the old one.
        /// </summary>
        public AnimationCurve Turn;

        public Camera IntroCamera;
        public TrailRenderer Ship1TrailRenderer;
        
        /// <summary>
        /// Per-renderer material instance and base colour, kept so the trail's alpha can be faded
        /// from its starting value.
        /// </summary>
        private Material _ship1TrailMaterial;
        private Color _ship1TrailColor;
        private float _ship1TrailStartAlpha;
        
        private readonly Vector3 _move1Direction = Vector3.right;
        /// <summary>
        /// Overwritten in StartMove2 with the camera-derived heading.
        /// </summary>
        private Vector3 _move2Direction = Vector3.forward;

        /// <summary>
        /// 0 idle, 1 first move, 2 turn.
        /// </summary>
        private int _currentMove;
        private float _accelerationStartTime;
        private Vector3 _pos;
        /// <summary>
        /// True while Delay is still running before move 1 starts.
        /// </summary>
        private bool _waiting;
        
        private GameObject _sky;
        /// <summary>
        /// Sky offset from this object, reapplied every frame so the sky follows the ship.
        /// </summary>
        private Vector3 _skyDeltaPosition;
        private float _skyRadius;
        private float _skyAngleSpeed;

        public GameObject Clouds1;
        public GameObject Clouds2;
        public GameObject Clouds3;

        public float CloudsPhase1Time;
        public float CloudsPhase2Time;
        public float CloudsPhase3Time;
        public float CloudsPhase4Time;
        /// <summary>
        /// 1 and 2 during move 1, 3 and 4 during move 2, 0 when no phase is pending.
        /// </summary>
        private int _cloudsPhase;
        private float _phaseStartTime;
        private Dictionary<GameObject, ParticleSystem[]> _phasesParticles;

        public void Awake()
        {
            // Inactive children are included (true) because the cloud groups may be disabled at
            // Awake; all three Clouds fields must be assigned.
            _phasesParticles = new Dictionary<GameObject, ParticleSystem[]>(3)
            {
                { Clouds1, Clouds1.GetComponentsInChildren<ParticleSystem>(true) },
                { Clouds2, Clouds2.GetComponentsInChildren<ParticleSystem>(true) },
                { Clouds3, Clouds3.GetComponentsInChildren<ParticleSystem>(true) }
            };
            
            // Renderer.material returns this renderer's own instance, so the fade does not alter
            // the shared material.
            _ship1TrailMaterial = Ship1TrailRenderer.material;
            _ship1TrailColor = _ship1TrailMaterial.GetColor("_ColorWhite");
            _ship1TrailStartAlpha = _ship1TrailColor.a;
        }

        public void SetSkyObject(GameObject sky)
        {
            _sky = sky;
            InitSky();
        }

        public void StartMove1()
        {
            // Re-run so the sky offset and spin match positions at the moment the move begins.
            InitSky();

            _accelerationStartTime = Time.realtimeSinceStartup;
            // The ramp clock is reset again when the wait ends, so acceleration starts after
            // Delay.
            if (Delay > 0) _waiting = true;
            _currentMove = 1;
            _cloudsPhase = 1;
            // The phase clock starts here, before Delay, so the cloud phase times include the
            // wait.
            _phaseStartTime = Time.realtimeSinceStartup;
        }

        public void StartMove2()
        {
            _accelerationStartTime = Time.realtimeSinceStartup;
            _currentMove = 2;
            // Camera backward direction with y zeroed; it is not renormalized, so its length is
            // only the horizontal part.
            _move2Direction = -IntroCamera.transform.forward.normalized;
            _move2Direction.y = 0f;

            _cloudsPhase = 3;
            _phaseStartTime = Time.realtimeSinceStartup;
        }

        public void Update()
        {
            switch (_currentMove)
            {
                case 1: // М1
                    if (_waiting)
                    {
                        if (_accelerationStartTime + Delay <= Time.realtimeSinceStartup)
                        {
                            _waiting = false;
                            _accelerationStartTime = Time.realtimeSinceStartup;
                        }
                    }
                    else
                    {
                        if (_cloudsPhase > 0)
                        {
                            // Phase 2 runs only after phase 1 and once CloudsPhase2Time has also
                            // passed; both are measured from the same start, so they can fire in
                            // the same frame.
                            if (_cloudsPhase == 1 && Time.realtimeSinceStartup > _phaseStartTime + CloudsPhase1Time)
                            {
                                CloudsPhase1();
                                _cloudsPhase = 2;
                            }

                            if (_cloudsPhase == 2 && Time.realtimeSinceStartup > _phaseStartTime + CloudsPhase2Time)
                            {
                                CloudsPhase2();
                                _cloudsPhase = 0;
                            }
                        }
                        
                        // E.g. AccelerationDuration 2 s, 1 s after the wait ends: the curve is
                        // read at 0.5.
                        float accelerationValue =
                            Acceleration.Evaluate((Time.realtimeSinceStartup - _accelerationStartTime) /
                                                  AccelerationDuration);

                        _pos = gameObject.transform.position;
                        // Movement uses scaled Time.deltaTime, while every timer uses unscaled
                        // realtime.
                        _pos += _move1Direction * Speed * Time.deltaTime * accelerationValue;
                        gameObject.transform.position = _pos;

                        if (_sky != null)
                        {
                            _sky.transform.Rotate(Vector3.down, _skyAngleSpeed * Time.deltaTime * accelerationValue);
                            _sky.transform.position = gameObject.transform.position + _skyDeltaPosition;
                        }
                    }

                    break;

                case 2: // М2
                    if (_cloudsPhase == 3 && Time.realtimeSinceStartup > _phaseStartTime + CloudsPhase3Time)
                    {
                        CloudsPhase3();
                        _cloudsPhase = 4;
                    }

                    if (_cloudsPhase == 4 && Time.realtimeSinceStartup > _phaseStartTime + CloudsPhase4Time)
                    {
                        CloudsPhase4();
                        _cloudsPhase = 0;
                    }

                    
                    // Linear turn progress, not clamped; it is 1 at once when TurnDuration is 0 or
                    // less.
                    float turnValue = TurnDuration > 0
                        ? (Time.realtimeSinceStartup - _accelerationStartTime) / TurnDuration
                        : 1f;

                    if (Ship1TrailRenderer.gameObject.activeSelf)
                    {
                        // Mathf.Lerp clamps its t, so alpha reaches 0 at progress 1 and the trail
                        // is switched off; e.g. start alpha 0.8 gives 0.4 halfway.
                        float shipAlpha = Mathf.Lerp(_ship1TrailStartAlpha, 0f, turnValue);
                        if (shipAlpha <= 0f)
                        {
                            Ship1TrailRenderer.gameObject.SetActive(false);
                        }
                        else
                        {
                            _ship1TrailColor.a = shipAlpha;
                            _ship1TrailMaterial.SetColor("_ColorWhite", _ship1TrailColor);
                        }
                    }

                    // Cross-fade: the new heading uses Turn(t), the old X heading uses Turn(1 −
                    // t). E.g. TurnDuration 4 s, 1 s in: t = 0.25, weights Turn(0.25) and
                    // Turn(0.75). Sky spin follows the X weight.
                    float baseTurnValue = Turn.Evaluate(1f - turnValue);

                    _pos = gameObject.transform.position;
                    _pos += _move2Direction * Speed * Time.deltaTime * Turn.Evaluate(turnValue) +
                            _move1Direction * Speed * Time.deltaTime * baseTurnValue;
                    gameObject.transform.position = _pos;

                    if (_sky != null)
                    {
                        _sky.transform.Rotate(Vector3.down, _skyAngleSpeed * Time.deltaTime * baseTurnValue);
                        _sky.transform.position = gameObject.transform.position + _skyDeltaPosition;
                    }
                    break;
            }
        }

        /// <summary>
        /// Clouds1 stays active but stops emitting, so its existing particles play out while
        /// Clouds2 takes over; phase 2 then removes Clouds1 entirely.
        /// </summary>
        private void CloudsPhase1()
        {
            Clouds1.SetActive(true);
            StopEmission(Clouds1);
            Clouds2.SetActive(true);
            Clouds3.SetActive(false);
        }

        private void CloudsPhase2()
        {
            Clouds1.SetActive(false);
            Clouds2.SetActive(true);
            Clouds3.SetActive(false);
        }

        /// <summary>
        /// Same hand-over one group later: Clouds2 stops emitting as Clouds3 starts, and phase 4
        /// then removes Clouds2.
        /// </summary>
        private void CloudsPhase3()
        {
            Clouds1.SetActive(false);
            Clouds2.SetActive(true);
            StopEmission(Clouds2);
            Clouds3.SetActive(true);
        }

        private void CloudsPhase4()
        {
            Clouds1.SetActive(false);
            Clouds2.SetActive(false);
            Clouds3.SetActive(true);
        }

        private void StopEmission(GameObject clouds)
        {
            ParticleSystem[] phaseParticles;
            // Objects that are not one of the three cached groups are ignored.
            if (_phasesParticles.TryGetValue(clouds, out phaseParticles))
            {
                for (int i = 0; i < phaseParticles.Length; i++)
                {
                    phaseParticles[i].Stop();
                }
            }
        }

        private void InitSky()
        {
            if (_sky != null)
            {
                // Called before the renderer bounds are read.
                global::Unity.Utils.Utils.CalcBounds(_sky, false);
                _skyDeltaPosition = _sky.transform.position - gameObject.transform.position;
                var renderer = _sky.GetComponent<Renderer>();
                _skyRadius = renderer.bounds.extents.x;
                // E.g. Speed 10 and x-extent 50: 10/50 = 0.2 rad/s ≈ 11.46°/s, doubled to 22.92
                // and negated, then applied about Vector3.down. The sky needs a Renderer with a
                // non-zero extent.
                _skyAngleSpeed = -(Speed / _skyRadius) * Mathf.Rad2Deg * 2f;
            }
        }
    }
}
