/*
 * Makes a destroyed object leave the scene in two phases before it reports that its removal is
 * finished. DoRemove starts the flight, which Update then drives each frame: first a vertical
 * climb up to HeightMax, then level flight away from the centre of mass of the city's buildings,
 * or in a random direction if there is no city. Once the renderer has been off-screen for enough
 * consecutive frames, the object is deactivated and RemoveDone becomes true. Awake keeps the
 * component disabled, so Update runs only after DoFlyAway has set the direction, the renderer and
 * the flag.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.Components
{
    public class FlyAwayWhenDie : MonoBehaviour, IRemovableModel
    {
        /// <summary>
        /// Gate for Update: it is set in DoFlyAway and cleared in DoneFlyAway.
        /// </summary>
        private bool _startFlyAway;
        private Vector3 _dirFlyAway;
        private Renderer _myRenderer;
        /// <summary>
        /// Counts consecutive Update frames without visibility; it resets to 0 whenever the
        /// renderer becomes visible again.
        /// </summary>
        private int _invisibleCounter;
        private const int InvisibleCounter = 90;//90кадров

        public float FlyAwaySpeed = 4;
        public float HeightMax = 3.3f;

        public void DoRemove()
        {
            // An inactive object gets no Update calls, so it could never finish the flight; it is
            // therefore marked done at once.
            if (gameObject.activeInHierarchy)
            {
                DoFlyAway();
            }
            else
            {
                RemoveDone = true;    
            }
        }

        public bool RemoveDone { get; private set; }

        public void Awake()
        {
            // Update has nothing to do until DoFlyAway runs, and DoFlyAway re-enables the
            // component.
            enabled = false;
        }

        public void Update()
        {
            if (!_startFlyAway)
            {
                return;
            }

            var targetRotate = Quaternion.LookRotation(_dirFlyAway);
            // Climb phase, with no horizontal movement until the height is within 0.01 of
            // HeightMax. For example, starting at y=0 with FlyAwaySpeed 4, reaching 3.3 takes
            // about 0.825 s while turning at 60 degrees per second.
            if (HeightMax - transform.position.y > 0.01f)
            {
                var pos = transform.position;
                pos.y = Mathf.MoveTowards(pos.y, HeightMax, FlyAwaySpeed*Time.deltaTime);
                transform.position = pos;
                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotate, 60*Time.deltaTime);
            }
            else
            {
                var pos = transform.position;
                pos += _dirFlyAway * (FlyAwaySpeed * Time.deltaTime);
                transform.position = pos;
                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotate, 90 * Time.deltaTime);
                // isVisible is true if any camera renders this renderer, so DoneFlyAway fires only
                // after InvisibleCounter frames in a row off-screen.
                if (_myRenderer.isVisible)
                {
                    _invisibleCounter = 0;
                }
                else
                {
                    _invisibleCounter++;                    
                    if (_invisibleCounter >= InvisibleCounter)
                    {
                        DoneFlyAway();
                    }
                }
            }
        }

        private void DoFlyAway()
        {
            _startFlyAway = true;
            _invisibleCounter = 0;
            enabled = true;

            // Points away from the buildings' centre of mass, converted into view space. The y
            // component is dropped so the flight stays level.
            if (Share.City != null && Share.City.Buildings != null)
            {
                var massCenter = View.Model2View(BuildingsUtils.MassCenter(Share.City.Buildings));
                _dirFlyAway = this.transform.position - massCenter;
                _dirFlyAway.y = 0;
            }
            else
            {
                var rndPoint = Random.insideUnitCircle;
                _dirFlyAway = new Vector3(rndPoint.x, 0, rndPoint.y);
            }
            _dirFlyAway.Normalize();

            // Only the first child renderer is used for the visibility check, so it must be found
            // before Update reaches the horizontal phase.
            _myRenderer = GetComponentInChildren<Renderer>();
            // Colliders are switched off so the departing object no longer takes part in physics
            // or raycasts.
            var colliders = GetComponentsInChildren<Collider>();
            foreach (var collider in colliders)
            {
                collider.enabled = false;
            }
        }

        private void DoneFlyAway()
        {
            // Deactivating the GameObject also stops further Update calls.
            _startFlyAway = false;
            RemoveDone = true;
            gameObject.SetActive(false);
        }
    }
}
