/*
 * Shows the city's free and total builder counts and the buy-builder button. It polls the city
 * model every frame and updates the UI only when a value changes. The plus button hides the tip
 * and raises Click, and tapping the panel toggles a tip that is created on first use. A visitor
 * also gives the display name of whatever a worker is busy with.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Ui
{
	public class WorkersLayoutController : MonoBehaviour
	{
		public TextMeshProUGUI WorkersText;
		public GameObject BuyWorkerButton;
		public Transform TipPosition;

		private int _workers = 0;
		private int _active = 0;
		private int _maximum = -1;
		private GameObject _tip = null;

		public event UnityAction Click;

		public void Update()
		{
			var city = Share.City;
			int totalWorkers = city.Workers.Total;
			int activeWorkers = city.Workers.Count;
			// The builder cap is read from the HQ level every frame so HQ upgrades are picked up.
			int maximum = Share.ConfigCity.Building[SpecialBuilding.Builder].AvailableCount(city.Buildings.HqLevel());
			if (totalWorkers != _workers || activeWorkers != _active || maximum != _maximum)
			{
				// Shows free over total: 5 builders with 2 busy gives "3/5".
				WorkersText.text = String.Format("{0}/{1}", totalWorkers - activeWorkers, totalWorkers);
				_workers = totalWorkers;
				_active = activeWorkers;
				_maximum = maximum;
				if (BuyWorkerButton != null)
				{
					// The buy button hides once total builders equal the current cap.
					BuyWorkerButton.SetActive(_workers != _maximum);
				}
			}
		}

		public void OnPlusClick()
		{
			if (_tip != null)
			{
				_tip.SetActive(false);
			}
			if (Click != null)
			{
				Click();
			}
		}

		/// <summary>
		/// The tip is built once and hidden, then toggled, so the first click shows it;
		/// SetAsLastSibling draws it above the panel's other children.
		/// </summary>
		public void OnClick()
		{
			if (_tip == null)
			{
				var prefab = Share.PrefabLinks.UiLinks.WorkersTipPanel;
				if (prefab != null)
				{
					_tip = Object.Instantiate(prefab);
					_tip.transform.SetParent(transform, false);
					_tip.transform.localPosition = TipPosition.localPosition;
					_tip.transform.SetAsLastSibling();
					_tip.SetActive(false);
				}
			}
			if (_tip != null)
			{
				_tip.SetActive(!_tip.activeSelf);
			}
		}
	}

	/// <summary>
	/// Each Visit overwrites Result with the display name of the worker's building or obstacle
	/// description, so Result is read after the visit.
	/// </summary>
	internal class WorkerDisplayNameVisitor : IWorkerVisitor
	{
		public string Result;

		public void Visit(WorkerBuilding worker)
		{
			Result = ShareUtils.DisplayName(worker.Building.Description);
		}

		public void Visit(WorkerObstacle worker)
		{
			Result = ShareUtils.DisplayName(worker.Obstacle.Description);
		}
	}
}
