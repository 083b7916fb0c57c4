/*
 * Plays a short uniform scale bounce on a set of renderers when selection goes from None to Ok.
 * The static DoScaleUp does the per-frame math and is also called from BuildingHighlight.
 */
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class BuildingScaleUp : MonoBehaviour, IBuildingHighlight
	{
		public const float ScaleDuration = 0.2f;
		public const float ScaleValue = 1.080f;

		[Header("Кто подпрыгиывет")]
		public MeshRenderer[] ApplyTo;

		private SelectionState _state;

		private float _scaleAnimStartTime;

		public SelectionState State
		{
			get { return _state; }
			set
			{
				if (value != _state)
				{
					if (_state == SelectionState.None && value == SelectionState.Ok)
					{
						DoAnimScale();
					}

					_state = value;
				}
			}
		}

		/// <summary>
		/// Sets each renderer's localScale to 1 + 0.08 * sin(progress * PI), where progress =
		/// elapsed / 0.2, so the scale peaks at 1.08 after 0.1 s and returns to 1. Any existing
		/// localScale is overwritten. When the bounce is done it writes scale 1 and returns false.
		/// </summary>
		public static bool DoScaleUp(float scaleAnimStartTime, MeshRenderer[] applyTo)
		{
			bool animate;
			float progress = (Time.time - scaleAnimStartTime) / ScaleDuration;
			float scale;

			if (progress >= 1.0f)
			{
				animate = false;
				scale = 1;
			}
			else
			{
				animate = true;
				scale = 1 + (ScaleValue - 1) * Mathf.Sin(progress * Mathf.PI);
			}

			Vector3 v = new Vector3(scale, scale, scale);

			foreach (var mesh in applyTo)
			{
				if (mesh != null)
				{
					mesh.transform.localScale = v;
				}
			}

			return animate;
		}

		public void Update()
		{
			// A start time of 0 means the bounce is idle.
			if (_scaleAnimStartTime > 0)
			{
				if (!DoScaleUp(_scaleAnimStartTime, ApplyTo))
				{
					_scaleAnimStartTime = 0;
				}
			}
		}

		private void DoAnimScale()
		{
			_scaleAnimStartTime = Time.time;

			// ApplyTo gets its default here, before the next Update uses it.
			if (ApplyTo == null || ApplyTo.Length == 0)
			{
				ApplyTo = new[] { GetComponent<MeshRenderer>() };
			}
		}
	}
}
