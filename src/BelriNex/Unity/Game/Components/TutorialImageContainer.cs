/*
 * Loads a tutorial sprite of the chosen Type into this object's Image or SpriteRenderer through
 * Share.ImageManager while enabled. It releases the sprite on disable, and releases it with a true
 * flag on destroy. Three inspector buttons fill in both references from the same object and pick
 * the Arrow, Hand or Area1 type. In each method the Image takes priority over the SpriteRenderer.
 */
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Components
{
	public class TutorialImageContainer : MonoBehaviour
	{
		public Image Image;
		public SpriteRenderer SpriteRenderer;
		public TutorialSprite Type;

		/// <summary>
		/// Each button attribute names one of the FindComponents methods below.
		/// </summary>
		[ButtonAttribute("FindComponents1")]
		public bool InitArrow;
		[ButtonAttribute("FindComponents2")]
		public bool InitHand;
		[ButtonAttribute("FindComponents3")]
		public bool InitArea;

		public void FindComponents1()
		{
			Image = GetComponent<Image>();
			SpriteRenderer = GetComponent<SpriteRenderer>();
			Type = TutorialSprite.Arrow;
		}
		public void FindComponents2()
		{
			Image = GetComponent<Image>();
			SpriteRenderer = GetComponent<SpriteRenderer>();
			Type = TutorialSprite.Hand;
		}
		public void FindComponents3()
		{
			Image = GetComponent<Image>();
			SpriteRenderer = GetComponent<SpriteRenderer>();
			Type = TutorialSprite.Area1;
		}

		void OnEnable()
		{
			Load();
		}
		void OnDisable()
		{
			Unload();
		}
		void OnDestroy()
		{
			UnloadNow();
		}

		public void Load()
		{
			if (Share.ImageManager == null)
				return;

			if (Image != null)
			{
				Share.ImageManager.LoadTutorialSprite(Type, Image);
			}
			else if (SpriteRenderer != null)
			{
				Share.ImageManager.LoadTutorialSprite(Type, SpriteRenderer);
			}
		}

		public void Unload()
		{
			if (Share.ImageManager == null)
				return;

			if (Image != null)
			{
				Share.ImageManager.UnloadSpriteFromImage(Image);
			}
			else if (SpriteRenderer != null)
			{
				Share.ImageManager.UnloadSpriteFromSpriteRenderer(SpriteRenderer);
			}
			else
			{
				// With no target set there is no specific sprite to release, so the manager is
				// asked to drop unused images instead.
				Share.ImageManager.UnloadUnusedImages();
			}
		}

		public void UnloadNow()
		{
			if (Share.ImageManager == null)
				return;

			if (Image != null)
			{
				Share.ImageManager.UnloadSpriteFromImage(Image, true);
			}
			else if (SpriteRenderer != null)
			{
				Share.ImageManager.UnloadSpriteFromSpriteRenderer(SpriteRenderer, true);
			}
			else
			{
				Share.ImageManager.UnloadUnusedImages();
			}
		}
	}
}
