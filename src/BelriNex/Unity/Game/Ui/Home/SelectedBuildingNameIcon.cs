/*
 * Wraps a SelectedBuildingNameAnimator prefab instance as a UI element joined to the selected
 * model's transform. ShowBuildingName attaches it and sets the text, and Update lifts it once to
 * the top of the model's mesh bounds.
 */
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class SelectedBuildingNameIcon : UiJointTransformComponent
	{
		private readonly SelectedBuildingNameAnimator _anim;
		private bool _initedLocalOffset;

		public SelectedBuildingNameIcon(Transform parentLayer)
			: base(null, null, Vector3.zero)
		{
			var iconGO = Object.Instantiate(Share.PrefabLinks.GetIconPrefab(UiIconType.SelectedBuildingName));
			iconGO.transform.SetParent(parentLayer, false);

			UiComponent = iconGO.transform as RectTransform;
			_anim = iconGO.GetComponent<SelectedBuildingNameAnimator>();

			Hide();
		}

		public void Hide()
		{
			_anim.SetText(string.Empty, 0, false);
			Enabled = false;
		}

		public void ShowBuildingName(GameObject model, string buildingName, int level, bool wrongPosition)
		{
			if (string.IsNullOrEmpty(buildingName) || model == null)
			{
				Hide();
				return;
			}

			// The height offset is reset here and measured again by Update for the new model.
			GlobalOffsetPosition.y = 0;
			OwnerTransform = model.transform;
			_initedLocalOffset = false;
			Enabled = true;
			_anim.SetText(buildingName, level, wrongPosition);
		}

		public override void Update()
		{
			// Measurement waits until the model has a child. The height is the mesh-bound top
			// minus the model's Y, capped at 2.2, so a bound top of 3.5 over a model at 0.5 gives
			// 2.2.
			if (!_initedLocalOffset && OwnerTransform != null && OwnerTransform.childCount > 0)
			{
				_initedLocalOffset = true;
				GlobalOffsetPosition.y = Mathf.Min(2.2f,
					(OwnerTransform.gameObject.CalcBigBoundOnlyMeshRender().max - OwnerTransform.position).y);
			}

			base.Update();
		}
	}
}
