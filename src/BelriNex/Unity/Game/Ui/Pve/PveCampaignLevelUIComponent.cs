/*
 * Shows one level's name and earned stars on a toggle in a shared group. The button handler runs
 * the action stored by Set.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using System;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class PveCampaignLevelUIComponent : MonoBehaviour
	{
		public GameObject[] Stars;

		public TextMeshProUGUI Name;

		public Toggle Toggle;

		Action _action;

		public void Set(string name, int stars, ToggleGroup group, Action action)
		{
			Name.text = name;
			// Star objects below the count are shown, so stars = 2 lights the first two.
			for (int i = 0; i < Stars.Length; i++)
			{
				Stars[i].SetActive(i < stars);
			}

			Toggle.group = group;
			_action = action;
		}

		public void OnButton()
		{
			_action();
		}
	}
}
