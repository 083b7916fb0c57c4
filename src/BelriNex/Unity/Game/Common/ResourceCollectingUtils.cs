using System;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Ui;
using Unity.Localization;
using UnityEngine;
using Resources = BelriNex.Model.Types.Resources;

namespace BelriNex.Unity.Game.Common
{
	/// <summary>
	/// Resource amounts as text, and the 2D effect of collected resources flying from a world point
	/// to their panel in a UI layer.
	/// </summary>
	public static class ResourceCollectingUtils
	{
		private const int MaxParticles = 17;

		public static string ToGemsStringWithSpace(this int amount) { return amount.ToStringWithSpaces(); }
		public static string ToGoldStringWithSpace(this int amount) { return amount.ToStringWithSpaces(); }
		public static string ToSteamStringWithSpace(this int amount) { return amount.ToStringWithSpaces(); }

		public static void PlayResourceSound(ResourceId resourceId)
		{
			switch (resourceId)
			{
				case ResourceId.Gems: AudioSounds.ResGotCrystal.PlayEffect(); break;
				case ResourceId.Gold: AudioSounds.ResGotGold.PlayEffect(); break;
				case ResourceId.Steam: AudioSounds.ResGotSteam.PlayEffect(); break;
			}
		}

		/// <summary>
		/// Flies up to 17 icons of the resource from worldPosition to the arriving panel, inside the
		/// layer; onArrived runs as each icon arrives.
		/// </summary>
		public static void RunCollectingEffect(RectTransform layer, RectTransform arriving, Vector3 worldPosition, ResourceId resourceId, int count, Action onArrived, float distance = 0f)
		{
			if (layer == null || arriving == null || count <= 0)
				return;
			var prefab = Share.PrefabLinks.GetUiResCollectPrefab(resourceId);
			if (prefab == null)
				return;

			Vector2 start, target;
			var screen = Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(worldPosition);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(layer, screen, null, out start);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(layer, RectTransformUtility.WorldToScreenPoint(null, arriving.position), null, out target);

			var go = Share.Pools.UiPool.GetFromPool(prefab);
			go.transform.SetParent(layer, false);
			((RectTransform)go.transform).anchoredPosition = start;
			go.SetActive(true);
			var effect = go.GetComponent<UiCollectingResources>();
			effect.SetParentPool(Share.Pools.UiPool);
			effect.Run(target - start, distance, Math.Min(count, MaxParticles), onArrived);
		}

		/// <summary>
		/// Shows each collected resource on the layer, starting at the viewport point (x, y) and
		/// stepping by (stepY, stepX) for each next resource.
		/// </summary>
		public static void ShowCollectedResources(ICollectResources2D layer, Resources resources, float x, float y, float stepY, float stepX)
		{
			var camera = Share.Graphics.Camera3D.CameraRaw;
			foreach (ResourceId resourceId in Resources.All)
			{
				var amount = resources[resourceId];
				if (amount <= 0)
					continue;
				var world = camera.ViewportToWorldPoint(new Vector3(x, y, camera.nearClipPlane + 2f));
				layer.ShowResourceCollectEffect2D(resourceId, amount, world);
				PlayResourceSound(resourceId);
				x += stepX;
				y += stepY;
			}
		}
	}
}
