using UnityEngine;

namespace Unity.Utils.UiGraphics
{
	/// <summary>Rotated sunlights panel.</summary>
	public class RotatedSunlightsGraphics : SunlightsGraphics
	{
		public float SpeedRpm; // rotation speed in rotation per minute
		private float _angleOffset;

		#region MonoBehaviour

		private const float Pi2 = (float) (2 * Mathf.PI);

		public void Update()
		{
			float dt = Time.deltaTime;
			// Capping a frame's step at 0.04 s stops a long pause from making the rays jump.
			if (dt > 0.04f)
			{
				dt = 0.04f; // to prevent cool visual artifacts after pause
			}
			// Turns by SpeedRpm*6 degrees per second, e.g. SpeedRpm 1 and dt 0.02 add 0.12
			// degrees.
			_angleOffset += dt * SpeedRpm * 360 / 60 * Mathf.Deg2Rad;
			if (_angleOffset > Pi2)
			{
				_angleOffset -= Pi2;
			}
			// Rebuilds the mesh every frame so the rays follow the new offset.
			SetVerticesDirty();
		}

		protected override float AngleOffset
		{
			get { return _angleOffset; }
		}

		#endregion
	}
}
