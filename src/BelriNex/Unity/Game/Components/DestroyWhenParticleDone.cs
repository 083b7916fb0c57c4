/*
 * Destroys the object once its particles finish. After enable it waits the minimum particle life
 * plus 0.1 s, then polls CheckAlive every 0.3 s. Disabling after the first Update also destroys
 * it, and subclasses can change what destroying means.
 */
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components
{
	public class DestroyWhenParticleDone : MonoBehaviour
	{
		protected ParticleSystemWaitDone ParticlesWait;

		public float MinLifeDuration => ParticlesWait != null ? ParticlesWait.MinLifeDuration : -1;
		private float _waitTime;
		private bool _destroying;
		private bool _started;

		/// <summary>
		/// The flag makes repeated calls run DoDestroy only once until OnDisable or OnEnable resets
		/// it.
		/// </summary>
		public void Destroy()
		{
			if (_destroying)
			{
				return;
			}

			_destroying = true;
			DoDestroy();
		}

		public void Start()
		{
			if (ParticlesWait == null)
			{
				ParticlesWait = new ParticleSystemWaitDone(gameObject, false);
			}

			OnEnable();
		}

		public void OnDisable()
		{
			// Only an object that has run Update at least once is destroyed on disable; the flags
			// are then reset so a re-enable starts a new wait.
			if (!_destroying && _started)
			{
				Destroy();
			}

			_destroying = false;
			_started = false;
		}

		public void OnEnable()
		{
			if (ParticlesWait != null)
			{
				// Stays unset until Start has created ParticlesWait, which is why Start calls this
				// itself.
				_waitTime = Time.time + ParticlesWait.MinLifeDuration + .1f;
				_destroying = false;
				_started = false;
			}
		}

		public void Update()
		{
			_started = true;
			if (_waitTime > Time.time)
			{
				return;
			}

			if (ParticlesWait.CheckAlive())
			{
				_waitTime = Time.time + .3f;
			}
			else
			{
				Destroy();
			}
		}

		protected virtual void DoDestroy()
		{
			Object.Destroy(gameObject);
		}
	}
}
