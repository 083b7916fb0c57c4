/*
 * Toggles up to six assigned GameObjects and an array group on and off through public
 * parameterless methods that an Animator's animation events can call. Each numbered slot has an
 * immediate Enable/Disable pair and a timed pair. A timed call flips the target and records when
 * to flip it back, and Update applies that flip-back once Time.time reaches the recorded end time.
 * Timed calls are also gated by CanPlayEvent, which can share one rate limiter across every
 * instance using the same MassEventsId.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	[RequireComponent(typeof(Animator))]
	public class AnimationEventEnableDisable : MonoBehaviour
	{
		public GameObject Target1;

		public GameObject Target2;

		public GameObject Target3;

		public GameObject Target4;

		public GameObject Target5;

		public GameObject Target6;

		public GameObject[] TargetGroup;
		
		/// <summary>
		/// Seconds that a timed call on the matching slot holds its target in the flipped state
		/// before Update restores it.
		/// </summary>
		public float Duration1 = 1f;

		public float Duration2 = 1f;

		public float Duration3 = 1f;

		public float Duration4 = 1f;

		public float Duration5 = 1f;

		public float Duration6 = 1f;
		
		[Header("Ограничение кол-ва одновременных эффектов")]

		public string MassEventsId;

		/// <summary>
		/// These three values only take effect from the instance that first creates the NearbyCheck
		/// for its MassEventsId. Later instances with the same id reuse that checker unchanged.
		/// </summary>
		public float LocalDistance = 1f;

		public float LocalPause = 0.2f;

		public float GlobalPause;

		/// <summary>
		/// Static, so it is shared by every instance of this component and keyed only by
		/// MassEventsId.
		/// </summary>
		private static readonly Dictionary<string, global::Unity.GameEngine.NearbyCheck> NearbyEvents = new Dictionary<string, global::Unity.GameEngine.NearbyCheck>();

		/// <summary>
		/// Time.time at which Update restores the slot. Zero means no restore is pending.
		/// </summary>
		private float _endTime1;

		private float _endTime2;

		private float _endTime3;

		private float _endTime4;

		private float _endTime5;

		private float _endTime6;

		/// <summary>
		/// State that Update applies at the end time, which is the opposite of what the timed call
		/// set.
		/// </summary>
		private bool _enable1;

		private bool _enable2;

		private bool _enable3;

		private bool _enable4;

		private bool _enable5;

		private bool _enable6;

		private bool CanPlayEvent
		{
			get
			{
				if (!gameObject.activeSelf)
				{
					return false;
				}
				if (string.IsNullOrEmpty(MassEventsId))
				{
					return true;
				}
				// Created lazily, with this instance's settings, on the first use of the id.
				if (!NearbyEvents.TryGetValue(MassEventsId, out var value))
				{
					value = new global::Unity.GameEngine.NearbyCheck(LocalDistance, LocalPause, GlobalPause);
					NearbyEvents[MassEventsId] = value;
				}
				return value.CanPlayEvent(base.transform.position);
			}
		}

		/// <summary>
		/// Target1 must be assigned here, while DisableTarget1 skips a null target. Neither
		/// immediate call touches _endTime1, so a pending timed restore still overrides them later.
		/// </summary>
		public void EnableTarget1()
		{
			Target1.SetActive(value: true);
		}

		public void DisableTarget1()
		{
			if (Target1 != null)
			{
				Target1.SetActive(value: false);
			}
		}

		/// <summary>
		/// Example with Duration1 = 1: a call at Time.time 5 activates Target1 and sets _endTime1
		/// to 6 with _enable1 false, so Update deactivates it at 6. Any timed call on slot 1 before
		/// 6 is ignored.
		/// </summary>
		public void EnableTarget1ForDuration1()
		{
			// The time test runs first, so the shared CanPlayEvent check is consulted only when
			// the slot is idle.
			if (!(Time.time < _endTime1) && CanPlayEvent)
			{
				_endTime1 = Time.time + Duration1;
				_enable1 = false;
				Target1.SetActive(value: true);
			}
		}

		/// <summary>
		/// Mirror of EnableTarget1ForDuration1: hides Target1 now and schedules it to reappear
		/// after Duration1.
		/// </summary>
		public void DisableTarget1ForDuration1()
		{
			if (!(Time.time < _endTime1) && CanPlayEvent)
			{
				_endTime1 = Time.time + Duration1;
				_enable1 = true;
				Target1.SetActive(value: false);
			}
		}

		/// <summary>
		/// Slots 2 to 6 repeat slot 1's logic with their own target, duration, end time and restore
		/// flag.
		/// </summary>
		public void EnableTarget2()
		{
			Target2.SetActive(value: true);
		}

		public void DisableTarget2()
		{
			if (Target2 != null)
			{
				Target2.SetActive(value: false);
			}
		}

		public void EnableTarget2ForDuration2()
		{
			if (!(Time.time < _endTime2) && CanPlayEvent)
			{
				_endTime2 = Time.time + Duration2;
				_enable2 = false;
				Target2.SetActive(value: true);
			}
		}

		public void DisableTarget2ForDuration2()
		{
			if (!(Time.time < _endTime2) && CanPlayEvent)
			{
				_endTime2 = Time.time + Duration2;
				_enable2 = true;
				Target2.SetActive(value: false);
			}
		}

		public void EnableTarget3()
		{
			Target3.SetActive(value: true);
		}

		public void DisableTarget3()
		{
			if (Target3 != null)
			{
				Target3.SetActive(value: false);
			}
		}

		public void EnableTarget3ForDuration3()
		{
			if (!(Time.time < _endTime3) && CanPlayEvent)
			{
				_endTime3 = Time.time + Duration3;
				_enable3 = false;
				Target3.SetActive(value: true);
			}
		}

		public void DisableTarget3ForDuration3()
		{
			if (!(Time.time < _endTime3) && CanPlayEvent)
			{
				_endTime3 = Time.time + Duration3;
				_enable3 = true;
				Target3.SetActive(value: false);
			}
		}

		public void EnableTarget4()
		{
			Target4.SetActive(value: true);
		}

		public void DisableTarget4()
		{
			if (Target4 != null)
			{
				Target4.SetActive(value: false);
			}
		}

		public void EnableTarget4ForDuration4()
		{
			if (!(Time.time < _endTime4) && CanPlayEvent)
			{
				_endTime4 = Time.time + Duration4;
				_enable4 = false;
				Target4.SetActive(value: true);
			}
		}

		public void DisableTarget4ForDuration4()
		{
			if (!(Time.time < _endTime4) && CanPlayEvent)
			{
				_endTime4 = Time.time + Duration4;
				_enable4 = true;
				Target4.SetActive(value: false);
			}
		}

		public void EnableTarget5()
		{
			Target5.SetActive(value: true);
		}

		public void DisableTarget5()
		{
			if (Target5 != null)
			{
				Target5.SetActive(value: false);
			}
		}

		public void EnableTarget5ForDuration5()
		{
			if (!(Time.time < _endTime5) && CanPlayEvent)
			{
				_endTime5 = Time.time + Duration5;
				_enable5 = false;
				Target5.SetActive(value: true);
			}
		}

		public void DisableTarget5ForDuration5()
		{
			if (!(Time.time < _endTime5) && CanPlayEvent)
			{
				_endTime5 = Time.time + Duration5;
				_enable5 = true;
				Target5.SetActive(value: false);
			}
		}

		public void EnableTarget6()
		{
			Target6.SetActive(value: true);
		}

		public void DisableTarget6()
		{
			if (Target6 != null)
			{
				Target6.SetActive(value: false);
			}
		}

		public void EnableTarget6ForDuration6()
		{
			if (!(Time.time < _endTime6) && CanPlayEvent)
			{
				_endTime6 = Time.time + Duration6;
				_enable6 = false;
				Target6.SetActive(value: true);
			}
		}

		public void DisableTarget6ForDuration6()
		{
			if (!(Time.time < _endTime6) && CanPlayEvent)
			{
				_endTime6 = Time.time + Duration6;
				_enable6 = true;
				Target6.SetActive(value: false);
			}
		}

		/// <summary>
		/// Every element of TargetGroup must be non-null. The group has no timed variant and no
		/// CanPlayEvent gate.
		/// </summary>
		public void EnableTargetGroup()
		{
			GameObject[] targetGroup = TargetGroup;
			foreach (GameObject gameObject in targetGroup)
			{
				gameObject.SetActive(value: true);
			}
		}

		public void DisableTargetGroup()
		{
			GameObject[] targetGroup = TargetGroup;
			foreach (GameObject gameObject in targetGroup)
			{
				gameObject.SetActive(value: false);
			}
		}

		public void Update()
		{
			float time = Time.time;
			// The end time is cleared before the state is applied, so each timed call restores
			// exactly once.
			if (_endTime1 > 0f && time >= _endTime1)
			{
				_endTime1 = 0f;
				Target1.SetActive(_enable1);
			}
			if (_endTime2 > 0f && time >= _endTime2)
			{
				_endTime2 = 0f;
				Target2.SetActive(_enable2);
			}
			if (_endTime3 > 0f && time >= _endTime3)
			{
				_endTime3 = 0f;
				Target3.SetActive(_enable3);
			}
			if (_endTime4 > 0f && time >= _endTime4)
			{
				_endTime4 = 0f;
				Target4.SetActive(_enable4);
			}
			if (_endTime5 > 0f && time >= _endTime5)
			{
				_endTime5 = 0f;
				Target5.SetActive(_enable5);
			}
			if (_endTime6 > 0f && time >= _endTime6)
			{
				_endTime6 = 0f;
				Target6.SetActive(_enable6);
			}
		}
	}
}
