/*
 * Shows a video ad icon over a building, scaled by distance like the mine collect icon, and
 * forwards icon clicks to the callback with the building's world position.
 */
using BelriNex.Unity.Game.Ui;
using System;
using static Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class VideoAdsComponent : UiOverModel
	{
		private readonly Action<Vector3> _onClick;

		public VideoAdsComponent(Action<Vector3> onClick, GameObject buildingModel, PooledObject icon)
			: base(buildingModel, icon)
		{
			_onClick = onClick;
			var iconScript = icon.Model.GetComponent<VideoAdsIcon>();
			iconScript.SetButtonAction(OnBtnClick);
			ScaleIconByDistance = MineBuildingCollectIconComponent.MineIconScaleByDistance;
		}

		private void OnBtnClick()
		{
			// Nothing is called when no callback was given or the owner transform is gone.
			if (_onClick != null && OwnerTransform != null)
				_onClick(OwnerTransform.position);
		}
	}
}
