/*
 * Drives the first loading screen. Start stamps the start time and sets the loading label. Each
 * Update then waits until the company-logo overlay is hidden, sets up the rotating hints once,
 * swaps the hint every HintDuration seconds, and shows bundle download progress as a fill bar and
 * a percentage. OnExit passes the screen's images to ImageManager and clears them: the NPC images
 * on web, and the logo and background elsewhere. The WebImages and RegularImages button fields let
 * the editor preview either image set through ShowImages.
 */
using System;
using UnityEngine;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Unity.GameEngine;
using Unity.Bundles;
using Unity.Localization;
using Unity.Utils;
using BelriNex.Model.Config;
using static BelriNex.Unity.Game.Share;
using Unity.Social;

namespace BelriNex.Unity.Game.Ui
{
	public class FirstLoadingLayer : MonoBehaviour
	{
		/// <summary>
		/// Seconds between hint changes; also passed to LoadingLayer.InitHints.
		/// </summary>
		public float HintDuration = 9.0f;
		public TextMeshProUGUI Label;
		public TextMeshProUGUI Hint;
		public Image ProgressBar;
		public GameObject RegularImagesRoot;
		public RawImage Background;
		public Image Logo;
		public GameObject WebImagesRoot;
		public GameObject CompanyLogoRoot;
		public Image Robot2Image;
		public Image Helper1Image;
		public Image Helper2Image;
		public Image RushailoImage;

		private float _lastHintTime;
		private List<int> _hints;
		private int _hintIndex;
		/// <summary>
		/// Set by the first Update that gets past the logo check, so hint setup runs once and only
		/// after the overlay is gone.
		/// </summary>
		private bool _firstStart;
		private float _startPercentTime;
		/// <summary>
		/// Last percentage written to the UI. It starts at 0, so the label keeps its plain text
		/// until progress reaches at least 1%.
		/// </summary>
		private int _prevPercent;

		public DateTime StartTime { get; private set; }

		#region LCS

		public void Start()
		{
			StartTime = DateTime.UtcNow;

			Label.text = LangUtils.Lang("Loading.Loading");

			if (CompanyLogoRoot != null)
			{
				// The logo overlay is shown only on mobile; while it stays active, Update does
				// nothing.
				CompanyLogoRoot.SetActive(Platform.Android || Platform.IPhone);
			}
		}

		[Button("SetWebImages")]
		public bool WebImages;

		[Button("SetRegularImages")]
		public bool RegularImages;

		public void SetWebImages()
		{
			ShowImages(true);
		}

		public void SetRegularImages()
		{
			ShowImages(false);
		}

		private void ShowImages(bool web)
		{
			WebImagesRoot.SetActive(web);
			RegularImagesRoot.SetActive(!web);
		}

		public void Update()
		{
			if (CompanyLogoRoot != null && CompanyLogoRoot.activeSelf)
			{
				return;
			}

			if (!_firstStart)
			{
				_firstStart = true;
				_startPercentTime = Time.realtimeSinceStartup;

				LoadingLayer.InitHints(Hint, ref _hints, HintDuration, ref _lastHintTime, false);
			}

			// Uses Time.time, the same clock that UpdateHint stamps.
			if ((Time.time - _lastHintTime) > HintDuration)
			{
				UpdateHint();
			}

			// Progress counts as 0 when nothing is downloading, and the cast truncates. For
			// example, DownloadProgress 0.437 gives 43, a fill of 0.43 and the label "(43%)".
			var percent = (int)((BundleUtils.HasDownloading ? BundleUtils.DownloadProgress : 0.0f) * 100);
			// The label is rebuilt only when the whole percent changes, not every frame.
			if (percent != _prevPercent)
			{
				ProgressBar.fillAmount = percent * 0.01f;

				Label.text = LangUtils.Lang("Loading.Loading") + " (" + percent + "%)";

				_prevPercent = percent;
			}
		}

		public void OnExit()
		{
			if (Platform.Web)
			{
				ImageManager.StoreImage(Robot2Image, ImageManager.NpcPath("robot2"));
				ImageManager.StoreImage(Helper1Image, ImageManager.NpcPath("helper_1"));
				ImageManager.StoreImage(Helper2Image, ImageManager.NpcPath("helper_2"));
				ImageManager.StoreImage(RushailoImage, ImageManager.NpcPath("rushailo"));

				// Cleared once StoreImage has been given each image, so the layer stops
				// referencing them.
				Robot2Image.sprite = null;
				Helper1Image.sprite = null;
				Helper2Image.sprite = null;
				RushailoImage.sprite = null;
			}
			else
			{
				ImageManager.StoreImage(Logo, Share.PrefabLinks.SpritesLinks.LogoSpritePath);
				ImageManager.StoreImage(Background, Share.PrefabLinks.SpritesLinks.LoadingTexturePath);

				Logo.sprite = null;
				Background.texture = null;
			}
		}
		#endregion

		private void UpdateHint()
		{
			_lastHintTime = Time.time;

			if (_hints != null && _hints.Count > 0)
			{
				// Wraps to the first hint, so hints cycle in the order InitHints stored them.
				if (_hintIndex >= _hints.Count)
				{
					_hintIndex = 0;
				}

				// Each stored hint number builds a localisation key such as Loader.Hint3.
				Hint.text = global::Unity.Localization.Lang.Instance[string.Format("Loader.Hint{0}", _hints[_hintIndex])];

				_hintIndex++;
			}
		}
	}
}
