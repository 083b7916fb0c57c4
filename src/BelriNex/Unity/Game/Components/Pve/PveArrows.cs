/*
 * Places four direction arrows on a PvE cell, shows only the requested ones and animates them.
 * When arrows appear after all were hidden, they scale up from zero over ScaleDuration, and every
 * frame they bob outward and back along their own axis. ApplyClick maps a clicked collider back to
 * an arrow index.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveArrows : MonoBehaviour
    {
        public GameObject RightArrow;
        public GameObject UpArrow;
        public GameObject DownArrow;
        public GameObject LeftArrow;

        private GameObject[] _arrows;
        /// <summary>
        /// Local positions captured in Awake; each frame adds the wiggle to copies of them, so the
        /// offset never accumulates.
        /// </summary>
        private Vector3[] _origPosition;

        public float MaxWiggle = 0.8f;

        public float ScaleDuration = 0.5f;
        public float Speed = 1f;

        /// <summary>
        /// Zero means no scale animation is running, and Update resets it to zero when the
        /// animation ends.
        /// </summary>
        private float _startScaleTime;
        private bool _lastAllInvisible = true;

        public void UpdateArrows(global::Common.Geometry.Vector pos, bool showRight, bool showUp, bool showDown, bool showLeft)
        {
            // pos is a cell coordinate, converted to a view position by ViewPve.CellCenter2View.
            transform.localPosition = ViewPve.CellCenter2View(pos);

            RightArrow.SetActive(showRight);
            UpArrow.SetActive(showUp);
            LeftArrow.SetActive(showLeft);
            DownArrow.SetActive(showDown);

            bool allInvisible = !showRight && !showUp && !showLeft && !showDown;
            // The scale animation restarts only when arrows appear after all were hidden; changing
            // which arrows show keeps the current scale.
            if (_lastAllInvisible && !allInvisible)
            {
                _startScaleTime = Time.time;
            }
            _lastAllInvisible = allInvisible;
        }

        /// <summary>
        /// Returns 0 for right, 1 up, 2 down and 3 left, following the _arrows order from Awake. It
        /// returns -1 for null or for a collider on any other object.
        /// </summary>
        public int ApplyClick(Collider col)
        {
            if (col != null)
            {
                var clickedArrow = col.gameObject;
                for (int i = 0; i < _arrows.Length; ++i)
                {
                    if (_arrows[i] == clickedArrow)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public void Awake()
        {
            // This order sets the indices ApplyClick returns and matches _origPosition.
            _arrows = new [] { RightArrow, UpArrow, DownArrow, LeftArrow };
            _origPosition = new[] { RightArrow.transform.localPosition, UpArrow.transform.localPosition, DownArrow.transform.localPosition, LeftArrow.transform.localPosition };
            for (int i = 0; i < _arrows.Length; ++i)
            {
                _arrows[i].SetActive(false);
            }
        }

        public void Update()
        {
            Vector3 scale = Vector3.one;
            bool needUpdateScale = _startScaleTime > 0;
            if (needUpdateScale)
            {
                float scalePercent = (Time.time - _startScaleTime)/ ScaleDuration;
                // Lerp clamps, so scale grows linearly from 0 to 1: with ScaleDuration 0.5, 0.25 s
                // in gives scale 0.5.
                float srl = Mathf.Lerp(0, 1, scalePercent);
                scale = new Vector3(srl, srl, srl);
                // The last step has already written scale 1 before the animation stops, so arrows
                // end at full size.
                if (scalePercent >= 1)
                {
                    _startScaleTime = 0;
                }
            }

            // One offset is shared by all arrows; with the defaults it swings between -0.8 and 0.8
            // with a period of 2π seconds.
            float wiggle = Mathf.Sin(Time.time * Speed) * MaxWiggle;
            for (int i = 0; i < _arrows.Length; ++i)
            {
                Transform tr = _arrows[i].transform;
                Vector3 orig = _origPosition[i];
                // Shifting along the sign of each axis moves all arrows outward together and back.
                // A right arrow at x = 1 goes to 1.5 while a left arrow at x = -1 goes to -1.5 for
                // wiggle 0.5, and a zero axis stays put.
                if (orig.x > 0)
                {
                    orig.x += wiggle;
                }
                else
                if (orig.x < 0)
                {
                    orig.x -= wiggle;
                }
                if (orig.z > 0)
                {
                    orig.z += wiggle;
                }
                else
                if (orig.z < 0)
                {
                    orig.z -= wiggle;
                }
                tr.localPosition = orig;
                if (needUpdateScale)
                {
                    tr.localScale = scale;
                }
            }
        }
    }
}
