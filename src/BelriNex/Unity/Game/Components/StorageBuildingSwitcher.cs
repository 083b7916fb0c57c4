/*
 * Shows how full a storage is by activating one of four submesh groups (empty, few, many, full)
 * and deactivating the objects of the other groups that are not in the chosen one. Rotators get
 * extra speed when the fill is Few or more.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
	public class StorageBuildingSwitcher : MonoBehaviour, IBuildingChangeFill {
		[Header("Пустая хранилка")]
		public GameObject[] EmptyEnableSubmesh;
		[Header("Меньше 50%")]
		public GameObject[] FewEnableSubmesh;
		[Header("Больше 50%")]
		public GameObject[] ManyEnableSubmesh;
		[Header("Полное")]
		public GameObject[] FullEnableSubmesh;

		[Header("Вращающиеся механизмы")]
		public GameObject[] Rotators;

		private GameObject[][] _enableSubmesh;

		private BuildingFill _lastfFill;

		/// <summary>
		/// The first call always applies, because it runs Init; later calls with an unchanged fill
		/// return early.
		/// </summary>
		public void SetFill(BuildingFill fill) {
			if (_enableSubmesh == null)
				Init();
			else if (_lastfFill == fill)
				return;
			_lastfFill = fill;

			var toEnable = GetEnableSubmesh(fill);
			var toDisable = CollectDisableSubmesh(toEnable);
			if (toDisable != null) {
				for (var i = 0; i < toDisable.Length; i++) {
					toDisable[i].SetActive(false);
				}
			}
			if (toEnable != null) {
				for (var i = 0; i < toEnable.Length; i++) {
					toEnable[i].SetActive(true);
				}
			}

			if (Rotators != null) {
				for (var i = 0; i < Rotators.Length; i++) {
					var r = Rotators[i];
					if (r == null)
						continue;
					var ert = r.GetComponent<global::Unity.Utils.Animations.IExtraSpeedRotateBehaviour>();
					if (ert != null) {
						ert.ExtraSpeed = _lastfFill >= BuildingFill.Few;
					}
				}
			}
		}

		private void Init() {
			_enableSubmesh = new [] {EmptyEnableSubmesh, FewEnableSubmesh, ManyEnableSubmesh, FullEnableSubmesh };
		}

		private GameObject[] GetEnableSubmesh(BuildingFill fill) {
			// FillToIndex must give 0 to 3 in the order the groups are stored in Init.
			var ind = fill.FillToIndex();
			return _enableSubmesh[ind];
		}

		/// <summary>
		/// An object listed in several groups stays active when one of its groups is chosen,
		/// because objects that are in toEnable are left out.
		/// </summary>
		private GameObject[] CollectDisableSubmesh(GameObject[] toEnable) {
			var res = new List<GameObject>();
			for (var i = 0; i < _enableSubmesh.Length; i++) {
				var all = _enableSubmesh[i];
				if (all == toEnable || all == null || all.Length <= 0)
					continue;
				foreach (var go in all) {
					if (Array.IndexOf(toEnable, go) < 0)
						res.Add(go);
				}
			}
			return res.ToArray();
		}
	}
}
