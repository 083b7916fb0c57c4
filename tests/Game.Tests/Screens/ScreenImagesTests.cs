/*
 * Checks the NPC path of the image manager: a name found in the sprite links loads the sprite
 * registered at its path into an Image and calls back, unloading clears the Image, and an unlisted
 * name leaves the Image empty.
 */
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Screens
{
	public class ScreenImagesTests
	{
		/// <summary>
		/// Ten steps of 0.5 each, so loads and unloads that finish over later frames are done
		/// before the asserts look.
		/// </summary>
		private static void Frames()
		{
			for (var i = 0; i < 10; i++)
				FrameLoop.Step(0.5f);
		}

		[Fact]
		public void AnNpcPictureComesByItsNameFromTheLinkedPathAndGoesWhenUnloaded()
		{
			var links = new GameObject("sprites").AddComponent<SpriteLinks>();
			links.NpcPaths = new[] { new PathItem { NameId = "helper_1", Path = "npc/helper_1" } };
			var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
			Resources.Register("npc/helper_1", sprite);
			var images = new ImageManagerWrapper(links, links);
			var girl = new GameObject("girl").AddComponent<Image>();

			var loaded = false;
			images.LoadNpcSprite("helper_1", girl, () => loaded = true);
			Frames();
			Assert.True(loaded);
			Assert.Same(sprite, girl.sprite);

			images.UnloadSpriteFromImage(girl, true);
			Frames();
			Assert.Null(girl.sprite);

			var other = new GameObject("other").AddComponent<Image>();
			var answered = false;
			// No frames are stepped before the assert, so the callback for a name with no linked
			// path must already have run when LoadNpcSprite returns.
			images.LoadNpcSprite("nobody", other, () => answered = true);
			Assert.True(answered);
			Assert.Null(other.sprite);
		}
	}
}
