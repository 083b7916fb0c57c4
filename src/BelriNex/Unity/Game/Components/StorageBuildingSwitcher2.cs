/*
 * Shows how full a storage is by destroying the previous instance and instantiating one prefab for
 * the current fill under Container, or under this object when Container is null. Rotators get
 * extra speed when the fill is Few or more.
 */
using System;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
	public class StorageBuildingSwitcher2 : MonoBehaviour, IBuildingChangeFill {
		public Transform Container;

		[Header("Пустая хранилка")]
		public GameObject EmptyPrefab;
		public GameObject EmptySdPrefab;

		[Header("Меньше 50%")]
		public GameObject FewPrefab;
		public GameObject FewSdPrefab;

		[Header("Больше 50%")]
		public GameObject ManyPrefab;
		public GameObject ManySdPrefab;

		[Header("Полное")]
		public GameObject FullPrefab;
		public GameObject FullSdPrefab;

		[Header("Вращающиеся механизмы")]
		public GameObject[] Rotators;

		private BuildingFill _lastfFill;
		private bool _inited;

		private GameObject _last;

		public void SetFill(BuildingFill fill) {
			// _inited makes the first call rebuild even when the fill equals the field's default
			// value.
			if (_lastfFill == fill && _inited)
				return;
			_lastfFill = fill;
			_inited = true;

			Recreate();
		}

		/// <summary>
		/// Affects only the current instance; the next Recreate builds a new one with the effect
		/// enabled.
		/// </summary>
		public void DisableEffectInFill() {
			if (_last != null) {
				var eff = _last.GetComponentInChildren<InstantiateOnStart>();
				if (eff != null) {
					eff.enabled = false;
				}
			}
		}

		private void Recreate() {
			if (_last != null)
				Destroy(_last);

			GameObject prefab;
			// When HdManager.Hd is true, or no Sd variant is assigned, the main prefab is used;
			// otherwise the Sd variant.
			var useSd = HdManager.Hd;
			switch (_lastfFill) {
				case BuildingFill.Empty:
					prefab = useSd || EmptySdPrefab == null ? EmptyPrefab : EmptySdPrefab;
					break;
				case BuildingFill.Few:
					prefab = useSd || FewSdPrefab == null ? FewPrefab : FewSdPrefab;
					break;
				case BuildingFill.Many:
					prefab = useSd || ManySdPrefab == null ? ManyPrefab : ManySdPrefab;
					break;
				case BuildingFill.Filled:
				// Filled and Full share the same prefabs.
				case BuildingFill.Full:
					prefab = useSd || FullSdPrefab == null ? FullPrefab : FullSdPrefab;
					break;
				default:
					// Any other fill value throws.
					throw new ArgumentOutOfRangeException();
			}

			if (prefab != null)
				_last = Instantiate(prefab, Container == null ? transform : Container);

			if (Rotators != null) {
				foreach (var r in Rotators) {
					if (r == null)
						continue;
					var ert = r.GetComponent<IExtraSpeedRotateBehaviour>();
					if (ert != null) {
						ert.ExtraSpeed = _lastfFill >= BuildingFill.Few;
					}
				}
			}
		}
	}
}
