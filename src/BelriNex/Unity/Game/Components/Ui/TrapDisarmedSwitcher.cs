/*
 * Switches a trap model between ready and disarmed visuals and manages a disarmed particle effect.
 * UpdateEnvironment reads the Disarmed flag from the trap building and calls Switch. Switch swaps
 * which container is active and creates the effect on the first disarm, reusing it afterwards.
 * While the trap is disarmed, Update stops the effect whenever the object moves and plays it again
 * after PauseDisarmedEffectWhenMoved seconds without movement.
 */
using Common.Geometry;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class TrapDisarmedSwitcher : MonoBehaviour, IBuildingEnvironment
	{
		public GameObject ReadyContainer;
		public GameObject DisarmedContainer;
		public GameObject DisarmedEffectPrefab;

		private ParticleSystemWaitDone _disarmedEffectController;
		private Transform _transform;
		private bool _lastDisarmed;
		private Vector3 _lastPos;
		private float _waitPlayDisarmedEffect;

		public float PauseDisarmedEffectWhenMoved = 2.5f;

		public void Switch(bool normal)
		{
			// Recorded for Update, which acts only while disarmed, and OnDisable, which acts only
			// while ready.
			_lastDisarmed = !normal;
			if (ReadyContainer != null && ReadyContainer.activeSelf != normal)
				ReadyContainer.SetActive(normal);
			if (DisarmedContainer != null && DisarmedContainer.activeSelf == normal)
				DisarmedContainer.SetActive(!normal);
			if (DisarmedEffectPrefab != null)
			{
				if (normal)
				{
					if (_disarmedEffectController != null)
						_disarmedEffectController.SetActive(false);
				}
				else
				{
					if (_disarmedEffectController == null)
						_disarmedEffectController = CreateDisarmedEffect(DisarmedEffectPrefab);
					else
						_disarmedEffectController.SetActive(true);
				}
			}
		}

		public void UpdateEnvironment(ICityObject building, NeighborsController2 controller = null)
		{
			// Objects that are not trap buildings leave the visuals unchanged.
			var trapBuilding = MovingObjectUtils.OriginalObject(building) as TrapBuilding;
			if (trapBuilding != null)
				Switch(!trapBuilding.Disarmed);
		}

		public void Start()
		{
			_transform = transform;
			_lastPos = _transform.position;
		}

		public void Update()
		{
			if (!_lastDisarmed || _disarmedEffectController == null)
				return;
			// Each frame with movement restarts the wait: a move at time 10 schedules play at
			// 12.5, and a later move pushes it back; 0 means nothing is pending.
			if (_lastPos != _transform.position)
			{
				_lastPos = _transform.position;
				_disarmedEffectController.Stop();
				_waitPlayDisarmedEffect = Time.time + PauseDisarmedEffectWhenMoved;
			}
			else if (_waitPlayDisarmedEffect > 0f && _waitPlayDisarmedEffect <= Time.time)
			{
				_waitPlayDisarmedEffect = 0f;
				_disarmedEffectController.Play();
			}
		}

		public void OnDisable()
		{
			// The effect is destroyed on disable only when the trap is ready; a disarmed trap
			// keeps its effect.
			if (!_lastDisarmed && _disarmedEffectController != null)
			{
				_disarmedEffectController.Destroy();
				_disarmedEffectController = null;
			}
		}

		private ParticleSystemWaitDone CreateDisarmedEffect(GameObject disarmedEffectPrefab)
		{
			var newEffect = Instantiate(disarmedEffectPrefab);
			// Parented under DisarmedContainer when there is one, so it hides along with that
			// container; otherwise under this object.
			newEffect.transform.SetParent(DisarmedContainer != null ? DisarmedContainer.transform : transform, false);
			newEffect.transform.localPosition = Vector3.zero;
			return new ParticleSystemWaitDone(newEffect, true);
		}
	}
}
