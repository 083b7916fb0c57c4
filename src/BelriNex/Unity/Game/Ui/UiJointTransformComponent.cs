/*
 * Keeps a screen-space UI element pinned over a world point, which is either a followed transform
 * plus GlobalOffsetPosition or a fixed WorldPosition. Each Update projects the point through the
 * main camera captured at construction. The element is hidden when the point is behind the camera
 * or deeper than MaxVisibleDistance, and otherwise moved and rescaled by depth through
 * ScaleByDistance. LastDistanceFromCamera keeps the last depth used and is the value the resorter
 * orders by.
 */
using System;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
	public class UiJointTransformComponent : IUpdatableComponent
	{
		public float MaxVisibleDistance = float.MaxValue;

		public ScaleByDistance ScaleIconByDistance
		{
			get { return _scaleIconByDistance; }
			// Resetting the stored depth makes the next Update recompute the scale with the new
			// curve.
			set { _scaleIconByDistance = value; LastDistanceFromCamera = 0; }
		}
		public float OffsetFromCamera = 0.6f;

		public bool Enabled = true;

		private bool _visible = true;
		public bool Visible
		{
			get { return _visible; }
			private set
			{
				// Only a real change toggles the GameObject, so SetActive is not called every
				// frame.
				if (value != _visible)
				{
					_visible = value;
					if (UiComponent != null)
						UiComponent.gameObject.SetActive(value);
				}
			}
		}

		public RectTransform UiComponent { get; protected set; }

		/// <summary>
		/// Shared by every instance unless it is replaced: scale 1.1 at depth 10 or less, and 0.55
		/// at depth 40 or more.
		/// </summary>
		public static ScaleByDistance DefaultScaleIconByDistance = new ScaleByDistance()
		{
			MinDistance = 10,
			ScaleOnMinDistance = 1.1f,
			MaxDistance = 40f,
			ScaleOnMaxDistance = 0.55f,
		};
		private ScaleByDistance _scaleIconByDistance = DefaultScaleIconByDistance;

		public float LastDistanceFromCamera { get; private set; }

		private readonly Camera _cam;

		public sealed class ScaleByDistance
		{
			public float MinDistance;
			public float MaxDistance;

			public float ScaleOnMinDistance = 1f;
			public float ScaleOnMaxDistance = 1f;

			public float CalcScale(float distance)
			{
				var t = Mathf.Clamp01(Mathf.InverseLerp(MinDistance, MaxDistance, distance));
				// Square-root easing drops the scale fastest near MinDistance. With the defaults,
				// depth 25 gives t 0.5, sqrt 0.707 and scale about 0.71.
				return Mathf.Lerp(ScaleOnMinDistance, ScaleOnMaxDistance, Mathf.Sqrt(t));
			}
		}

		protected Transform OwnerTransform;
		protected Vector3 WorldPosition;
		protected Vector3 GlobalOffsetPosition;

		public UiJointTransformComponent(Transform ownerTransform, RectTransform uiComponent, Vector3 globalOffsetPosition) : this(uiComponent)
		{
			OwnerTransform = ownerTransform;
			GlobalOffsetPosition = globalOffsetPosition;
			if (ownerTransform == null) Enabled = false;
		}

		public UiJointTransformComponent(Vector3 worldPosition, RectTransform uiComponent)
			: this(uiComponent)
		{
			WorldPosition = worldPosition;
		}

		private UiJointTransformComponent(RectTransform uiComponent)
		{
			UiComponent = uiComponent;

			_cam = Camera.main;
			if (uiComponent != null)
			{
				// Seeding _visible with the current active state lets the Visible = false below
				// deactivate an element that is active, so it stays hidden until its first
				// on-screen Update.
				_visible = uiComponent.gameObject.activeSelf;
				this.Visible = false;
			}
			else this.Enabled = false;
		}

		public virtual void Update()
		{
			if (!Enabled || _cam == null)
			{
				Visible = false;
				return;
			}

			var pos = ((OwnerTransform != null) ? OwnerTransform.position : WorldPosition) + GlobalOffsetPosition;

			if (OffsetFromCamera != 0f)
			{
				// Nudges the point OffsetFromCamera units horizontally along the camera's view. A
				// camera looking straight down gives a zero vector, so there is no nudge.
				var dir = _cam.transform.forward;
				dir.y = 0;
				dir = dir.normalized * OffsetFromCamera;
				pos.x += dir.x;
				pos.z += dir.z;
			}

			var pointOnScreen = _cam.WorldToScreenPoint(pos);

			// The z of WorldToScreenPoint is the depth in world units in front of the camera, so 0
			// or less means the point is behind it.
			if (pointOnScreen.z > 0f && pointOnScreen.z < MaxVisibleDistance)
			{
				Visible = true;
				// The scale is recomputed only when the depth changes by more than 0.01.
				if (Math.Abs(LastDistanceFromCamera - pointOnScreen.z) > 0.01f && _scaleIconByDistance != null)
				{
					LastDistanceFromCamera = pointOnScreen.z;
					var s = _scaleIconByDistance.CalcScale(LastDistanceFromCamera);
					UiComponent.localScale = new Vector3(s, s, s);
				}
				pointOnScreen.z = 0;
				// The position is written only when it moved more than about 0.03 units (0.001
				// squared).
				if ((UiComponent.position - pointOnScreen).sqrMagnitude > 0.001f)
				{
					UiComponent.position = pointOnScreen;
				}
			}
			else
			{
				Visible = false;
			}
		}
	}
}
