/*
 * Editor-side component that mirrors inspector-assigned sprites and textures into a SpriteLinks
 * component as path strings. Link walks every field in turn: LinkAsset handles single assets, the
 * LinkAssets overloads handle arrays, and LinkAtlasAssets handles atlas textures. LinkAsset and
 * the LinkAssets overloads get each path from ResourcesUtils.AssetPath. Array outputs are rebuilt
 * on every call with the same length and order as the inputs, and NameId or Id is carried across
 * so runtime code can find entries by key. Links must be set before Link runs; otherwise Link logs
 * an error and writes nothing.
 */
using System;
using Unity.ImageLoader;
using UnityEngine;

namespace BelriNex.Unity.Game.Storage
{
	public class SpriteLinker : MonoBehaviour
	{
		/// <summary>
		/// Destination for every path written by Link. Its fields map one-to-one onto the asset
		/// fields below, some under other names, e.g. TutorialArea1Sprite goes to TutorialArea1.
		/// </summary>
		public SpriteLinks Links;

		/// <summary>
		/// Sprite paired with a string key; the key is copied unchanged into the matching PathItem,
		/// and SpriteItemUtils.GetSprite finds sprites by it.
		/// </summary>
		[Serializable]
		public class SpriteItem
		{
			public string NameId;
			public Sprite Sprite;
		}

		/// <summary>
		/// Sprite paired with an integer key, which is copied into an IndexedPathItem.
		/// </summary>
		[Serializable]
		public class IndexedSpriteItem
		{
			public int Id;
			public Sprite Sprite;
		}

		[Space(20)]
		public Sprite WinSpriteL;
		public Sprite WinSpriteR;
		public Sprite LoseSpriteL;
		public Sprite LoseSpriteR;
		[Space(10)]
		public Texture2D LoadingTexture;
		public Sprite Logo;
		[Space(10)]
		public Texture2D ShapesAtlas;
		[Space(10)]
		public Sprite BaseAttacked;
		[Space(10)]
		public SpriteItem[] NpcSprites;
		[Space(10)]
		public Sprite EnemiesBg;
		[Space(10)]
		public IndexedSpriteItem[] SpellSprites;
		[Space(10)]
		public SpriteItem[] ShopItemSprites;
		public Sprite[] ResourcesSprites;
		public Sprite[] GemsSprites;
		public Sprite[] ShieldSprites;
		public SpriteItem[] ShopCategoriesSprites;
		[Space(10)]
		public Texture2D PvpSprite;
		public Texture2D PvpOrPveSprite;
		[Space(10)]
		public Sprite TutorialArea1Sprite;
		public Sprite TutorialArea2Sprite;
		public Sprite TutorialArea3Sprite;
		public Sprite TutorialArrowSprite;
		public Sprite TutorialHandSprite;
		public Sprite TutorialHand3FingersSprite;
		public Sprite TutorialHandRotationSprite;
		public Sprite TutorialMouseRightButton;
		[Space(10)]
		public Sprite BattleStarSprite;
		[Space(10)]
		public Sprite PrevNextButtonSprite;
		[Space(10)]
		public Texture ShineFlareBigTexture;
		[Space(10)]
		public Texture2D FightResultAtlas;
		[Space(10)]
		public Sprite PveCampaignIslandSprite;
		public Sprite PveCampaignFactorySprite;
		public Sprite PveCampaignFactoryRuinedSprite;
		public Sprite PveCampaignLockSprite;
		public Sprite PveCampaignRobotSprite;
		[Space(10)]
		public SpriteItem[] QuestButtonsSprites;
		public Sprite SpecialOfferProfitSprite;
		public Sprite SpecialOfferStripeSprite;
		public Sprite SpecialOfferPurpleRibbonSprite;
		public Sprite SpecialOfferBacklightSprite;
		public Sprite SpecialOfferShopItemSprite;
		public Sprite[] SpecialOfferIconSprites;
		/// <summary>
		/// One group of league icons plus two decoration sprites; each group becomes the
		/// LeagueIconElements entry at the same index in Links.LeagueIcons.
		/// </summary>
		[Serializable]
		public class LeagueIconItems
		{
			public IndexedSpriteItem[] LeagueIconSprites;
			public Sprite LeagueDecoration1;
			public Sprite LeagueDecoration2;
		}
		public LeagueIconItems[] LeagueIconItemses;
		public Texture ClanIconShapes;
		public Texture ClanIconPatterns;

		[Space(15)]
		[Button("Link")]
		public bool LinkObjs;

		public void Link()
		{
			// Checked first because every later line writes through Links; a missing target aborts
			// the whole pass.
			if (Links == null)
			{
				Debug.LogErrorFormat("Sprites manager is not set");
				return;
			}

			// The out parameter replaces the stored value unconditionally, so unlike the sound
			// export an empty result clears the previous path.
			LinkAsset(WinSpriteL, out Links.WinSpriteLPath);
			LinkAsset(WinSpriteR, out Links.WinSpriteRPath);
			LinkAsset(LoseSpriteL, out Links.LoseSpriteLPath);
			LinkAsset(LoseSpriteR, out Links.LoseSpriteRPath);

			LinkAsset(LoadingTexture, out Links.LoadingTexturePath);
			LinkAsset(Logo, out Links.LogoSpritePath);
			// Atlas textures go through LinkAtlasAssets, which assigns the referenced
			// AtlasStorageParameters field in Links directly.
			LinkAtlasAssets(ShapesAtlas, ref Links.ShapesAtlasParams);
			LinkAsset(BaseAttacked, out Links.BaseAttackedPath);

			// The overload is chosen by element type: SpriteItem gives PathItem[],
			// IndexedSpriteItem gives IndexedPathItem[], and plain Sprite[] gives string[]. A null
			// inspector array makes that overload throw on Length, which aborts the remaining
			// links.
			LinkAssets(NpcSprites, out Links.NpcPaths);
			LinkAsset(EnemiesBg, out Links.EnemiesBgPath);
			LinkAssets(SpellSprites, out Links.SpellPaths);
			LinkAssets(ShopItemSprites, out Links.ShopItemPaths);
			LinkAssets(ResourcesSprites, out Links.ShopResourcesPaths);
			LinkAssets(GemsSprites, out Links.ShopGemsPaths);
			LinkAssets(ShieldSprites, out Links.ShopShieldPaths);
			LinkAssets(ShopCategoriesSprites, out Links.ShopCategoriePaths);
			
			LinkAsset(PvpSprite, out Links.PvpSpritePath);
			LinkAsset(PvpOrPveSprite, out Links.PvpOrPveSpritePath);
			LinkAsset(TutorialArea1Sprite, out Links.TutorialArea1);
			LinkAsset(TutorialArea2Sprite, out Links.TutorialArea2);
			LinkAsset(TutorialArea3Sprite, out Links.TutorialArea3);
			LinkAsset(TutorialArrowSprite, out Links.TutorialArrow);
			LinkAsset(TutorialHandSprite, out Links.TutorialHand);
			LinkAsset(TutorialHand3FingersSprite, out Links.TutorialHand3Fingers);
			LinkAsset(TutorialHandRotationSprite, out Links.TutorialHandRotation);
			LinkAsset(TutorialMouseRightButton, out Links.TutorialMouseRightButton);
			LinkAsset(BattleStarSprite, out Links.BattleStar);
			LinkAsset(ShineFlareBigTexture, out Links.ShineFlareBigTexture);
			LinkAtlasAssets(FightResultAtlas, ref Links.FightResultAtlasParams);
			
			LinkAsset(PrevNextButtonSprite, out Links.PrevNextButton);
			
			LinkAsset(PveCampaignIslandSprite, out Links.PveCampaignIsland);
			LinkAsset(PveCampaignFactorySprite, out Links.PveCampaignFactory);
			LinkAsset(PveCampaignFactoryRuinedSprite, out Links.PveCampaignFactoryRuined);
			LinkAsset(PveCampaignLockSprite, out Links.PveCampaignLock);
			LinkAsset(PveCampaignRobotSprite, out Links.PveCampaignRobot);

			LinkAssets(QuestButtonsSprites, out Links.QuestButtonsPaths);
			
			LinkAsset(SpecialOfferProfitSprite, out Links.SpecialOfferProfitBg);
			LinkAsset(SpecialOfferStripeSprite, out Links.SpecialOfferStripe);
			LinkAsset(SpecialOfferPurpleRibbonSprite, out Links.SpecialOfferPurpleRibbon);
			LinkAsset(SpecialOfferBacklightSprite, out Links.SpecialOfferBacklight);
			LinkAsset(SpecialOfferShopItemSprite, out Links.SpecialOfferShopItem);
			LinkAssets(SpecialOfferIconSprites, out Links.SpecialOfferIconPaths);
			
			// The league array is reallocated to the inspector length, so removing a group in the
			// inspector also removes it from Links; each element is a fresh LeagueIconElements
			// filled field by field.
			Links.LeagueIcons = new LeagueIconElements[LeagueIconItemses.Length];
			for (int i = 0; i < LeagueIconItemses.Length; i++)
			{
				LeagueIconItems leagueIconItems = LeagueIconItemses[i];
				LeagueIconElements leagueIconElement = new LeagueIconElements();
				LinkAssets(leagueIconItems.LeagueIconSprites, out leagueIconElement.LeagueIconPaths);
				LinkAsset(leagueIconItems.LeagueDecoration1, out leagueIconElement.LeagueDecoration1);
				LinkAsset(leagueIconItems.LeagueDecoration2, out leagueIconElement.LeagueDecoration2);
				Links.LeagueIcons[i] = leagueIconElement;
			}
			
			LinkAsset(ClanIconShapes, out Links.ClanIconShapes);
			LinkAsset(ClanIconPatterns, out Links.ClanIconPattern);
		}

		/// <summary>
		/// Takes UnityEngine.Object so the same helper serves Sprite, Texture and Texture2D fields.
		/// </summary>
		static void LinkAsset(UnityEngine.Object image, out string path)
		{
			path = ResourcesUtils.AssetPath(image);
		}

		/// <summary>
		/// Output index i always corresponds to input index i: items with NameIds "a" then "b"
		/// produce two PathItems with those NameIds in that order, each Path taken from AssetPath
		/// of its sprite.
		/// </summary>
		static void LinkAssets(SpriteItem[] imageItems, out PathItem[] paths)
		{
			paths = new PathItem[imageItems.Length];
			for (var i = 0; i < imageItems.Length; i++)
			{
				string path;
				LinkAsset(imageItems[i].Sprite, out path);
				paths[i] = new PathItem
				{
					NameId = imageItems[i].NameId,
					Path = path,
				};
			}
		}

		static void LinkAssets(IndexedSpriteItem[] imageItems, out IndexedPathItem[] paths)
		{
			paths = new IndexedPathItem[imageItems.Length];
			for (var i = 0; i < imageItems.Length; i++)
			{
				string path;
				LinkAsset(imageItems[i].Sprite, out path);
				paths[i] = new IndexedPathItem
				{
					Id = imageItems[i].Id,
					Path = path,
				};
			}
		}

		/// <summary>
		/// Plain sprite arrays keep no key, so runtime code must rely on position: path i belongs
		/// to sprite i.
		/// </summary>
		static void LinkAssets(Sprite[] images, out string[] paths)
		{
			paths = new string[images.Length];

			for (var i = 0; i < images.Length; i++)
			{
				var image = images[i];
				string path;
				LinkAsset(image, out path);
				paths[i] = path;
			}
		}

		/// <summary>
		/// Treats zero or negative as unset: value 0 with source 2048 becomes 2048, while value
		/// 1024 stays 1024.
		/// </summary>
		static void FixAtlasMaxSize(int source, ref int value)
		{
			if (value <= 0)
			{
				value = source;
			}
		}

		static void LinkAtlasAssets(Texture2D atlas, ref AtlasStorageParameters atlasParams)
		{
			atlasParams = null;
		}
	}
}
