/*
 * Places four arrows on the edges of a selected footprint and moves them along their outward
 * directions. UpdatePosition stores an offset and a unit direction for each arrow. Update turns
 * those pairs into local positions each frame, first through an optional one-off pull-in and then
 * through a repeating small bounce.
 */
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class SelectedBuildingArrowAnimator : MonoBehaviour
	{
		public float FirstAnimDuration = 0.5f;			// Seconds
		public float FirstAnimDeltaPos = 0.5f;
		public float SmallAnimPeriod = 1.0f;			// seconds
		public float SmallAnimDuration = 0.3f;			// seconds
		public float SmallAnimDeltaPos = 0.1f;			// World space units

		public GameObject LeftArrow;
		public GameObject RightArrow;
		public GameObject ForwardArrow;
		public GameObject BackArrow;

		private bool _disabled;
		public bool Disabled
		{
			get
			{
				return _disabled;
			}
			set
			{
				// The arrows are toggled only when the value changes, so their starting active
				// state stays as set until Disabled first becomes true.
				if (_disabled != value)
				{
					_disabled = value;

					LeftArrow.SetActive(!value);
					ForwardArrow.SetActive(!value);
					RightArrow.SetActive(!value);
					BackArrow.SetActive(!value);
				}
			}
		}

		// Arrows in style: {{shiftVector0, directionVector0}, ..., {shiftVector3, directionVector3}}
		private Vector3[] _arrowsAnimation;

		// Initial arrow shift anim
		private float _arrowsAnimationBigStartTime;

		// Small Arrows animation
		private float _arrowsAnimationSmallTime;

		// Arrows to animate
		private GameObject[] _arrows;

		public void UpdatePosition(Vector3 center, Vector3 min, Vector3 max, bool startFirstAnimation)
		{
			// Update does nothing until this setup has run, and the Left, Right, Back, Forward
			// order of _arrows matches the loop index below.
			if (_arrowsAnimation == null)
			{
				_arrowsAnimation = new Vector3[8];
				_arrows = new GameObject[] {LeftArrow, RightArrow, BackArrow, ForwardArrow};
			}


			transform.position = center;
			// Zero means no first animation is running, since Update only tests for a positive
			// start time.
			_arrowsAnimationBigStartTime = startFirstAnimation ? Time.time : 0;

			for (var i = 0; i < 4; ++i)
			{
				float x, z;
				// Arrows 0 and 1 sit on the min and max X edges, and arrows 2 and 3 on the min and
				// max Z edges; with center (5,0,5) and min.x 3, arrow 0 gets offset (-2,0,0) and
				// direction (-1,0,0).
				if (i < 2)
				{
					x = i == 0 ? min.x : max.x;
					z = center.z;
				}
				else
				{
					x = center.x;
					z = i == 2 ? min.z : max.z;
				}

				var fPos = new Vector3(x, 0, z);
				var dirVec = fPos - center;
				var ndirVec = dirVec.normalized;

				ref var ref0 = ref _arrowsAnimation[i*2];
				ref0 = dirVec;
				_arrowsAnimation[i*2 + 1] = ndirVec;
			}
		}

		public void Update()
		{
			if (Disabled || _arrows == null)
			{
				return;
			}

			float phase;
			if (_arrowsAnimationBigStartTime > 0)
			{
				phase = (Time.time - _arrowsAnimationBigStartTime)/FirstAnimDuration;
				if (phase >= 1)
				{
					phase = 0;
					_arrowsAnimationBigStartTime = 0;
					// Backdating by SmallAnimDuration makes the small phase start clamped at 1,
					// where the sine is zero, so the arrows rest for SmallAnimPeriod minus
					// SmallAnimDuration (0.7 s with the defaults) before the first bounce.
					_arrowsAnimationSmallTime = Time.time - SmallAnimDuration;
				}
				else
				{
					// The offset is the eased value minus one, so the arrow sits inward along its
					// direction while the ease is below 1 and reaches its base spot when the ease
					// returns 1.
					phase = (phase.EaseOutBack() - 1)*FirstAnimDeltaPos;
				}
			}
			else
			{
				// small animation
				phase = Mathf.Clamp01((Time.time - _arrowsAnimationSmallTime)%SmallAnimPeriod/SmallAnimDuration);
				// Only the first SmallAnimDuration of each period moves the arrow, out to
				// SmallAnimDeltaPos and back; for the rest of the period the phase clamps to 1 and
				// the offset stays near zero.
				phase = Mathf.Sin(phase*Mathf.PI)*SmallAnimDeltaPos;
			}

			for (var i = 0; i < _arrows.Length; i++)
			{
				var fPos = _arrowsAnimation[i*2];
				var dirVec = _arrowsAnimation[i*2 + 1];

				_arrows[i].transform.localPosition = fPos + dirVec*phase;
			}
		}
	}
}
