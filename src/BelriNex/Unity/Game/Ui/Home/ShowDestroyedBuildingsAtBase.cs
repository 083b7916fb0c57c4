/*
 * Tracks home-base buildings shown as ruined and times their restoration. SetDamages reads a
 * damage percentage per building index and adds an entry for each damaged building. Update, called
 * each frame, advances the timers, moves the progress bars and removes finished entries, which
 * un-ruins them and fires the restored callback. Without restoring, only fully destroyed buildings
 * are added, and they never finish.
 */
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Ui;
using Unity.Utils;
using static global::Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class ShowDestroyedBuildingsAtBase
	{
		public delegate void OnBuildingRestored(Building building);

		/// <summary>
		/// One tracked building, with its container, optional progress bar and timer.
		/// </summary>
		private class DestroyedBuilding
		{
			public Building Bld;
			public Container<IComponent> Container;
			public ProgressSimpleComponent Progress;
			public float PassedTime;
			public float RestoredTime;
		}

		/// <summary>
		/// Upper ends of the restore-time interpolation for ordinary buildings and mine buildings.
		/// </summary>
		private const float MaxRestoreTime = 7f;
		private const float MaxRestoreResourceTime = 10f;


		private readonly PoolOne _iconPoolProgressbar;
		private readonly SelectedBuildingSimple.GetBuildingContainer _getBuildingContainer;
		private readonly OnBuildingRestored _onBuildingRestored;

		private readonly List<DestroyedBuilding> _destroyedBuildings = new List<DestroyedBuilding>();

		public ShowDestroyedBuildingsAtBase (bool doRestoring, Buildings buildings, int[] damages, PoolOne iconPoolProgressbar,
			SelectedBuildingSimple.GetBuildingContainer getBuildingContainer, OnBuildingRestored onBuildingRestored = null)
		{
			this._iconPoolProgressbar = iconPoolProgressbar;
			this._getBuildingContainer = getBuildingContainer;
			this._onBuildingRestored = onBuildingRestored;

			this.SetDamages (doRestoring, buildings, damages);
		}

		/// <summary>
		/// While set, Update advances no timers but still checks for finished entries.
		/// </summary>
		public bool Pause { get; set; }

		public void SetDamages (bool doRestoring, Buildings buildings, int[] damages)
		{
			float addonTime = 0;
			// damages[i] belongs to buildings[i]. Each fully destroyed building adds 0.15 s to the
			// delay of later ones: three at 100% start at 0, 0.15 and 0.30. Partial damage takes
			// the current delay without raising it.
			for (int i = 0; i < damages.Length; i++) {
				int destroyedPercent = damages[i];
				if (destroyedPercent <= 0)
					continue;

				var building = buildings[i];
				if (IsBuildingRestoring (building))
					continue;

				this.AddDestroyed (building, destroyedPercent, doRestoring, addonTime);
				if (destroyedPercent >= 100)
					addonTime += 0.15f;
			}
		}

		public bool Update ()
		{
			var delta = Pause ? 0f : Time.deltaTime;
			int i = this._destroyedBuildings.Count;
			// Walks backwards so RemoveAt does not shift entries that are still to be visited.
			while (i-- > 0) {
				var destrBld = this._destroyedBuildings[i];
				destrBld.PassedTime += delta;
				if (destrBld.PassedTime >= destrBld.RestoredTime) {
					this.RemoveDestroyed (i);
				} else if (destrBld.Progress != null)
					destrBld.Progress.Progress = destrBld.PassedTime / destrBld.RestoredTime;
			}

			// Returns true once nothing is left to restore.
			return this._destroyedBuildings.Count == 0;
		}

		public bool IsBuildingRestoring (Building building)
		{
			return this._destroyedBuildings.Any (db => db.Bld == building);
		}

		public void AddDestroyed (Building building, int destroyedPercent, bool doRestoring, float addonTime)
		{
			// Without restoring, only 100% destroyed buildings are tracked. Traps are never
			// tracked, and walls are skipped when restoring.
			if (!doRestoring && destroyedPercent < 100)
				return;

			if (building.Description.IsTrap)
				return;

			if (doRestoring && building.Description.IsWall)
				return;

			var container = this._getBuildingContainer (building);
			if (container == null) {
                Debug.LogWarning("Undefined container for building: " + building + " destroyedPercent=" + destroyedPercent);
				return;
			}

			// UI joint components are removed from the container before the building is shown as
			// ruined.
			container.RemoveAllOf<UiJointTransformComponent> (true);

			float restoreTime;
			ProgressSimpleComponent progress;
			if (doRestoring) {
				// Restore time is the delay plus a lerp from 2 to the maximum by the damage
				// fraction: 50% on an ordinary building gives 2 + 0.5 × 5 = 4.5 s. Mathf.Lerp
				// clamps, so anything above 100% gives the maximum.
				restoreTime = addonTime + Mathf.Lerp (2, (building is MineBuilding) ? MaxRestoreResourceTime : MaxRestoreTime, destroyedPercent / 100f);
				progress = new ProgressSimpleComponent (container.Get<I3DModelComponent> ().Root, this._iconPoolProgressbar.GetPooledObject (8));
				container.Add (progress);
				progress.Progress = 0f;
			} else {
				// A time of float.MaxValue means the entry never expires, so Update keeps
				// returning false while it is tracked.
				restoreTime = float.MaxValue;
				progress = null;
			}

			var destBld = new DestroyedBuilding {
				Bld = building,
				Container = container,
				PassedTime = 0,
				RestoredTime = restoreTime,
				Progress = progress
			};
			this._destroyedBuildings.Add (destBld);

			// Every IHomeRestore component on the building switches to its ruined look.
			foreach (var restore in container.AllOf<IHomeRestore>()) {
				restore.SetRuined(true);
			}
		}

		private void RemoveDestroyed (int index)
		{
			var bld = this._destroyedBuildings[index];
			this._destroyedBuildings.RemoveAt (index);

			bld.Container.Remove(bld.Progress, true);
			foreach (var restore in bld.Container.AllOf<IHomeRestore>()) {
				restore.SetRuined(false);
			}

			// The callback fires after the building is shown restored.
			if (this._onBuildingRestored != null)
				this._onBuildingRestored (bld.Bld);
		}
	}
}
