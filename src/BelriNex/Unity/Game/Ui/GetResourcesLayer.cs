/*
 * Popup that announces a resource reward. Static Show creates or reuses one shared instance and
 * fills its title, message and gems, gold and steam blocks. The popup stays hidden until the
 * decorative shape sprites load, then it activates and plays the victory sound. Pressing OK runs
 * the caller's onCollect callback, plays the collected-resources animation on the home scene if
 * that scene exists, resets state and hides the popup, which unloads the shape sprites. A static
 * check also shows the popup for a welcome quest on one game platform and ties claiming that
 * quest's reward to onCollect.
 */
using System;
using Common.Nexus;
using static BelriNex.Unity.Game.Share;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public class GetResourcesLayer : UiLayerWithFrame
	{
		/// <summary>
		/// Hides the base-class constant; used as the title when callers pass none.
		/// </summary>
		public new const string DefaultTitleLangId = "Achievements.Collect.Success";
		public TextMeshProUGUI MessageText;
		public VerticalLayoutGroup ResourcesContainer;
		public GameObject GemsBlock;
		public GameObject GoldBlock;
		public GameObject SteamBlock;
		public Image ShapesLeft;
		public Image ShapesRight;
		public TextMeshProUGUI GemsValue;
		public TextMeshProUGUI GoldValue;
		public TextMeshProUGUI SteamValue;

		/// <summary>
		/// Callback for OK. Reset clears it, so it runs at most once per Show.
		/// </summary>
		private Action _onCollect;

		private BelriNex.Model.Types.Resources _resources;
		/// <summary>
		/// Single cached popup shared by every Show call; Instantiate creates it on first use.
		/// </summary>
		private static GetResourcesLayer _instance;

		protected virtual void Init(string title, string text, BelriNex.Model.Types.Resources resources, Action onCollect = null)
		{
			_onCollect = onCollect;
			_resources = resources;

			if (MessageText != null)
			{
				MessageText.text = text;
			}

			Header.SetText(title);
			// Must come after _resources is assigned, because FillResources reads it.
			FillResources();
		}

		protected virtual void Init(string text, BelriNex.Model.Types.Resources resources, Action onCollect = null)
		{
			Init(LangUtils.Lang(DefaultTitleLangId), text, resources, onCollect);
		}

		private void FillResources()
		{
			var gemsValue = _resources[ResourceId.Gems];
			var goldValue = _resources[ResourceId.Gold];
			var steamValue = _resources[ResourceId.Steam];

			// Only positive amounts get a visible block. Zero or negative values are hidden,
			// though their text is still set.
			GemsBlock.SetActive(gemsValue > 0);
			GoldBlock.SetActive(goldValue > 0);
			SteamBlock.SetActive(steamValue > 0);

			GemsValue.text = gemsValue.ToStringWithSpaces();
			GoldValue.text = goldValue.ToStringWithSpaces();
			SteamValue.text = steamValue.ToStringWithSpaces();

			var blocks = 0;
			if (gemsValue > 0)
			{
				blocks++;
			}
			if (goldValue > 0)
			{
				blocks++;
			}
			if (steamValue > 0)
			{
				blocks++;
			}

			// With exactly one block visible, the content is centred and drawn at double scale.
			// For example, 500 gold alone gives MiddleCenter and scale 2, while gold plus gems
			// gives MiddleRight at scale 1. With no visible blocks, the right-aligned layout is
			// used.
			var centerText = blocks == 1;
			ResourcesContainer.childAlignment = centerText ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;

			ResourcesContainer.transform.localScale = centerText ? Vector3.one * 2 : Vector3.one;
		}

		public void OnOkButtonClick()
		{
			// Runs before Reset, which would null the callback and empty _resources.
			if (_onCollect != null)
			{
				_onCollect();
			}

			if (Share.PrimaryScenes.HomeSceneMade())
			{
				// _resources still holds the reward here because Reset comes afterwards.
				ResourceCollectingUtils.ShowCollectedResources(Share.PrimaryScenes.HomeScene.Layer, _resources, 0.54f, 0.5f, -0.04f, 0.0f);
			}

			Reset();
			Active = false;
		}

		private void ShowCollectedResources()
		{
		}

		private void Reset()
		{
			_onCollect = null;
			_resources = BelriNex.Model.Types.Resources.Empty;

			if (MessageText != null)
			{
				MessageText.text = string.Empty;
			}
		}

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);

			if (value == false)
			{
				// Hiding the popup releases the shape sprites that Show loads again before each
				// display.
				ImageManager.UnloadSpritesFromImages(ShapesLeft, ShapesRight);
			}
		}

		public static bool Created
		{
			get
			{
				return _instance != null;
			}
		}

		#region SHOW
		/// <summary>
		/// Создать или вернуть слой на основной сцене
		/// </summary>
		private static GetResourcesLayer Instantiate()
		{
			if (_instance != null)
			{
				return _instance;
			}

			_instance = Share.UiLayerManager.InstantiateLayer<GetResourcesLayer>(LayerUiMode.Popup);

			// Starts inactive so nothing appears until Show has filled it.
			_instance.gameObject.SetActive(false);

			return _instance;
		}

		/// <summary>
		/// Вывести сообщение с заголовком
		/// </summary>
		public static void Show(string title, string text, BelriNex.Model.Types.Resources reward, Action onCollect)
		{
			var instance = Instantiate();

			instance.Init(title, text, reward, onCollect);
			// Kept inactive until LoadShapeSprites calls back, so the popup never appears without
			// its shapes.
			instance.Active = false;

			ImageManager.LoadShapeSprites(instance.ShapesLeft, instance.ShapesRight, () =>
			{
				instance.Active = true;
				AudioSoundExt.Play(AudioSounds.Victory);
			});
		}

		public static void Show(string text, BelriNex.Model.Types.Resources reward, Action onCollect = null)
		{
			Show(LangUtils.Lang(DefaultTitleLangId), text, reward, onCollect);
		}

		public static bool CheckShowSamsungWelcomeReward(Action onCollect)
		{
			// Returns false and shows nothing when off the target platform or during the tutorial.
			if (!GamePlatform.Samsung ||
				QuestsUtils.InTutorial())
			{
				return false;
			}

			// All three conditions must hold: a client setting with this key exists, the tutorial
			// was completed less than one day ago, and the welcome quest is currently taken.
			if (Share.Client.ClientSettings("samsungWelcome") != null &&
				(User.Now - Quests.TutorialCompleteTime) < TimeSpan.FromDays(1) &&
				User.Pve.Quests.Taken.Contains(QuestsUtils.SamsungWelcomeQuest))
			{
				// Claiming happens only when the player presses OK. It closes the quest, collects
				// its configured reward, calls ShieldController.Set on the home layer, and then
				// runs the caller's callback.
				var complete = new Action(() =>
				{
					Share.Client.Pve.TapClose(QuestsUtils.SamsungWelcomeQuest);
					Share.Client.Pve.CollectReward(ConfigCity.Quest[QuestsUtils.SamsungWelcomeQuest]);

					Share.PrimaryScenes.HomeScene.Layer.ShieldController.Set();

					if (onCollect != null)
					{
						onCollect();
					}
				});

				Show(LangUtils.Lang("GetResources.SamsungWelcomeQuest"), ConfigCity.Quest[QuestsUtils.SamsungWelcomeQuest].Reward, complete);
				// True tells the caller the popup is showing and onCollect will run later rather
				// than now.
				return true;
			}

			return false;
		}
		#endregion
	}
}
