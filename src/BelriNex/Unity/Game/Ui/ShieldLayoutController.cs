/*
 * Shows the player's shield state and a countdown to its end, and manages a tip panel for buying
 * or resetting it. Init shows the off state once the shield time has passed; otherwise it starts
 * the timer and registers itself as the timer's action so the display is rebuilt when that action
 * runs. The tip is created on first click under this transform, toggled by later clicks, and
 * hidden by Update once selection moves off its activator and its children.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Unity.Localization;
using Unity.Utils;
using BelriNex.Unity.Game.Common;
namespace BelriNex.Unity.Game.Ui
{
	public class ShieldLayoutController : MonoBehaviour
	{
		public CountDownTimerScript Timer;
		public TextMeshProUGUI TimerText;
		public Image ShieldImage;
		public Transform TipPosition;
		private ShieldTipPanel _tip;
		public Sprite ShieldOn;
		public Sprite ShieldOff;

		public event UnityAction Buy;
		private GameObject _tipActivator;
		/// <summary>
		/// Set by Init only while a shield is active; it decides whether the tip shows its reset
		/// button.
		/// </summary>
		private bool _canReset;

		public void Set()
		{
			if(_tip != null)
			{
				_tip.gameObject.SetActive(false);
			}
			Init();
		}

		private void Init()
		{
			// A shield ending exactly at the city's current time already counts as off.
			if(Share.User.Shield <= Share.City.Now)
			{
				ShieldImage.sprite = ShieldOff;
				Timer.Stop(true);
				TimerText.text = "NoShield".Lang();
				_canReset = false;
			}
			else
			{
				_canReset = true;
				ShieldImage.sprite = ShieldOn;
				Timer
					.Set(Share.User.Shield)
					.Start();
				Timer.SetAction(Init);
			}
		}

		public void OnClick()
		{
			if(_tip == null)
			{
				var tipInst = Share.PrefabLinks.UiLinks.ShieldTipPanel;
				if(tipInst != null)
				{
					_tip = Instantiate(tipInst).GetComponent<ShieldTipPanel>();
					_tip.transform.SetParent(transform, false);
					_tip.transform.localPosition = TipPosition.localPosition;
					_tip.transform.SetAsLastSibling();
					_tip.gameObject.SetActive(false);
					_tip.Set(OnBuyShield, OnResetShield);
				}
			}
			if(_tip != null)
			{
				if(_tip.gameObject.activeSelf)
				{
					_tip.gameObject.SetActive(false);
				}
				else
				{
					// Remembers the object that opened the tip, so Update does not hide it while
					// that object stays selected.
					_tipActivator = Share.UiEngine.EventSystem.currentSelectedGameObject;
					if(_tip.ResetButton != null)
					{
						_tip.ResetButton.SetActive(_canReset);
					}
					_tip.gameObject.SetActive(true);
				}
			}
		}

        private void Update()
        {
            if (_tip == null || !_tip.gameObject.activeSelf) return;

            var curSelected = Share.UiEngine.EventSystem.currentSelectedGameObject;
            if (curSelected != _tipActivator && !Utils.IsInChildren(_tip.gameObject, curSelected))
            {
                _tip.gameObject.SetActive(false);
            }
        }

		public void OnBuyShield()
		{
			if(Buy != null)
			{
				Buy();
			}
		}

		public void OnResetShield()
		{
			MessageBoxLayer.ShowConfirmationDialog(
				"Warning".Lang(),
				"HomeScene.ShieldReset".Lang(),
				() =>
				{
					// After the reset request, Set hides the tip and re-evaluates the shield
					// display.
					Share.Client.City.ResetShield();
					Set();
				});
		}
	}
}
