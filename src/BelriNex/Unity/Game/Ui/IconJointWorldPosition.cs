/*
 * Each frame, places an icon at the screen point of a 3D world position. It hides the icon when it
 * is disabled or when the point is behind the camera, and can scale it by distance. Subclasses set
 * Enabled, WorldPosition and the scaler.
 */
using Unity.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace BelriNex.Unity.Game.Ui {
	public class IconJointWorldPosition : MonoBehaviour {
		public GameObject VisibleContent;

		protected UiJointTransformComponent.ScaleByDistance ScaleIconByDistance;

		protected bool Enabled;
		protected Vector3 WorldPosition;

		/// <summary>
		/// false disables content of this UI object
		/// </summary>
		public bool Visible {
			get {
				return VisibleContent.activeSelf;
			}
			protected set {
				if (VisibleContent.activeSelf != value) {
					VisibleContent.SetActive(value);
				}
			}
		}

		private Transform _transform;
		private Camera _cam;

		private float _lastDistance;

		public virtual void Update() {
			if (!Enabled) {
				Visible = false;
				return;
			}

			if (_cam == null) {
				_cam = Camera.main;
			}
			if (_cam == null) {
				return;
			}

			if (_transform == null) {
				_transform = transform;
			}

			var v = _cam.WorldToScreenPoint(WorldPosition);
			if (v.z > 0f) {
				Visible = true;
				// z is the depth in front of the camera. The scale is recomputed only when z
				// changes by more than 0.01, and z is then set to zero so the icon sits at its
				// screen x and y.
				if (ScaleIconByDistance != null && System.Math.Abs(_lastDistance - v.z) > 0.01f) {
					var c = ScaleIconByDistance.CalcScale(_lastDistance = v.z);
					_transform.localScale = new Vector3(c, c, c);
				}
				v.z = 0f;
				_transform.position = v;
			}
			else {
				Visible = false;
			}
		}
	}

}
