/*
 * Shows one labelled parameter row in one of two modes, a plain value text or a countdown timer;
 * each Set overload activates one and hides the other. The value overloads funnel into
 * Set(string), and OnClick passes the row itself to the callback given to SetAction.
 */
using TMPro;
using BelriNex.Model.Types;
using Unity.Localization;
using UnityEngine;
using BelriNex.Unity.Game.Common;
using System;

namespace BelriNex.Unity.Game.Ui
{
	public class TipsParameterPanel : MonoBehaviour
	{
		public TextMeshProUGUI Name;
		public TextMeshProUGUI Value;
		public CountDownTimerScript Timer;

		public bool CheckEnough;

		private Action<TipsParameterPanel> _action;

		public void Set(string pname, DateTime to, Action onTimer)
		{
			SetName(pname);
			Value.gameObject.SetActive(false);
			// Timer is optional; without it this overload only hides the value text and shows
			// nothing else.
			if (Timer != null)
			{
				Timer.Set(to).SetAction(onTimer);
				Timer.gameObject.SetActive(true);
			}
		}

		public void SetAction(Action<TipsParameterPanel> action)
		{
			_action = action;
		}

		public void Set(string pname, Cost cost)
		{
			// With CheckEnough set, a cost the city's resources cannot pay is formatted in the
			// light red UI colour; otherwise, or when it is affordable, the default colour is
			// used.
			string v = !CheckEnough || Share.City.Resources.CanPay(cost) ?
				cost.Value.ToResourceStringWithSpaces(cost.Resource)
				: cost.Value.ToResourceStringWithSpaces(cost.Resource, ConfigGraphics.UiLightRedColor);
			Set(pname, v);
		}

		public void Set(string pname, int value)
		{
			Set(pname, value.ToStringWithSpaces());
		}

		public void Set(string pname, string value)
		{
			SetName(pname);
			Set(value);
		}

		public void SetName(string pname)
		{
			Name.text = pname;
		}

		public void Set(int value)
		{
			Set(value.ToStringWithSpaces());
		}

		public void Set(string value)
		{
			Value.text = value;
			Value.gameObject.SetActive(true);
			if (Timer != null)
			{
				Timer.gameObject.SetActive(false);
			}
		}

		public void OnClick()
		{
			if (_action != null)
				_action(this);
		}
	}
}
