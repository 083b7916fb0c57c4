/*
 * Drives the visuals of a rotating rocket launcher. ShowFlash hides the rocket just fired,
 * advances _current and kicks the holder back. After the last rocket it starts a reload, in which
 * Update turns the holder one step at a time and re-shows one rocket per step. Recoil and reload
 * are both timed interpolations whose stop times are zero when idle. GetBulletWorldPosition
 * reports the rocket at _current, the index that ShowFlash advances.
 */
using UnityEngine;
using BelriNex.Model.Battle;
using Unity.Utils;
using static Unity.Utils.PoolManager;

namespace BelriNex.Unity.Game.Components
{
	public class TurretAirShooterUnity : ShoterUnityBase
	{
		public Transform Holder;
		public GameObject[] Rockets;

		public float ReloadTime = 0.4f;
		public float ImpactTime = 0.2f;
		public float ImpactDistance = 0.07f;


		private int _current;
		private int _reloadedCount;
		private int _rocketsCount;
		private int _angleBetweenRockets;

		private float _stopReloadTime;
		private float _startReloadTime;

		private float _stopImpactTime;
		private float _startImpactTime;


		private Quaternion _startRotation;
		private Quaternion _nextRotation;
		private Vector3 _impactPosition;
		private Vector3 _holderDefaultPosition;

		public void Start()
		{
			_rocketsCount = Rockets.Length;
			// Integer share of the circle per rocket: 4 rockets give 90 degrees.
			_angleBetweenRockets = 360 / _rocketsCount;
			if (Holder == null)
				Holder = transform;

			_holderDefaultPosition = Holder.localPosition;
			// The recoil pose is ImpactDistance along the holder's local z from its resting
			// position.
			_impactPosition = _holderDefaultPosition + new Vector3(0f, 0f, ImpactDistance);
		}

		public override void GotoNextTarget(LiveBattleObject target = null)
		{
		}

		public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate)
		{
			var trans = Rockets[_current].transform;
			pos = trans.position; 
			rotate = trans.rotation;
		}

		public override float ShowFlash(LiveBattleObject target = null)
		{
			Rockets[_current].SetActive(false);
			// Firing the last rocket resets the counter and schedules the first reload step.
			if (_current == _rocketsCount - 1)
			{
				_reloadedCount = 0;
				ReloadNext();
			}

			_current = (_current + 1) % Rockets.Length;
			StartImpact();
			return 0f;
		}

		public void Update()
		{
			if (_stopReloadTime > 0)
			{
				if(_stopReloadTime <= Time.time)
				{
					Holder.localRotation = _nextRotation;
					// Rockets reappear from the highest index down: with 4 rockets, indices 3, 2,
					// 1, 0.
					Rockets[_rocketsCount - ++_reloadedCount].SetActive(true);
					if (_reloadedCount >= _rocketsCount)
					{
						_reloadedCount = 0;
						_stopReloadTime = 0f;
					}
					else
					{
						ReloadNext();
					}
				}
				else
				{
					// Quaternion.Lerp clamps the fraction, so the holder stays at _startRotation
					// during the ImpactTime delay before the first step.
					Holder.localRotation = Quaternion.Lerp(_startRotation, _nextRotation, (Time.time - _startReloadTime)/(_stopReloadTime - _startReloadTime));
				}
			}

			if (_stopImpactTime > 0)
			{
				if (_stopImpactTime <= Time.time)
				{
					Holder.localPosition = _holderDefaultPosition;
					_stopImpactTime = 0f;
				}
				else
				{
					Holder.localPosition = Vector3.Lerp(_impactPosition, _holderDefaultPosition, (Time.time - _startImpactTime) / (_stopImpactTime - _startImpactTime));
				}
			}
		}

		void StartImpact()
		{
			Holder.transform.localPosition = _impactPosition;
			_startImpactTime = Time.time;
			_stopImpactTime = _startImpactTime + ImpactTime;
		}

		private void ReloadNext()
		{
			// The first step waits ImpactTime so the recoil can finish before the holder turns.
			// Each step lasts ReloadTime divided among the rockets, which is 0.1 s with the
			// defaults and 4 rockets.
			_startReloadTime = Time.time + (_reloadedCount == 0 ? ImpactTime : 0);
			_stopReloadTime = _startReloadTime + ReloadTime / _rocketsCount;
			// Sets the step's angles around Vector3.back: with 4 rockets, step 0 turns from 0 to
			// 90 degrees.
			_startRotation = Quaternion.AngleAxis(_reloadedCount * _angleBetweenRockets, Vector3.back);
			_nextRotation = Quaternion.AngleAxis((_reloadedCount + 1) * _angleBetweenRockets, Vector3.back);
		}
	}
}
