/*
 * Shows a tutorial hand-and-trail hint for eight seconds. LoadAndActivate queues both sprites on
 * one loader and activates the object when the loader commits. OnEnable stamps the start time and
 * counts the showing, Update hides the hint after eight seconds, and OnDisable unloads both
 * sprites.
 */
using static global::BelriNex.Unity.Game.Share;
using Unity.ImageLoader;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public class TipHandController : MonoBehaviour
	{
		public Image Trail;
		public Image Hand;
		public int Counter { get; set; }

		private float _startTime;

		public void LoadAndActivate()
		{
			var loader = Share.ImageManager.SyncLoader();
			Share.ImageManager.AddTutorialSpriteToLoad(loader, Hand, TutorialSprite.Hand);
			Share.ImageManager.AddTutorialSpriteToLoad(loader, Trail, TutorialSprite.Area2);
			loader.Commit(OnLoaded);
		}

		private void OnLoaded()
		{
			gameObject.SetActive(true);
		}

		public void Update()
		{
			// _startTime is zero while the hint is disabled, so the timeout only runs between
			// OnEnable and OnDisable.
			if (_startTime > 0 && Time.time > _startTime + 8)
			{
				gameObject.SetActive(false);
			}
		}

		public void OnEnable()
		{
			_startTime = Time.time;
			Counter++;
		}

		public void OnDisable()
		{
			_startTime = 0;
			Share.ImageManager.UnloadSpriteFromImage(Hand);
			Share.ImageManager.UnloadSpriteFromImage(Trail);
		}
	}
}
