/*
 * Shows a click-me icon over the observatory model while QuestsUtils.NeedObservatory reports true,
 * polled every half second. Clicking the icon selects the observatory if the home scene is active.
 */
using UnityEngine;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using static Unity.Utils.PoolManager;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class ObservatoryClickmeComponent : UiOverModel
	{
		private const float CheckPeriod = 0.5f;
		private float _nextTimeCheck;

		public ObservatoryClickmeComponent(GameObject model, PooledObject icon)
			: base(model, icon)
		{
			var button = icon.Model.GetComponent<Button>();
			// Clearing the listeners first leaves only this component's handler on the button.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(OnClick);
			Enabled = false;
		}

		private void OnClick()
		{
			// A value of -1 forces a recheck on the next Update.
			_nextTimeCheck = -1;
			var scene = Share.PrimaryScenes.HomeScene;
			if (scene.Active)
				scene.SelectObservatory();
		}

		public override void Update()
		{
			if (Time.realtimeSinceStartup >= _nextTimeCheck)
			{
				_nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod;
				var show = QuestsUtils.NeedObservatory();
				Enabled = show;
			}
			base.Update();
		}
	}
}
