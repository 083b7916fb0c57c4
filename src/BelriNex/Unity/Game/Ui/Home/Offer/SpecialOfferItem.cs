/*
 * Holds the name label, picture and count label of one item slot, which the offer views fill in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 649

namespace BelriNex.Unity.Game.Ui.Home.Offer {
	public class SpecialOfferItem : MonoBehaviour
	{
		public TextMeshProUGUI Name;
		public Image ItemImage;
		public TextMeshProUGUI Count;
	}
}
