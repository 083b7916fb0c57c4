/*
 * Maps picture keys (names, ids, enum values) to resource paths held in SpriteLinks and passes
 * them to an ImageManager, which loads them into Image, RawImage, SpriteRenderer or material
 * slots. Single loads go straight to the manager. Batch loads go through a SyncImageLoader, which
 * collects several targets and runs one callback on Commit. Storage loads use the manager's
 * storage loader. A lookup routed through Load or Add that finds no path never reaches the
 * manager: the target is left as it is and any callback still runs, so callers' continuations do
 * not depend on every picture existing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Storage;
using Unity.ImageLoader;
using Unity.Utils.UiGraphics;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game
{
	/// <summary>
	/// Loads the game's pictures into their containers by name, from the resource paths that
	/// SpriteLinks holds, and unloads them again.
	/// </summary>
	public class ImageManagerWrapper
	{
		/// <summary>
		/// Shader texture property names. Both clan icon layers go into the same Image's material
		/// under these names.
		/// </summary>
		private const string ClanIconShapesTexture = "_MainTex";
		private const string ClanIconPatternTexture = "_PatternTex";

		private readonly ImageManager _manager;
		private readonly SpriteLinks _links;

		public ImageManagerWrapper(MonoBehaviour coroutiner, SpriteLinks links)
		{
			// The manager is given a predicate that returns true for every path.
			_manager = new ImageManager(coroutiner, path => true);
			_links = links;
		}

		public SyncImageLoader SyncLoader()
		{
			return _manager.GetSyncLoader();
		}

		public string NpcPath(string name)
		{
			return Find(_links.NpcPaths, name);
		}

		public bool ShopSpriteExists(string name)
		{
			return Find(_links.ShopItemPaths, name) != null;
		}

		private static string Find(PathItem[] items, string name)
		{
			// A null list or no match gives null. With duplicate names the first entry wins.
			var item = items == null ? null : items.FirstOrDefault(i => i.NameId == name);
			return item == null ? null : item.Path;
		}

		private static string Find(IndexedPathItem[] items, int id)
		{
			var item = items == null ? null : items.FirstOrDefault(i => i.Id == id);
			return item == null ? null : item.Path;
		}

		private static string At(string[] paths, int index)
		{
			// A negative or out-of-range index, or a null array, gives null instead of throwing.
			return paths != null && index >= 0 && index < paths.Length ? paths[index] : null;
		}

		private string TutorialPath(TutorialSprite sprite)
		{
			switch (sprite)
			{
				case TutorialSprite.Area1: return _links.TutorialArea1;
				case TutorialSprite.Area2: return _links.TutorialArea2;
				case TutorialSprite.Area3: return _links.TutorialArea3;
				case TutorialSprite.Arrow: return _links.TutorialArrow;
				case TutorialSprite.Hand: return _links.TutorialHand;
				case TutorialSprite.Hand3Fingers: return _links.TutorialHand3Fingers;
				case TutorialSprite.HandRotation: return _links.TutorialHandRotation;
				// Any value not listed maps to the mouse-button sprite.
				default: return _links.TutorialMouseRightButton;
			}
		}

		private string PveCampaignPath(PveCampaignSprite sprite)
		{
			switch (sprite)
			{
				case PveCampaignSprite.Island: return _links.PveCampaignIsland;
				case PveCampaignSprite.Factory: return _links.PveCampaignFactory;
				case PveCampaignSprite.FactoryRuined: return _links.PveCampaignFactoryRuined;
				case PveCampaignSprite.Lock: return _links.PveCampaignLock;
				// Any value not listed maps to the robot sprite.
				default: return _links.PveCampaignRobot;
			}
		}

		private LeagueIconElements LeagueGroup(int id)
		{
			// The first group whose icon list contains the id owns it, and all ids in a group
			// share that group's LeagueDecoration1.
			return _links.LeagueIcons == null ? null : _links.LeagueIcons.FirstOrDefault(g => Find(g.LeagueIconPaths, id) != null);
		}

		private string LeagueIconPath(int id)
		{
			var group = LeagueGroup(id);
			return group == null ? null : Find(group.LeagueIconPaths, id);
		}

		private string LeagueDecorationPath(int id)
		{
			var group = LeagueGroup(id);
			return group == null ? null : group.LeagueDecoration1;
		}

		private void Load(string path, Image image, Action callback = null)
		{
			// With no path the image is left alone, but the callback still runs at once.
			if (path == null)
			{
				if (callback != null) callback();
				return;
			}
			_manager.LoadImageForContainer(path, image, callback);
		}

		private static void Add(SyncImageLoader loader, string path, Image image, Action callback = null)
		{
			// A missing path adds nothing to the batch, and its callback runs at once, before the
			// batch commits.
			if (path != null)
				loader.Add(path, image, callback);
			else if (callback != null)
				callback();
		}

		#region Storage

		public void StoreImage(Image image, string path)
		{
			_manager.StoreLoadedImage(image, path, true);
		}

		public void StoreImage(RawImage image, string path)
		{
			_manager.StoreLoadedImage(image, path, true);
		}

		public void LoadTutorialImages(int stage)
		{
			// A negative stage loads nothing.
			if (stage < 0)
				return;
			// Every tutorial sprite is queued into one pack and committed together.
			foreach (TutorialSprite sprite in Enum.GetValues(typeof(TutorialSprite)))
				_manager.StorageLoader.AddSprite(TutorialPath(sprite));
			_manager.StorageLoader.PackDone().Commit();
		}

		public void StorageLoadLeagueIconImage(int id, bool decoration, Action callback)
		{
			var path = decoration ? LeagueDecorationPath(id) : LeagueIconPath(id);
			if (path == null)
			{
				if (callback != null) callback();
				return;
			}
			// The sprite is packed and committed on its own, and callback runs when that commit
			// finishes.
			_manager.StorageLoader.AddSprite(path).PackDone().Commit(callback);
		}

		#endregion

		#region Single loads

		public void LoadNpcSprite(string name, Image image, Action callback = null)
		{
			Load(NpcPath(name), image, callback);
		}

		public void LoadNpcSprite(string name, Image image1, Image image2, Action callback = null)
		{
			// Both images get the same path in one batch, and callback runs once for both.
			var path = NpcPath(name);
			var loader = SyncLoader();
			Add(loader, path, image1);
			Add(loader, path, image2);
			loader.Commit(callback);
		}

		public void LoadTutorialSprite(TutorialSprite sprite, Image image)
		{
			Load(TutorialPath(sprite), image);
		}

		public void LoadTutorialSprite(TutorialSprite sprite, SpriteRenderer renderer)
		{
			_manager.LoadImageForContainer(TutorialPath(sprite), renderer);
		}

		public void LoadQuestButtonSprite(string icon, Image image, Action callback)
		{
			Load(Find(_links.QuestButtonsPaths, icon), image, callback);
		}

		public void LoadShapeSprites(Image background)
		{
			// Each Image is filled with the atlas sprite whose name matches the Image object's own
			// name.
			_manager.LoadSpritesFromAtlas(_links.ShapesAtlasParams, new Dictionary<Image, string> { { background, background.name } });
		}

		public void LoadShapeSprites(Image left, Image right, Action callback)
		{
			_manager.LoadSpritesFromAtlas(_links.ShapesAtlasParams, new Dictionary<Image, string> { { left, left.name }, { right, right.name } }, callback);
		}

		public void LoadFightResultSprites(Image bgLeft, Image bgRight, Image skullLeft, Image skullRight, Action callback)
		{
			var containers = new Dictionary<Image, string>();
			// The dictionary is keyed by Image, so passing the same Image twice loads it once.
			foreach (var image in new[] { bgLeft, bgRight, skullLeft, skullRight })
				containers[image] = image.name;
			_manager.LoadSpritesFromAtlas(_links.FightResultAtlasParams, containers, callback);
		}

		public void LoadBaseAttackedSprite(Image image, Action callback)
		{
			Load(_links.BaseAttackedPath, image, callback);
		}

		public void LoadEnemiesBgSprite(Image image)
		{
			Load(_links.EnemiesBgPath, image);
		}

		public void LoadBattleStarSprite(Image image)
		{
			Load(_links.BattleStar, image);
		}

		public void LoadPrevNextButtonSprite(Image image)
		{
			Load(_links.PrevNextButton, image);
		}

		public void LoadPvpSprite(RawImage image, Action callback = null)
		{
			_manager.LoadImageForContainer(_links.PvpSpritePath, image, callback);
		}

		public void LoadPvpOrPveSprite(RawImage image, Action callback)
		{
			_manager.LoadImageForContainer(_links.PvpOrPveSpritePath, image, callback);
		}

		public void LoadWeaponSprite(WeaponType type, int id, int level, Image image)
		{
			// Spells are looked up by id. Other weapons are looked up by their description's name
			// among the shop items.
			Load(type == WeaponType.Spell ? Find(_links.SpellPaths, id) : Find(_links.ShopItemPaths, Share.ConfigCity.GetWeaponDescription(type, id).Name), image);
		}

		public void LoadShopSprite(string name, Image image, Action callback)
		{
			Load(Find(_links.ShopItemPaths, name), image, callback);
		}

		public void LoadGemsSprite(int packId, Image image)
		{
			Load(At(_links.ShopGemsPaths, packId), image);
		}

		public void LoadSpecialOfferIcon(int id, Image image, Action callback = null)
		{
			Load(At(_links.SpecialOfferIconPaths, id), image, callback);
		}

		public void LoadSpecialOfferProfitBgSprite(Image image)
		{
			Load(_links.SpecialOfferProfitBg, image);
		}

		public void LoadSpecialOfferStripeSprite(Image image)
		{
			Load(_links.SpecialOfferStripe, image);
		}

		public void LoadSpecialOfferBuilderAndGemsSprite(Image image)
		{
			Load(_links.SpecialOfferShopItem, image);
		}

		public void LoadRibbonSprites(Image[] images)
		{
			// Each ribbon is a separate load with no shared completion.
			foreach (var image in images)
				Load(_links.SpecialOfferPurpleRibbon, image);
		}

		public void LoadLeagueIconImage(Image image, Image decoration, int id, Action callback)
		{
			var loader = SyncLoader();
			Add(loader, LeagueIconPath(id), image);
			// The decoration is optional. With null, only the icon is loaded.
			if (decoration != null)
				Add(loader, LeagueDecorationPath(id), decoration);
			loader.Commit(callback);
		}

		public void SyncLoadLeagueIconImages(Image[] images, Image[] decorations, int firstId, Action callback)
		{
			var loader = SyncLoader();
			// Image i shows league firstId + i. For firstId 3, images[0] is league 3 and images[1]
			// is league 4. Decorations follow the same numbering.
			for (int i = 0; i < images.Length; i++)
				Add(loader, LeagueIconPath(firstId + i), images[i]);
			for (int i = 0; i < decorations.Length; i++)
				Add(loader, LeagueDecorationPath(firstId + i), decorations[i]);
			loader.Commit(callback);
		}

		public void LoadClanIconImages(Image flag, Action callback)
		{
			// Both layers go into the same flag's material, one per texture slot, and callback
			// waits for both.
			SyncLoader()
				.Add(_links.ClanIconShapes, flag, ClanIconShapesTexture)
				.Add(_links.ClanIconPattern, flag, ClanIconPatternTexture)
				.Commit(callback);
		}

		public void LoadWinLoseImages(bool win, Image left, Image right, Image shapesLeft, Image shapesRight, GraphicWithTextureAndSprite shine, Action callback)
		{
			var loader = SyncLoader();
			Add(loader, win ? _links.WinSpriteLPath : _links.LoseSpriteLPath, left);
			Add(loader, win ? _links.WinSpriteRPath : _links.LoseSpriteRPath, right);
			loader.Add(_links.ShapesAtlasParams, new Dictionary<Image, string> { { shapesLeft, shapesLeft.name }, { shapesRight, shapesRight.name } });
			// The shine texture is loaded only for a win.
			if (win)
				loader.Add(_links.ShineFlareBigTexture, shine);
			loader.Commit(callback);
		}

		public void LoadLinkLayerImages(Image girl, string npc, Image bonus, Action callback)
		{
			var loader = SyncLoader();
			Add(loader, NpcPath(npc), girl);
			// The bonus picture is gems pack 0.
			Add(loader, At(_links.ShopGemsPaths, 0), bonus);
			loader.Commit(callback);
		}

		/// <summary>
		/// The caller adds its own pictures to the returned loader and commits it.
		/// </summary>
		public SyncImageLoader LoadSpecialOfferImages(Image[] timerBackgrounds, Image[] gemsBunch, Image profitBg, Image backlight)
		{
			var loader = SyncLoader();
			foreach (var image in timerBackgrounds)
				Add(loader, _links.SpecialOfferPurpleRibbon, image);
			for (int i = 0; i < gemsBunch.Length; i++)
				Add(loader, At(_links.ShopGemsPaths, i), gemsBunch[i]);
			Add(loader, _links.SpecialOfferProfitBg, profitBg);
			Add(loader, _links.SpecialOfferBacklight, backlight);
			return loader;
		}

		#endregion

		#region Adding to a sync loader

		public void AddTutorialSpriteToLoad(SyncImageLoader loader, Image image, TutorialSprite sprite)
		{
			Add(loader, TutorialPath(sprite), image);
		}

		public void AddPveCampaighSpriteToLoad(SyncImageLoader loader, Image image, PveCampaignSprite sprite)
		{
			Add(loader, PveCampaignPath(sprite), image);
		}

		public void AddNpcSpriteToLoader(SyncImageLoader loader, Image image, string name)
		{
			Add(loader, NpcPath(name), image);
		}

		public void AddClanIconImageToLoader(SyncImageLoader loader, Image flag)
		{
			loader.Add(_links.ClanIconShapes, flag, ClanIconShapesTexture).Add(_links.ClanIconPattern, flag, ClanIconPatternTexture);
		}

		public void AddShopCategoryToLoad(SyncImageLoader loader, Image image, string category)
		{
			Add(loader, Find(_links.ShopCategoriePaths, category), image);
		}

		public void AddShopSpriteToLoad(SyncImageLoader loader, Image image, string name, Action callback = null)
		{
			Add(loader, Find(_links.ShopItemPaths, name), image, callback);
		}

		public void AddBuildingSpriteToLoad(SyncImageLoader loader, Image image, string name)
		{
			Add(loader, Find(_links.ShopItemPaths, name), image);
		}

		public void AddShopResourceSpriteToLoad(SyncImageLoader loader, Image image, int packId, Action callback = null)
		{
			Add(loader, At(_links.ShopResourcesPaths, packId), image, callback);
		}

		public void AddGoldSpriteToLoad(SyncImageLoader loader, Image image)
		{
			// The pack is the one GetGoldPackIdByAmount returns for an amount of zero.
			Add(loader, At(_links.ShopResourcesPaths, SpecialOfferUtils.GetGoldPackIdByAmount(0)), image);
		}

		public void AddGemsSpriteToLoad(SyncImageLoader loader, Image image, int packId, Action callback = null)
		{
			Add(loader, At(_links.ShopGemsPaths, packId), image, callback);
		}

		public void AddShieldToLoad(SyncImageLoader loader, Image image, int id, Action callback = null)
		{
			Add(loader, At(_links.ShopShieldPaths, id), image, callback);
		}

		public void AddSpecialOfferStripe(SyncImageLoader loader, Image image)
		{
			Add(loader, _links.SpecialOfferStripe, image);
		}

		#endregion

		#region Unload

		public void UnloadSpriteFromImage(Image image, bool forceUnload = false, bool silent = false, float delay = 1f, Action callback = null)
		{
			// A null image is ignored. The default delay is 1, with no forcing and no silence.
			if (image != null)
				_manager.UnloadImageFromContainer(image, delay, forceUnload, silent, callback);
		}

		public void UnloadSpritesFromImages(params Image[] images)
		{
			// Each image is unloaded with the defaults of UnloadSpriteFromImage.
			foreach (var image in images)
				UnloadSpriteFromImage(image);
		}

		public void UnloadSpriteFromSpriteRenderer(SpriteRenderer renderer, bool forceUnload = false)
		{
			_manager.UnloadImageFromContainer(renderer, 1f, forceUnload);
		}

		public void UnloadSpriteFromTexture(RawImage image)
		{
			_manager.UnloadImageFromContainer(image);
		}

		public void UnloadFromGraphic(GraphicWithTextureAndSprite graphic)
		{
			_manager.UnloadImageFromContainer(graphic);
		}

		public void UnloadClanIconImages(Image flag)
		{
			// Both material slots that LoadClanIconImages fills are released.
			_manager.UnloadImageFromMaterial(flag, ClanIconShapesTexture);
			_manager.UnloadImageFromMaterial(flag, ClanIconPatternTexture);
		}

		public void UnloadUnusedImages(bool unloadStorage = false)
		{
			_manager.UnloadUnusedImages(unloadStorage);
		}

		#endregion
	}
}
