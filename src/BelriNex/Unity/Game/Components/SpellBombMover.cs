/*
 * Animates a spell's bombs. On the first Update after enabling, it spawns Count rockets from the
 * battle pool, or with Instantiate when there is none. Each rocket flies from a point on the
 * camera's top frustum plane down to a landing point scattered around this object, and is replaced
 * by an explosion when it arrives. Update moves the rockets by Lerp; once none remain, or the
 * component is disabled, StopAnim releases them and sets RemoveDone. DoPreRenderEffects reserves
 * pool capacity ahead of time.
 */
using System;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
	public class SpellBombMover : MonoBehaviour, IRemovableModel, Battle.IBattlePrerender {
		public int Count = 1;
		public GameObject RocketPrefab;
		public GameObject ExplosionPrefab;
		public bool VerticalBomb;
		public float DurationFly = 1;

		/// <summary>
		/// Null means the animation has not started; null or empty in Update ends it.
		/// </summary>
		private System.Collections.Generic.List<MoveData> _rockets;

		private class MoveData {
			public GameObject Rocket;
			public Vector3 StartPos;
			public Vector3 EndPos;
			public float StartTime;
			public float Duration;
		}

		public bool RemoveDone { get; private set; }

		public void DoRemove() {
		}

		public void DoPreRenderEffects(int count) {
			if (Share.Pools == null || Share.Pools.BattlePool == null)
				return;
			if (RocketPrefab != null)
				Share.Pools.BattlePool.SetPoolMinCount(RocketPrefab, Count);
			if (ExplosionPrefab != null)
				Share.Pools.BattlePool.SetPoolMinCount(ExplosionPrefab, Count);
		}

		public void OnDisable() {
			StopAnim();
		}

		public void OnEnable() {
			RemoveDone = false;
		}

		public void Update() {
			// RemoveDone blocks a restart after the animation finishes until OnEnable clears it.
			if (_rockets == null && !RemoveDone) {
				StartAnim();
			}
			if (_rockets == null || _rockets.Count == 0) {
				StopAnim();
				return;
			}
			var i = _rockets.Count;
			// Walks backwards so RemoveAt keeps the remaining indices valid.
			while (i-- > 0) {
				var rocket = _rockets[i];
				var percent = (Time.time - rocket.StartTime)/rocket.Duration;
				if (percent >= 1) {
					_rockets.RemoveAt(i);
					DestroyObject(rocket.Rocket);
					if (ExplosionPrefab != null) {
						var eff = CreateObject(ExplosionPrefab);
						eff.transform.position = rocket.EndPos;
					}
				} else {
					// Rockets that start late stay hidden at their start point until their own
					// start time.
					if (percent < 0) {
						percent = 0;
						if (rocket.Rocket.activeSelf)
							rocket.Rocket.SetActive(false);
					} else if (!rocket.Rocket.activeSelf) {
						rocket.Rocket.SetActive(true);
					}
					rocket.Rocket.transform.position = Vector3.Lerp(rocket.StartPos, rocket.EndPos, percent);
				}
			}
		}

		private float GetRadius() {
			var radiusScaler = GetComponent<DamageRadiusScaleMesh>();
			return radiusScaler == null ? 0 : radiusScaler.RadiusOuter;
		}

		private void StartAnim() {
			RemoveDone = false;
			if (_rockets != null)
				StopAnim();

			_rockets = new System.Collections.Generic.List<MoveData>(Count);

			var camera = Camera.main;
			if (camera != null && RocketPrefab != null) {
				var pos = transform.position;
				var planes = GeometryUtility.CalculateFrustumPlanes(camera);
				var cam = planes[3];

				// A single rocket has no spread and lands at the center.
				var maxDist = Count <= 1 ? 0 : GetRadius();
				for (var i = 0; i < Count; i++) {
					// Spreads percent evenly from 0 to 1; with Count 3 it is 0, 0.5 and 1.
					var percent = Count == 1
						? 1
						: ((float) i) / (Count - 1);
					var dist = pos;
					// Even indices land on the camera's right and odd indices on its left.
					var side = i % 2 != 0 ? -1 : 1;
					if (i > 0) {
						// метки падения разболтанно к центру заклинания (кроме первой ракеты)
						var f = UnityEngine.Random.insideUnitCircle;
						// The offset grows with percent, so later rockets land farther from the
						// center, up to the outer radius.
						var offs = new Vector3(Mathf.Abs(f.x) * side, 0, f.y)*maxDist * percent;
						offs = camera.transform.InverseTransformDirection(offs);
						offs.x = Mathf.Abs(offs.x) * side;
						dist += camera.transform.TransformDirection(offs);
					}

					var camDistOffs = 0F;
					var camSideOffs = 0F;
					if (i > 0 && !VerticalBomb) {
						camDistOffs = UnityEngine.Random.Range(5F, 8F);
						camSideOffs = 5*percent*side;
					}
					// Shorter flights start later so that every rocket lands at Time.time +
					// DurationFly; with DurationFly 1 and percent 0, the flight lasts 0.7 s and
					// starts 0.3 s late.
					var durFly = DurationFly * (0.7F + 0.3F*percent);
					var start = Time.time + DurationFly - durFly;
					
					var startPos = GetPositionFromBacksideCamera(camera, dist, cam, camDistOffs, camSideOffs);
					var rocket = CreateObject(RocketPrefab);
					var renderer = rocket.GetComponentInChildren<MeshRenderer>();
					if (renderer != null) {
						var prevY = startPos.y;
						// Lifts the start point by the mesh's bounding extent.
						startPos.y = prevY + renderer.bounds.extents.magnitude;
					}
					rocket.transform.rotation = Quaternion.LookRotation(dist - startPos);
					_rockets.Add(new MoveData {Rocket = rocket, EndPos = dist, StartPos = startPos, Duration = durFly, StartTime = start});
				}
			}
		}

		private void StopAnim() {
			RemoveDone = true;
			if (_rockets != null) {
				foreach (var rocket in _rockets)
					DestroyObject(rocket.Rocket);
				_rockets = null;
			}
		}

		private static GameObject CreateObject(GameObject prefab) {
			if (Share.Pools != null && Share.Pools.BattlePool != null)
				return Share.Pools.BattlePool.GetFromPool(prefab);
			return Instantiate(prefab);
		}

		private static void DestroyObject(GameObject obj) {
			if (Share.Pools != null && Share.Pools.BattlePool != null) {
				Share.Pools.BattlePool.ReturnToPool(obj, reparentToPool: false);
			} else {
				Destroy(obj);
			}
		}

		/// <summary>
		/// Lifts destPosition straight up onto the camera's top frustum plane (planes[3]), or to
		/// camera height when the ray misses. Before that it can pull the point horizontally to
		/// distFromCamera from the camera, which happens only when the point is farther away or the
		/// distance is negative; afterwards it can shift the point along the camera's X axis.
		/// </summary>
		private static Vector3 GetPositionFromBacksideCamera(Camera cam, Vector3 destPosition, Plane topCameraPlane, float distFromCamera = 0f, float moveLeftRightFromCamera = 0f) {
			var res = destPosition;
			if (Math.Abs(distFromCamera) > 0.0001f) {
				// set the distance from destPosition to camera by XZ plane (ignore y axis)
				var camPos = cam.transform.position;
				var dir = res - camPos;
				dir.y = 0; // ignore y axis pls
				if (distFromCamera < 0 || dir.sqrMagnitude > distFromCamera*distFromCamera) {
					res = camPos + dir.normalized*distFromCamera; // set distance
					res.y = destPosition.y; // and restore the destPosition height
				}
			}
			// Vertical ray from dest position up to top of camera
			var ray = new Ray(res, Vector3.up);
			float p;
			if (topCameraPlane.Raycast(ray, out p)) {
				res = ray.GetPoint(p);
			} else {
				res.y = cam.transform.position.y;
			}
			if (Math.Abs(moveLeftRightFromCamera) > 0.0001f) {
				// Move left-right (camera side) from camera position (after distFromCamera changes)
				var sideDelta = cam.transform.TransformDirection(new Vector3(moveLeftRightFromCamera, 0, 0));
				res += sideDelta;
			}
			return res;
		}
	}
}
