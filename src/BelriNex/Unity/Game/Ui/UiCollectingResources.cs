/*
 * Plays a burst of resource icons flying to a target, then returns itself to its pool when the
 * last one lands. Run stores the target, count and callback and derives shared accelerations from
 * the target's distance. Prepare then schedules a random emission time for each slot. Update wakes
 * each slot once its time passes, instantiating the icon on first use and reusing it on later
 * runs, and steps it until it reports arrival. Each arrival hides the icon, lowers _activeCount
 * and fires the callback; at zero, Destroy hands the object back.
 */
using Unity.Utils;
using BelriNex.Model.Types;
using UnityEngine;
using System.Collections.Generic;
using Unity.Utils;
using static global::BelriNex.Unity.Game.Share;

namespace BelriNex.Unity.Game.Ui
{
	public class UiCollectingResources : MonoBehaviour, PoolManager.IEffectWithAutoReturn
	{
		public ResourceId ResourceId;
		public AudioSounds ResourceArrivedSound;

		[SerializeField]
		private float MinEmmissionDelay;
		[SerializeField]
		private float MaxEmmissionDelay = 0.6f;

		[SerializeField]
		private float MinStartSpeed = 100f;
		[SerializeField]
		private float MaxStartSpeed = 200f;

		[SerializeField]
		private float MinAngularSpeed = 100f;
		[SerializeField]
		private float MaxAngularSpeed = 360f;

		[SerializeField]
		private float MinAcceleration = -5f;
		[SerializeField]
		private float MaxAcceleration = 10f;

		[SerializeField]
		private float MinAngularAcceleration = 10f;
		[SerializeField]
		private float MaxAngularAcceleration = 110f;

		[SerializeField]
		private float MaxDistance = 300f;

		[SerializeField]
		private float EmissionIntRadius = 6f;
		[SerializeField]
		private float EmissionExtRadius = 20f;
		[SerializeField]
		private float SafeRadius = 5f;

		[SerializeField]
		private float MinSpeed = 100f;
		[SerializeField]
		private float MaxSpeed = 700f;

		[SerializeField]
		private float MinStartScale = 1.3f;
		[SerializeField]
		private float MaxStartScale = 0.4f;

		[SerializeField]
		private float MinScaleDistance = 10f;
		[SerializeField]
		private float MaxScaleDistance = 50f;

		[SerializeField]
		private float TargetScale = 1f;
		[SerializeField]
		private float ScaleSpeed = 1f;
		[SerializeField]
		private float ScaleAcceleration = 1f;

		private GameObject _resourcePrefab;

		private float _acceleration;
		private float _angularAcceleration;
		private float _startScale = 1f;
		private List<Particle> _particles;

		private List<float> _emissionTimes;
		private Vector2 _targetPosition;

		private int _activeCount;
		private int _count;
		private float _distance;
		private PoolManager _pool;

		private System.Action _onParticleArrived;

		/// <summary>
		/// Per-icon motion state. The icon homes in by turning its heading toward the target by at
		/// most AngularSpeed degrees per second, then glides in a straight timed line once inside
		/// SafeRadius.
		/// </summary>
		class Particle
		{
			public float Speed;
			public float Acceleration;
			public float AngularAcceleration;

			public Vector2 Velocity;

			public RectTransform Transform;
			public Vector2 StartPosition;
			public Vector2 TargetPosition;

			public float AngularSpeed;
			public float MinSpeed;

			public float MaxSpeed;
			public float SafeRadius;
			public float MinScale;

			public float MaxScale;

			public float ScaleSpeed;
			public float ScaleAcceleration;

			private float _scale;

			public Particle(RectTransform transform)
			{
				this.Transform = transform;
			}
			private bool _alive;
			public bool Alive
			{
				get { return _alive; }
				set {
					_alive = value;
					// Killing a particle also stops it, so the owner's Update skips it rather than
					// re-initialising it.
					if (!_alive) IsPlaying = false;
				}
			}
			public bool IsPlaying { get; set; }

			/// <summary>
			/// Returns false once the target is reached. Speed, ScaleSpeed and AngularSpeed grow by
			/// their accelerations once per call, not scaled by deltaTime, and only Speed is
			/// clamped.
			/// </summary>
			public bool Update(float deltaTime)
			{
				Speed += Acceleration;
				if (Speed <= MinSpeed) Speed = MinSpeed;
				else if (Speed >= MaxSpeed) Speed = MaxSpeed;

				ScaleSpeed += ScaleAcceleration; 

				AngularSpeed += AngularAcceleration;

				var direction = TargetPosition - Transform.anchoredPosition;

				var targetAngle = Mathf.Atan2(Velocity.y, Velocity.x) * Mathf.Rad2Deg;

				var goalAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

				// As AngularSpeed keeps growing each call, the allowed turn per frame widens, so
				// the icon's curve tightens toward the target.
				var angle = Mathf.MoveTowardsAngle(targetAngle, goalAngle, AngularSpeed * deltaTime);

				Velocity = Quaternion.Euler(0, 0, angle) * Vector3.right * Speed;

				_scale += ScaleSpeed * deltaTime;
				// MinScale is the starting scale and MaxScale the one to reach, whichever is
				// larger; the sign of ScaleSpeed tells which way to clamp.
				if ((ScaleSpeed < 0f && _scale <= MaxScale) || (ScaleSpeed >= 0f && _scale >= MaxScale)) _scale = MaxScale;
				UpdateScale();

				var magnitude = direction.sqrMagnitude;
				// On first entering SafeRadius, the rest of the path becomes a straight lerp timed
				// from the current speed; for example, 4 units left at speed 400 takes 0.01 s.
				if (!_ariving && magnitude <= (SafeRadius * SafeRadius))
				{
					_ariving = true;
					_arivingStartPosition = Transform.anchoredPosition;
					_arrivingStartTime = Time.time;
					_arrivingTimeSpan = direction.magnitude / Speed;
				}

				if (_ariving)
				{
					var arivingTime =  (Time.time - _arrivingStartTime) / _arrivingTimeSpan;
					Transform.anchoredPosition = Vector2.Lerp(_arivingStartPosition, TargetPosition, arivingTime);
					if (arivingTime >= 1f)
					{
						IsPlaying = false;
						return false;
					}
				}
				else
				{
					var frameDistance = Speed * deltaTime;
					// Snapping is only allowed when the heading is within 15 degrees of the target
					// direction, so an icon pointing away keeps turning instead of jumping.
					var needRotateToZero = Mathf.Abs(Mathf.DeltaAngle(targetAngle, goalAngle)) <= 15f;
					var frameMagnitude = frameDistance * frameDistance; 

					if (needRotateToZero && magnitude <= frameMagnitude)
					{
						Transform.anchoredPosition = TargetPosition;
						IsPlaying = false;
						return false;
					}
					else Transform.anchoredPosition += Velocity * deltaTime;
				}

				return true;
			}

			public void Start()
			{
				Transform.anchoredPosition = StartPosition;
				Transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward);
				Transform.gameObject.SetActive(true);
				_scale = MinScale;
				IsPlaying = true;
				// Clearing the glide flag makes a reused particle steer again instead of resuming
				// its old glide.
				_ariving = false;
			}

			private bool _ariving;
			private Vector2 _arivingStartPosition;
			private float _arrivingStartTime;
			private float _arrivingTimeSpan;

			public void UpdateScale()
			{
				var sc = Transform.localScale;
				sc.Set(_scale, _scale, 1f);
				Transform.localScale = sc;
			}
		}

		public void Awake()
		{
			// The prefab is chosen by the numeric value of ResourceId.
			_resourcePrefab = Share.PrefabLinks.UiLinks.GetPrefab("UiResource_" + (int)ResourceId);
		}

		public void Run(Vector2 targetPosition, float distance, int count, System.Action onEachParticleArrived = null)
		{
			_targetPosition = targetPosition;
			_onParticleArrived = onEachParticleArrived;
			_count = count;

			// t is the target's distance from this object's local origin as a fraction of
			// MaxDistance, and Mathf.Lerp clamps it to 0..1. With the defaults, a target 150 away
			// gives acceleration 2.5 and angular acceleration 60, and one 300 or more away gives
			// 10 and 10.
			var t = _targetPosition.magnitude / MaxDistance;
			_acceleration = Mathf.Lerp(MinAcceleration, MaxAcceleration, t);
			_angularAcceleration = Mathf.Lerp(MinAngularAcceleration, MaxAngularAcceleration, 1f - t);

			_distance = distance;

			Prepare();
		}

		public void Run(Vector2 targetPosition)
		{
			// Default burst: 17 icons at distance 0, which yields the start scale MinStartScale.
			Run(targetPosition, 0f, 17, null);
		}

		public bool IsPlaying { get { return _activeCount > 0; } }

		public void OnDisable()
		{
			// Disabling mid-run hides every created icon and returns the effect to the pool,
			// without firing the per-particle callback.
			if (_activeCount > 0)
			{
				if (_particles != null)
				{
					for (var i = 0; i < _particles.Count; i++)
					{
						var part = _particles[i];
						if (part == null) continue;
						part.Transform.gameObject.SetActive(false);
						part.Alive = false;
					}
				}
				_activeCount = 0;
				Destroy();
			}
		}

		public void Update()
		{
			// Reached once every icon has landed, or right after a Run with a count of zero.
			if (_activeCount <= 0)
			{
				Destroy();
				return;
			}

			var deltaTime = Time.deltaTime;

			var time = Time.time;

			for (int i = 0; i < _count; i++)
			{
				var emissionTime = _emissionTimes[i];
				if (emissionTime > time) continue;

				var part = _particles[i];
				if (part == null)
				{
					part = CreateParticle();
					_particles[i] = part;
					part.Alive = true;
				}

				if (!part.Alive) continue;

				// A slot that is alive but not playing was just created or reset by Prepare, so it
				// gets fresh random start values.
				if (!part.IsPlaying) InitParticle(part);

				if (part.IsPlaying && !part.Update(deltaTime))
				{
					part.Transform.gameObject.SetActive(false);
					part.Alive = false;
					_activeCount--;
					if (_onParticleArrived != null) _onParticleArrived();
				}
			}
		}

		private Particle CreateParticle()
		{
			var go = Instantiate(_resourcePrefab);
			go.transform.SetParent(this.transform, false);
			// worldPositionStays false keeps anchoredPosition in this object's space, the same
			// space as the target position.
			return new Particle(go.transform as RectTransform);
		}

		private void InitParticle(Particle p)
		{
			// The start point lies at a random angle and a radius between EmissionIntRadius and
			// EmissionExtRadius (6 to 20 by default). The initial heading is drawn separately.
			p.StartPosition = (Vector2)(Quaternion.Euler(0, 0, Random.Range(0f, 360f)) * Vector3.right * Random.Range(EmissionIntRadius, EmissionExtRadius));

			p.TargetPosition = _targetPosition;
			p.Speed = Random.Range(MinStartSpeed, MaxStartSpeed);
			p.MinSpeed = MinSpeed;
			p.MaxSpeed = MaxSpeed;
			p.SafeRadius = SafeRadius;
			p.Acceleration = _acceleration;
			p.AngularSpeed = Random.Range(MinAngularSpeed, MaxAngularSpeed);
			p.AngularAcceleration = _angularAcceleration;

			p.Velocity = (Vector2)(Quaternion.Euler(0, 0, Random.Range(0f, 360f)) * Vector3.right * p.Speed);

			p.MinScale = _startScale;
			p.MaxScale = TargetScale;
			// With the defaults, a short-distance run starts at scale 1.3, above TargetScale 1, so
			// it shrinks at speed -1.
			if (_startScale < TargetScale)
			{
				p.ScaleSpeed = ScaleSpeed;
				p.ScaleAcceleration = ScaleAcceleration;
			}
			else
			{
				p.ScaleSpeed = -ScaleSpeed;
				p.ScaleAcceleration = -ScaleAcceleration;
			}

			p.Start();
		}

		private void Prepare()
		{
			// The lists only grow; slots past _count keep their old icons, but every loop is
			// bounded by _count.
			if (_particles == null) _particles = new List<Particle>(_count);
			if (_emissionTimes == null) _emissionTimes = new List<float>(_count);

			while (_particles.Count < _count)
			{
				_particles.Add(null);
				_emissionTimes.Add(0f);
			}

			for (int i = 0; i < _count; i++)
			{
				var part = _particles[i];
				if (part != null)
				{
					part.IsPlaying = false;
					part.Alive = true;
				}
			}

			var time = Time.time;
			for (int i = 0; i < _count; i++)
			{
				// Each icon starts after its own random delay between MinEmmissionDelay and
				// MaxEmmissionDelay (0 to 0.6 s by default).
				_emissionTimes[i] = time + Random.Range(MinEmmissionDelay, MaxEmmissionDelay);
			}

			_startScale = CalcStartScale();

			_activeCount = _count;
		}

		private float CalcStartScale()
		{
			// The start scale eases from MinStartScale at MinScaleDistance to MaxStartScale at
			// MaxScaleDistance along a square root. With the defaults, distance 30 gives t 0.5,
			// sqrt 0.707 and scale about 0.66.
			var t = Mathf.Clamp01(Mathf.InverseLerp(MinScaleDistance, MaxScaleDistance, _distance));
			return Mathf.Lerp(MinStartScale, MaxStartScale, Mathf.Sqrt(t));
		}

		public void SetParentPool(PoolManager pool)
		{
			_pool = pool;
		}

		public void Destroy()
		{
			// The callback is dropped so a pooled instance cannot call back into an earlier
			// caller.
			_onParticleArrived = null;
			if (_pool != null) _pool.ReturnToPool(this.gameObject);
		}
	}
}
