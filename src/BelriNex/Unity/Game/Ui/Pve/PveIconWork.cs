/*
 * Work icon button that shows a disabled look with a translucent cyan tint and
 * Share.PrefabLinks.GSMaterial, shows or hides exclamation markers, and forwards clicks to the
 * Init callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveIconWork : MonoBehaviour
	{
		private static readonly Color ColorInactive = new Color(0f, 1f, 1f, .8f);

		public Image Icon;
		public GameObject[] Exclamation;

		private Action _onClick;

		public void Init(Action onClick)
		{
			_onClick = onClick;
		}

		public void UpdateIcon(bool enable, bool exclamation)
		{

			// When enabled, the normal colour returns and the material is cleared to null.
			Icon.color = !enable ? ColorInactive : ColorUtils.ColorNormal;
			Icon.material = !enable ? Share.PrefabLinks.GSMaterial : null;
			if (Exclamation != null)
				foreach (var exclamationObject in Exclamation)
				{
					if (exclamationObject.activeSelf != exclamation)
						exclamationObject.SetActive(exclamation);
				}
		}

		public void OnClickButton()
		{
			if (_onClick != null)
				_onClick();
		}
	}
}
