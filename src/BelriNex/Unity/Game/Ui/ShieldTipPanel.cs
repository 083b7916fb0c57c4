/*
 * Holds the buy and reset callbacks handed in through Set and forwards the panel's button clicks
 * to them; a callback left null makes its click do nothing.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
	public class ShieldTipPanel : MonoBehaviour
	{
		public GameObject BuyButton;
		public GameObject ResetButton;
		private Action _onBuy;
		private Action _onReset;

		public void Set(Action onBuy, Action onReset)
		{
			_onBuy = onBuy;
			_onReset = onReset;
		}

		public void OnBuyClick()
		{
			if(_onBuy != null)
			{
				_onBuy();
			}
		}

		public void OnResetClick()
		{
			if(_onReset != null)
			{
				_onReset();
			}
		}
	}
}
