/*
 * Scene that loads the intro prefab from bundles, places it under its root, and closes when the
 * intro's controller reports that the animation is done. PreloadScene freezes the UI while it
 * loads, and OnBundlesLoaded lifts the freeze and runs the stored callback. Unload destroys the
 * instance and clears the bundle links, both when the intro ends and when the scene leaves the
 * stack.
 */
using System;
using Unity.Bundles;
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Intro {
	public class IntroScene : SceneBase {
		private Action _onPreloadDone;
		private GameObject _intoMovie;

		public bool Played { get; set; }

		public bool AllBundlesLoaded {
			get {
				var ll = Share.PrefabLinks.IntroLinks;
				// Also needs the placed intro instance, so loaded bundles on their own still go
				// through the load path.
				return ll != null && ll.AllBundlesLoaded && _intoMovie != null;
			}
		}

		public IntroScene()
			: base("Intro", BackingSceneMode.Generate) {
		}

		public void PreloadScene(Action onDone) {
			if (AllBundlesLoaded) {
				if (onDone != null) onDone();
			}
			else {
				// Freeze id 5 is released by Unfreeze(5) in OnBundlesLoaded. A second call before
				// loading finishes replaces the stored callback.
				Share.UiEngine.Freezer.Freeze(5, false);
				Share.UiEngine.Freezer.SetLoadingTimeout(1.2f);
				_onPreloadDone = onDone;
				Share.PrefabLinks.IntroLinks.LoadMainPrefab(OnBundlesLoaded);
			}
		}

		public void Unload() {
			if (_intoMovie != null) {
				UnityEngine.Object.Destroy(_intoMovie);
				_intoMovie = null;
			}

			Share.PrefabLinks.IntroLinks.Clear();
		}

		protected override void Init() {
		}

		protected override IInputState CreateInputState(System.Collections.Generic.IList<global::Unity.GameEngine.Touch> touches) {
			return null;
		}

		protected override void OnActivated() {
			// The 3D camera stays off while the intro is active; OnDeactivated turns it back on.
			Share.Graphics.Camera3D.Enabled = false;
			base.OnActivated();
			Share.Graphics.SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.Intro, 0);
			Share.Graphics.SwitchBackgroundLightTo(BackgroundEnvironment.BackgroundType.Intro, 0, 1, -1f);
			Share.PrefabLinks.BgScript.SetSwitchPercent(BackgroundEnvironment.BackgroundType.Intro, 0f);
		}

		protected override void OnDeactivated() {
			base.OnDeactivated();
			Share.Graphics.Camera3D.Enabled = true;
		}

		protected override void OnExitSceneStack() {
			base.OnExitSceneStack();
			Unload();
		}

		void OnBundlesLoaded(string prefabname, UnityEngine.Object prefab) {
			var gameObject = prefab as GameObject;
			// A second load result creates no second intro, but it still unfreezes the UI and runs
			// the callback.
			if (gameObject != null && _intoMovie == null) {
				_intoMovie = UnityEngine.Object.Instantiate(gameObject, Root.transform);
				var controller = _intoMovie.GetComponent<IMainIntroController>();
				if (controller != null) {
					controller.SetAction(OnAnimationDone, StartBackgroundColorLerp);
				}
				else {
					Debug.LogError("Undefined MainIntroController at " + prefab);
				}
			}
			Share.UiEngine.Freezer.Unfreeze(5);
			if (_onPreloadDone != null) {
				_onPreloadDone();
			}
		}

		void StartBackgroundColorLerp(float duration) {
		}

		protected override void BackButtonPressed() {
		}

		void OnAnimationDone() {
			Played = true;
			// If the tutorial start quest is taken, a close request for it is sent when the intro
			// ends.
			if (Share.Quests.IsTaken(QuestsUtils.TutorialStartQuest)) {
				Share.Client.Pve.TapClose(QuestsUtils.TutorialStartQuest, true);
			}
			Close(); Unload();
		}
	}
}
