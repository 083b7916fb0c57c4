/*
 * Runtime-side store of asset paths and atlas parameters, filled by SpriteLinker.Link, plus the
 * small serializable records used for keyed and indexed path lists. It holds strings and
 * AtlasStorageParameters, not the assets themselves.
 */
using System;
using Unity.ImageLoader;
using UnityEngine;

namespace BelriNex.Unity.Game.Storage
{
	public class SpriteLinks : MonoBehaviour
	{
		/// <summary>
		/// SpriteLinker.Link assigns every field below, so values typed in here by hand are
		/// replaced on the next link.
		/// </summary>
		[Header("Не настраивать вручную! (см Assets/Editor/SpriteLinker)")]
		public string WinSpriteLPath;
		public string WinSpriteRPath;
		public string LoseSpriteLPath;
		public string LoseSpriteRPath;
		public string LoadingTexturePath;
		public string LogoSpritePath;
		public AtlasStorageParameters ShapesAtlasParams;
		public string BaseAttackedPath;
		public PathItem[] NpcPaths;
		public string EnemiesBgPath;
		public IndexedPathItem[] SpellPaths;
		public PathItem[] ShopItemPaths;
		/// <summary>
		/// Unkeyed lists: entry i is the path of sprite i in the linker's matching array.
		/// </summary>
		public string[] ShopResourcesPaths;
		public string[] ShopGemsPaths;
		public string[] ShopShieldPaths;

        public PathItem[] ShopCategoriePaths;

		public string PvpSpritePath;
		public string PvpOrPveSpritePath;

		public string TutorialArea1;
		public string TutorialArea2;
		public string TutorialArea3;
		public string TutorialArrow;
		public string TutorialHand;
		public string TutorialHand3Fingers;
		public string TutorialHandRotation;
		public string TutorialMouseRightButton;

		public string BattleStar;
		public string PrevNextButton;

		public string ShineFlareBigTexture;
		public AtlasStorageParameters FightResultAtlasParams;

		public string PveCampaignIsland;
		public string PveCampaignFactory;
		public string PveCampaignFactoryRuined;
		public string PveCampaignLock;
		public string PveCampaignRobot;

		public PathItem[] QuestButtonsPaths;

		public string SpecialOfferProfitBg;
		public string SpecialOfferStripe;
		public string SpecialOfferPurpleRibbon;
		public string SpecialOfferBacklight;
		public string SpecialOfferShopItem;
		public string[] SpecialOfferIconPaths;
		/// <summary>
		/// One element per league group, in inspector order.
		/// </summary>
		public LeagueIconElements[] LeagueIcons;
		public string ClanIconShapes;
		public string ClanIconPattern;
	}

	/// <summary>
	/// Paths for one league group: indexed icon paths plus two decoration paths.
	/// </summary>
	[Serializable]
	public class LeagueIconElements
	{
		public IndexedPathItem[] LeagueIconPaths;
		public string LeagueDecoration1;
		public string LeagueDecoration2;
	}

	/// <summary>
	/// String-keyed path, produced from a SpriteLinker.SpriteItem with the same NameId.
	/// </summary>
	[Serializable]
	public class PathItem
	{
		public string NameId;
		public string Path;
	}

	/// <summary>
	/// Integer-keyed path, produced from a SpriteLinker.IndexedSpriteItem with the same Id.
	/// </summary>
	[Serializable]
	public class IndexedPathItem
	{
		public int Id;
		public string Path;
	}
}
