/*
 * Hides the scene's root object and shows a loading freezer while building bundles are still
 * downloading, then restores both once they arrive. Subclasses call CheckBundlesLoaded when
 * starting and poll CheckBundlesReady until it returns true; deactivation always clears the wait.
 */
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game
{
	public abstract class SceneWithBundles : SceneBase
	{
		private bool _waitDownloadBundles;

        protected SceneWithBundles(string name, 
            BackingSceneMode backing) : base(name, backing)
        {
        }

        protected bool WaitDownloadBundles
		{
			get { return _waitDownloadBundles; }
			set
			{
				// Repeated assignments of the same value are ignored, so ShowLoading and
				// HideLoading stay paired under the BundleScene lock.
				if (_waitDownloadBundles == value)
					return;
				_waitDownloadBundles = value;
				Root.SetActive(!value);
				if (value)
					Share.UiEngine.Freezer.ShowLoading(UiFreezerLock.BundleScene);
				else
					Share.UiEngine.Freezer.HideLoading(UiFreezerLock.BundleScene);
			}
		}
		
		protected void CheckBundlesLoaded()
		{
			if (!Share.PrefabLinks.BuildingBundlesLoaded)
				WaitDownloadBundles = true;
		}

		protected bool CheckBundlesReady()
		{
			// Only the first true result after a wait clears it; while bundles are missing it
			// keeps returning false and the root stays hidden.
			if (WaitDownloadBundles)
			{
				if (!Share.PrefabLinks.BuildingBundlesLoaded)
					return false;
				WaitDownloadBundles = false;
			}
			return true;
		}

		protected override void OnDeactivated()
		{
			WaitDownloadBundles = false;
			base.OnDeactivated();
		}
	}
}
