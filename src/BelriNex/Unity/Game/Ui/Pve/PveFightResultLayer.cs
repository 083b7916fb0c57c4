/*
 * Result window after a PvE fight. Set shows win or loss art, the reward on a win, and one pooled
 * unit panel per lost unit and lost clan unit. The header sprites load asynchronously while the UI
 * is frozen. Activation binds Space, Return and Escape to close. Deactivation unloads the header
 * sprites and removes those hotkeys.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using BelriNex.Model.Pve;
	using BelriNex.Unity.Game.Components;
	using BelriNex.Model.Config;
	using BelriNex.Model.Types;
	using BelriNex.Unity.Game;
	using TMPro;
	using global::Unity.GameEngine;
	using UnityEngine;
	using UnityEngine.UI;
	using BelriNex.Model.User;

	public class PveFightResultLayer : UiLayerBase
	{
		public ResourceAmount Reward;

		public GameObject RewardObject;

		public GameObject WinImage;

		public GameObject LostImage;

		public Transform LostUnits;

		public GameObject NothingLost;

		public Image HeaderBgLeft;

		public Image HeaderBgRight;

		public Image HeaderSkullLeft;

		public Image HeaderSkullRight;

		public override void OnSceneActivated()
		{
			Active = false;
		}

		public void Set(PveFightResult result)
		{
			// The freeze tagged 5 is lifted only from the completion callback of the header sprite
			// load.
			Share.UiEngine.Freezer.Freeze(5, true);
			Share.ImageManager.LoadFightResultSprites(HeaderBgLeft, HeaderBgRight, HeaderSkullLeft, HeaderSkullRight, () => { Share.UiEngine.Freezer.Unfreeze(5); });
			WinImage.SetActive(result.Win);
			LostImage.SetActive(!result.Win);
			RewardObject.SetActive(result.Win);
			// "Nothing lost" shows only when both lost-unit arrays are null or empty.
			NothingLost.SetActive((result.LostUnits == null || result.LostUnits.Length == 0) && (result.LostClanUnits == null || result.LostClanUnits.Length == 0));
			if (result.Win)
			{
				// Only the reward's first non-zero resource and its amount are shown.
				Reward.Set(result.Reward.FirstNonZero(), result.Reward[result.Reward.FirstNonZero()], false);
			}

			// Panels from a previous Set go back to the pool before the new ones are taken.
			Share.Pools.UiPool.AllChildrenToPool(LostUnits);
			if (result.LostUnits != null)
			{
				for (var i = 0; i < result.LostUnits.Length; i++)
				{
					// The second argument counts down with the index, so three units pass 3, 2 and
					// 1.
					var go = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab, result.LostUnits.Length - i);
					var panel = go.GetComponent<WeaponPanelScript>();
					panel.SetFromWeapon(result.LostUnits[i]);
					go.transform.SetParent(LostUnits, false);
				}
			}

			if (result.LostClanUnits != null)
			{
				for (var i = 0; i < result.LostClanUnits.Length; i++)
				{
					var go = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab, result.LostClanUnits.Length - i);
					var panel = go.GetComponent<WeaponPanelScript>();
					// Clan losses use the same prefab, marked with SetClan(true).
					panel.SetFromWeapon(result.LostClanUnits[i]).SetClan(true);
					go.transform.SetParent(LostUnits, false);
				}
			}
		}

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);
			if (value)
			{
				Share.Hotkeys.AddListenerKeyDown(KeyCode.Space, OnClose, this.gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.Return, OnClose, this.gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.Escape, OnClose, this.gameObject);
			}
			else
			{
				Share.ImageManager.UnloadSpriteFromImage(HeaderBgLeft);
				Share.ImageManager.UnloadSpriteFromImage(HeaderBgRight);
				Share.ImageManager.UnloadSpriteFromImage(HeaderSkullLeft);
				Share.ImageManager.UnloadSpriteFromImage(HeaderSkullRight);
				Share.Hotkeys.RemoveAllForLayer(this.gameObject);
			}
		}

		protected override void OnExitSceneStack()
		{
			base.OnExitSceneStack();
			Share.Pools.UiPool.AllChildrenToPool(LostUnits);
		}

		public void OnClose()
		{
			Active = false;
		}
	}
}
