/*
 * Shows the big tip's mob list, button text and arrow, and forwards button clicks to a callback.
 * RoboWavesBlock sets that callback to OnAttackButtonClick.
 */
using System;
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class RobowaveBigTipController : MonoBehaviour
    {
        public TextMeshProUGUI Mobs;
        public TextMeshProUGUI ButtonText;
        public GameObject Arrow;
        private Action _onClick;

        public void SetAction(Action onClick)
        {
            _onClick = onClick;
        }

        public void SetTexts(string mobText, string buttonText)
        {
            Mobs.text = mobText;
            ButtonText.text = buttonText;
        }

        public void OnButtonClick()
        {
            // Without a callback the click is ignored.
            if (_onClick != null)
            {
                _onClick();
            }
        }
    }
}
