using System;
#if !NO_UNITY
using UnityEngine.UI;
#endif

namespace BelriNex.Unity.Game.Components.Ui
{
	public class MineBuildingCollectIconSwitcher : UnityEngine.MonoBehaviour
	{
		public UnityEngine.UI.Image[] Icons;
		public UnityEngine.Sprite CrowdedSprite;

		private bool _crowded;
		private Action _onCollect;

		public bool Crowded
		{
			get
			{
				return _crowded;
			}
			set
			{
				if (_crowded != value)
				{
					_crowded = value;
					foreach (var icon in Icons)
						icon.overrideSprite = value ? CrowdedSprite : null;
				}
			}
		}

		public void SetButtonAction(Action onCollect)
		{
			_onCollect = onCollect;
		}

		public void OnButtonClick()
		{
			if (_onCollect != null)
				_onCollect();
		}
	}
}
