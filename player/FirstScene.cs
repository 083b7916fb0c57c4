// Does Unity's part for the game's first scene: the camera, the Main object with its inspector
// fields, its UiCanvas and EventSystem children, and the Config prefab with PrefabLinks and the
// *Links components. Where a prefab is asked for, a blank placeholder carrying the right
// component stands in; its fields that hold Unity objects get blank objects of those types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Components.Pve;
using BelriNex.Unity.Game.Components.Ui;
using BelriNex.Unity.Game.Storage;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Home.Offer;
using BelriNex.Unity.Game.Ui.Intro;
using BelriNex.Unity.Game.Ui.Pve;
using Unity.Bundles;
using TMPro;
using Unity.GameEngine;
using Unity.Sounds;
using Unity.Utils.Animations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Player
{
    public static class FirstScene
    {
        private static readonly Type[] LinkTypes =
        {
            typeof(AudioLinks), typeof(BackgroundEnvironment), typeof(BuildingLinks), typeof(CreaturesLinks), typeof(IntroLinks),
            typeof(PrefabBattleLinks), typeof(PveLinks), typeof(SpriteLinks), typeof(UiLinks), typeof(UnitLinks)
        };

        // Children that components look up in their prefab, by name (FindRecursive) or by component
        // (a window's content), with the component each lookup asks of them.
        private static readonly Dictionary<Type, (string, Type)[]> NamedChildren = new Dictionary<Type, (string, Type)[]>
        {
            { typeof(WindowHeader), new[] { ("Text", typeof(TextMeshProUGUI)), ("BackButton", typeof(Button)), ("CloseButton", typeof(Button)), ("Title", typeof(Transform)) } },
            { typeof(ResourceAmount), new[] { ("Amount", typeof(TextMeshProUGUI)), ("Icon", typeof(Image)) } },
            { typeof(CostButton), new[] { ("Cost", typeof(TextMeshProUGUI)), ("Icon", typeof(Image)), ("Button", typeof(Image)) } },
            { typeof(ParameterBar), new[] { ("Label", typeof(TextMeshProUGUI)), ("Icon", typeof(Image)), ("MainBar", typeof(Image)), ("UpgradeBar", typeof(Image)) } },
            { typeof(TimeLeftScript), new[] { ("BigCounterText", typeof(TextMeshProUGUI)), ("TimeText", typeof(TextMeshProUGUI)) } },
            { typeof(Unity.Utils.TouchToggle), new[] { ("Background", typeof(Image)), ("Shadow", typeof(Transform)), ("Image", typeof(Image)), ("Status", typeof(Image)) } },
            { typeof(MineBuildingCollectIconSwitcher), new[] { ("Jump", typeof(AnimJump)) } },
            { typeof(BuildingInfoLayer), new[] { ("Info", typeof(BuildingInfoScript)) } },
        };

        // Game-object fields whose object a component searches for a component of its own
        // (GetComponentInChildren), with that component; a field named after its class first.
        private static readonly Dictionary<string, Type[]> FieldComponents = new Dictionary<string, Type[]>
        {
            { "UnseenObj", new[] { typeof(UnseenNotifierIndicator) } },
            { "UnseenLeagueChanged", new[] { typeof(UnseenNotifierIndicator) } },
            { "ShopButtonNotifier", new[] { typeof(UnseenNotifierIndicator) } },
            { "GlobalMessagesContent", new[] { typeof(ChatMessagesScrollOptimizer) } },
            { "ClanMessagesContent", new[] { typeof(ChatMessagesScrollOptimizer) } },
            { "SummaryTabButton", new[] { typeof(Unity.Utils.TouchToggle) } },
            { "LevelPanel", new[] { typeof(Image) } },
            { "RequirementText", new[] { typeof(TextMeshProUGUI) } },
            { "ClanShieldPrefab", new[] { typeof(BelriNex.Unity.Game.Ui.ClanWar.ClanShieldPanel) } },
            { "IslandsPrefab", new[] { typeof(BelriNex.Unity.Game.Components.ClanWar.ClanWarVictimIslands) } },
            { "UserInfoPrefab", new[] { typeof(UserLabelScript), typeof(BelriNex.Unity.Game.Components.ClanWar.ClanWarUserIcon) } },
            { "HintClan", new[] { typeof(AnimScaleUp) } }, { "HintPlayer", new[] { typeof(AnimScaleUp) } }, { "RulePanelPrefab", new[] { typeof(TextMeshProUGUI) } },
            // The chat's text styles, whose colours the chat rows take.
            { "ChatMessage", new[] { typeof(TextMeshProUGUI) } }, { "ChatMessageRed", new[] { typeof(TextMeshProUGUI) } }, { "ChatMessageGreen", new[] { typeof(TextMeshProUGUI) } },
            { "ChatUserName", new[] { typeof(TextMeshProUGUI) } }, { "ChatUserNameGreen", new[] { typeof(TextMeshProUGUI) } },
            { "ContentPanel", new[] { typeof(Unity.Utils.HorizontalLayoutWithAspect) } },
            { "FactoryTabButtons", new[] { typeof(Unity.Utils.TouchToggle) } },
            { "SpellsTabButtons", new[] { typeof(Unity.Utils.TouchToggle) } },
            { "UnitBuilderPrefab", new[] { typeof(RotateBySpeed), typeof(BuilderAnimator) } },
            { "BuildEffect", new[] { typeof(AudioEffectOnEnable) } },
            { "AchieveElementPrefab", new[] { typeof(AchievementPanel) } }, { "AchievementPanelPrefab", new[] { typeof(AchievementPanel) } },
            { "QuestElementPrefab", new[] { typeof(BaseQuestPanel) } },
            { "UiModelCamera", new[] { typeof(Camera) } },
            { "ListElement", new[] { typeof(UserLabelScript) } },
            { "BattleWarning", new[] { typeof(TextMeshProUGUI) } }, { "BigButton", new[] { typeof(TextMeshProUGUI) } },
            { "ShipsByLevel", new[] { typeof(PveShipAnimation2) } }, { "Arrows", new[] { typeof(PveArrows) } }, { "PveLinks.ExploringCell", new[] { typeof(PveExploringCell) } },
            { "QuestButtonPrefab", new[] { typeof(PveQuestButton) } }, { "UiBackground3DPrefab", new[] { typeof(MeshRenderer) } },
            { "TutorialUnitSpawnPrefab", new[] { typeof(UnitSpawnPrimerScript) } }, { "FactoryExplosion", new[] { typeof(DestroyWhenParticleDone) } },
            { "Pirate", new[] { typeof(QuestDialogLayerElement) } }, { "Bubble", new[] { typeof(CanvasGroup) } },
            { "ShopCategoryButtonPrefab", new[] { typeof(ShopCategoryButton) } },
            { "ShopButtonPrefab", new[] { typeof(ShopButton) } },
            { "ShopOfferButton", new[] { typeof(ShopSpecialOfferButton) } },
            { "Button", new[] { typeof(Button) } },
            { "GoldCollectWarPrefab", new[] { typeof(Unity.Utils.ParticleSystemController) } }, { "SteamCollectWarPrefab", new[] { typeof(Unity.Utils.ParticleSystemController) } },
            { "LeaderboardScrollOptimizer.Prefab", new[] { typeof(BelriNex.Unity.Game.Ui.Scroll.LeaderboardItem) } },
            { "ClanWarMembersScrollOptimizer.Prefab", new[] { typeof(BelriNex.Unity.Game.Ui.ClanWar.ClanWarsMemeber) } },
            // A chat or journal row lays out its texts, so it measures the text it shows.
            { "ChatMessagesScrollOptimizer.MessagePrefab", new[] { typeof(VerticalLayoutGroup), typeof(BelriNex.Unity.Game.Ui.Scroll.ChatMessage) } },
            { "JournalMessagesScrollOptimizer.MessagePrefab", new[] { typeof(VerticalLayoutGroup), typeof(JournalMessagePanelElements) } },
            { "BattlePrefab", new[] { typeof(JournalBattlePanelElements) } }, { "ClanInvitePrefab", new[] { typeof(VerticalLayoutGroup), typeof(JournalClanInvitePanelElements) } },
            { "None", new[] { typeof(QuestDialogLayerElement) } }, { "IntroRobot1", new[] { typeof(QuestDialogLayerElement) } },
            { "IntroBrender", new[] { typeof(QuestDialogLayerElement) } }, { "IntroJames", new[] { typeof(QuestDialogLayerElement) } },
            // The special offer's panels, one per kind of offer.
            { "OfferBuilder", new[] { typeof(SpecialOfferBuilderScript) } }, { "OfferGems", new[] { typeof(SpecialOfferGemsScript) } }, { "OfferHq", new[] { typeof(SpecialOfferHqScript) } },
            { "OfferUnitUpgrade", new[] { typeof(SpecialOfferUnitUpgradeScript) } }, { "OfferResources", new[] { typeof(SpecialOfferResourcesScript) } },
            // A campaign's islands, one prefab per count of levels, with the pictures each island loads.
            { "CampaignPrefabs", new[] { typeof(BelriNex.Unity.Game.Ui.OPve.OPveLevel) } }, { "OPveLevel.Lock", new[] { typeof(Image) } },
            { "OPveLevel.Factory", new[] { typeof(Image) } }, { "OPveLevel.FactoryRuined", new[] { typeof(Image) } }, { "OPveLevel.RoboButton", new[] { typeof(Image) } },
        };

        // Prefabs the code asks for by a name of their own, with the component asked of them.
        private static readonly Dictionary<string, Type> NamedPrefabs = new Dictionary<string, Type>
        {
            { "SelectedBuildingName", typeof(SelectedBuildingNameAnimator) }, { "PveShipStatus", typeof(PveShipTimer) },
            { "HitPointsBar", typeof(HitPointsBar) }, { "HitPointsBarBuilding", typeof(HitPointsBar) }, { "HitPointsBarDefender", typeof(HitPointsBar) },
            { "LaboratoryTimer", typeof(LaboratoryTimer) }, { "BarraksTimer", typeof(BarracksTimer) }, { "SpellTimer", typeof(BarracksTimer) },
            { "IconCollectGold", typeof(MineBuildingCollectIconSwitcher) }, { "IconCollectSteam", typeof(MineBuildingCollectIconSwitcher) },
            { "ObservatoryClickme", typeof(Button) }, { "ProgressBar", typeof(BuildingProgressBar) }, { "IconVideoAds", typeof(VideoAdsIcon) },
            { "AddResources", typeof(AddResources) }, { "Crowded", null }, { "BuildingIconPanel", typeof(BuildingIconScript) }, { "RectLightsShopButton", null },
            { "RectLightsShopCategory", null }, { "ResourceTipPanel", null }, { "ShieldTipPanel", typeof(ShieldTipPanel) }, { "TargetIcon", null }, { "TipPanel", typeof(TipPanelController) },
            { "RobowaveSmallTipPanel", typeof(TipPanelController) }, { "RobowaveBigTipPanel", typeof(RobowaveBigTipController) },
            { "UnitInfoPanel", typeof(UnitInfoScript) }, { "WeaponPanelWithHeader", typeof(WeaponPanelScript) }, { "WeaponProductionPanel", typeof(WeaponPanelScript) }, { "WorkersTipPanel", null },
            { "PveWarning", typeof(TextMeshProUGUI) }, { "PveShipIcons", typeof(PveShipIcon) }, { "PveExploreTimer", typeof(PveIconExploreCell) },
            { "PveCampaing", typeof(PveIcon) }, { "PveCollectTreasure", typeof(PveIcon) }, { "PveNpc", typeof(PveIcon) }, { "PveWork", typeof(PveIconWork) }, { "PveQuestPoint", typeof(Button) },
            { "ChatMutedPanel", typeof(ChatMutedScript) }, { "ChatNoClanPanel", typeof(NoClanChatPanel) }, { "UiCollect_0", typeof(UiCollectingResources) }, { "UiCollect_1", typeof(UiCollectingResources) }, { "UiCollect_2", typeof(UiCollectingResources) },
            { "UiResource_0", null }, { "UiResource_1", null }, { "UiResource_2", null },
        };

        // Components that a component (or one derived from it) asks of its own object
        // (GetComponent), as its prefab carries them.
        private static readonly Dictionary<Type, Type[]> Carried = new Dictionary<Type, Type[]>
        {
            { typeof(SelectedBuildingNameAnimator), new[] { typeof(CanvasGroup) } },
            { typeof(BelriNex.Unity.Game.Ui.ClanWar.ClanShieldPanel), new[] { typeof(CanvasGroup) } },
            { typeof(PrefabLinks), new[] { typeof(FontsLinks) } },
            { typeof(QuestDialogLayer), new[] { typeof(Unity.Utils.NonDrawingGraphic) } },
            { typeof(PveQuestButton), new[] { typeof(Animator) } },
            { typeof(LeaderboardScrollOptimizer), new[] { typeof(ScrollRect) } }, { typeof(TimeAgoScript), new[] { typeof(TextMeshProUGUI) } },
            { typeof(TipPanelController), new[] { typeof(Animator) } },
            { typeof(CharactersController), new[] { typeof(Animator) } },
        };

        // Assets the code loads by name from a bundle, with their fields filled as for a prefab.
        private static readonly Type[] Assets = { typeof(UiSprites), typeof(UiNpcs) };

        // Serialized objects nest this deep in a prefab: a screen, its panel, the panel's tab, the
        // tab's list, the list's row prefab, the row's player label and the label's league icon.
        private const int FillDepth = 6;

        // Sprite and colour tables are indexed by ids (resources, leagues, stars, panel states):
        // each holds this many blank entries.
        private const int SpriteTableLength = 32;

        // Arrays of objects whose slots the code indexes (tabs), with the slots their prefab holds.
        private static readonly Dictionary<string, int> Slots = new Dictionary<string, int>
        {
            { "FactoryTabButtons", 4 }, { "SpellsTabButtons", 2 }, { "Bars", 4 }, { "ShipsByLevel", 1 }, { "DamageRadiusOuter", 1 }, { "Humans", 1 },
            { "CampaignPrefabs", 8 }, { "ConstructDoneEffects", 4 },
            // A war's clans (the player's and ClanWarShieldAnimator.ClanCount enemies), the war divisions (1..ClanWarStatus.MaxLeague),
            // a member's battles with the player (two attacks each way).
            { "Clans", 4 }, { "Divisions", 5 }, { "Battles", 4 },
            // The islands buildings stand on, one of each size (the war map's defenders stand on their HQ's).
            { "IslandSize2", 1 }, { "IslandSize3", 1 }, { "IslandSize4", 1 }, { "IslandSize5", 1 },
        };

        // Objects that sit in a scroll view (ScrollRect / Viewport / object), as their code looks
        // for the ScrollRect two levels up.
        private static readonly HashSet<string> Scrolled = new HashSet<string> { "Queue" };

        // Objects that sit in a panel of their own, as their code shows and hides that panel.
        private static readonly Dictionary<Type, string[]> Panelled = new Dictionary<Type, string[]>
        {
            { typeof(ShopButton), new[] { "BuiltText", "BuildTime", "Cooldown", "Available" } },
            { typeof(ProducerViewScript), new[] { "NowButton" } },
            { typeof(BuildingInfoScript), new[] { "UpgradeNeedTime", "UpgradeNeedHQ", "ExtraInfo", "ListHeader", "Range", "TrapRange", "Favorite" } },
        };

        // Panels (or a class's fields) that sit in another field's block, as their code hides that block as a whole.
        private static readonly Dictionary<string, string> Blocks = new Dictionary<string, string> { { "NowButton", "ButtonBlock" }, { "BuildingInfoScript.UpgradeButton", "UpgradeBlock" },
            // My League's parts, each in the one of its three panels that shows it.
            { "MyLeagueTabScript.LeagueIcon", "LeagueChangedPanel" }, { "MyLeagueTabScript.LeagueName", "LeagueChangedPanel" },
            { "MyLeagueTabScript.BonusGold", "LeagueChangedPanel" }, { "MyLeagueTabScript.BonusSteam", "LeagueChangedPanel" },
            { "MyLeagueTabScript.MainText", "LeaguesLevelsPanel" }, { "MyLeagueTabScript.BronzeLeagueRating", "LeaguesLevelsPanel" },
            { "MyLeagueTabScript.SilverLeagueRating", "LeaguesLevelsPanel" }, { "MyLeagueTabScript.GoldLeagueRating", "LeaguesLevelsPanel" },
            { "MyLeagueTabScript.SuperLeagueRating", "LeaguesLevelsPanel" }, { "MyLeagueTabScript.ElectricLeagueRating", "LeaguesLevelsPanel" },
            { "MyLeagueTabScript.BackButton", "LeaguesLevelsPanel" }, { "MyLeagueTabScript.MyLeagueIcon", "MyLeaguePanel" },
            { "MyLeagueTabScript.MyLeagueName", "MyLeaguePanel" }, { "MyLeagueTabScript.MyLeagueRange", "MyLeaguePanel" },
            { "MyLeagueTabScript.SeasonEnds", "MyLeaguePanel" }, { "MyLeagueTabScript.MyLeagueBunusGold", "MyLeaguePanel" },
            { "MyLeagueTabScript.MyLeagueBunusSteam", "MyLeaguePanel" }, { "MyLeagueTabScript.NextLeagueName", "MyLeaguePanel" },
            { "MyLeagueTabScript.NextLeagueIcon", "MyLeaguePanel" }, { "MyLeagueTabScript.NextLeagueBonusGold", "MyLeaguePanel" },
            { "MyLeagueTabScript.NextLeagueBonusSteam", "MyLeaguePanel" }, { "MyLeagueTabScript.LeaguesPassedContent", "MyLeaguePanel" },
            { "MyLeagueTabScript.MyLeagueScrollOptimizer", "MyLeaguePanel" },
        };

        // Scroll views whose content carries the layout their code asks of it.
        private static readonly Dictionary<string, Type> ScrollContents = new Dictionary<string, Type>
        {
            { "CategoryContent", typeof(FlexGridLayoutUnity) }, { "ScrollArea", typeof(Unity.Utils.HorizontalLayoutWithAspect) },
        };

        // Objects whose code looks for their labels among their children, by those labels' names,
        // or measures their first child (a menu's arrow).
        private static readonly Dictionary<string, string[]> Labelled = new Dictionary<string, string[]>
        {
            { "CancelButton", new[] { "Text" } }, { "ListElement", new[] { "TimeAgo", "RatingChange" } }, { "Button", new[] { "Text" } },
            { "ClanAffiliationButton", new[] { "Text" } }, { "PveBaseButton", new[] { "Text" } }, { "Source", new[] { "Arrow" } },
            { "PassedLeaguePrefab", new[] { "LeagueName" } },
        };

        // Objects whose code looks for a component among their children (a passed league's icon).
        private static readonly Dictionary<string, Type[]> Parts = new Dictionary<string, Type[]> { { "PassedLeaguePrefab", new[] { typeof(LeagueIcon) } } };

        // A class's objects that their code knows by their tag, with that tag (the home's own label).
        private static readonly Dictionary<string, string> Tags = new Dictionary<string, string> { { "HomeSceneLayer.User", "UserMainLabel" } };

        // A class's objects that their prefab holds hidden, as their code shows them in place of another (the divisions' info).
        private static readonly HashSet<string> Hidden = new HashSet<string> { "ClanWarsDivisionsPanel.InfoPanel" };

        // Prefabs named for what they show, which end themselves once played.
        private static readonly HashSet<string> Effects = new HashSet<string> { "FactoryExplosion" };

        // Named prefabs that are toggles too (the battle's weapon buttons).
        private static readonly HashSet<string> Toggles = new HashSet<string> { "WeaponPanelWithHeader" };

        // Components whose prefab gives their object a button that calls one of their methods (a list's row).
        private static readonly Dictionary<Type, Func<Component, UnityEngine.Events.UnityAction>> Clicked = new Dictionary<Type, Func<Component, UnityEngine.Events.UnityAction>>
        {
            { typeof(BelriNex.Unity.Game.Ui.Scroll.LeaderboardItem), row => ((BelriNex.Unity.Game.Ui.Scroll.LeaderboardItem)row).OnRowClick },
            { typeof(BelriNex.Unity.Game.Ui.ClanWar.ClanWithRating), row => ((BelriNex.Unity.Game.Ui.ClanWar.ClanWithRating)row).OnClick },
            { typeof(BelriNex.Unity.Game.Ui.ClanWar.ClanWarsMemeber), row => ((BelriNex.Unity.Game.Ui.ClanWar.ClanWarsMemeber)row).OnMemberPlaceClick },
            { typeof(BelriNex.Unity.Game.Components.ClanWar.ClanWarUserIcon), icon => ((BelriNex.Unity.Game.Components.ClanWar.ClanWarUserIcon)icon).OnClickButton },
        };

        // Buttons that their prefab wires to a method of the object holding them (a unit panel's own button).
        private static readonly Dictionary<string, Func<object, UnityEngine.Events.UnityAction>> Pressed = new Dictionary<string, Func<object, UnityEngine.Events.UnityAction>>
        {
            { "WeaponPanelScript.ThisButton", panel => ((WeaponPanelScript)panel).OnButton },
        };

        // Panels whose prefab puts their tabs in one toggle group, each tab calling its handler when it changes.
        private static readonly Dictionary<Type, Func<Component, (Toggle, UnityEngine.Events.UnityAction<bool>)[]>> Tabbed = new Dictionary<Type, Func<Component, (Toggle, UnityEngine.Events.UnityAction<bool>)[]>>
        {
            { typeof(LeaderboardPanel), c => { var p = (LeaderboardPanel)c; return new (Toggle, UnityEngine.Events.UnityAction<bool>)[] {
                (p.MyLeagueTab, p.OnMyLeagueTabChanged), (p.TopPlayersTab, p.OnTopPlayersTabChanged), (p.TopClansTab, p.OnTopClansTabChanged),
                (p.TopClanInWarsTab, p.OnTopClanInWarsTabChanged), (p.FriendsTab, p.OnFriendsTabChanged) }; } },
            { typeof(BelriNex.Unity.Game.Ui.ClanWar.ClanWarsRatingsLayer), c => { var l = (BelriNex.Unity.Game.Ui.ClanWar.ClanWarsRatingsLayer)c; return new (Toggle, UnityEngine.Events.UnityAction<bool>)[] {
                (l.WarInfoTab, l.OnWarInfoTabChanged), (l.DivisionsInfoTab, l.OnDivisionInfoTabChanged) }; } },
        };

        // The war map's islands a clan shows (its icons' scales are set for eight, ClanWarUserIconComponent),
        // in two rows, far enough apart that a tap (2 units each way, IsClickToIsland) finds one island only,
        // and the distance between the clans' centres.
        private const int WarIslands = 8;
        private const float IslandsApart = 5f;
        private const float ClansApart = 20f;

        // The server stand-in's trap and wall (PlainConfig.Trap, PlainConfig.Wall), which a tap picks by their model's collider.
        private static readonly int[] Tapped = { 10, 9 };

        // The server stand-in's buildings (PlainConfig) that the shop sells, each with a shop picture of its name.
        private static readonly string[] ShopItems =
        {
            "gold_mine", "gold_storage", "builder", "barracks", "spell_factory", "laboratory", "camp",
            "t_-_cannon", "t_-_mortir", "wall", "trap", "t_-_bow", "t_-_airsweeper", "t_-_sniper"
        };

        private static GameObject _prefabs;

        /// <summary>
        /// The public half of the server stand-in's key file, as Main.RootKey carries it.
        /// </summary>
        public static string RootKey(string keyFile)
        {
            using (var key = new RSACryptoServiceProvider())
            {
                key.ImportCspBlob(File.ReadAllBytes(keyFile));
                return Convert.ToBase64String(key.ExportCspBlob(false));
            }
        }

        public static Main Create(string host, int port, string rootKey)
        {
            // Prefabs live under an inactive root, as assets do: nothing in them runs until
            // instantiated.
            _prefabs = new GameObject("Prefabs");
            _prefabs.SetActive(false);
            var placeholders = typeof(Main).Assembly.GetTypes()
                // The fog mask is added by code, and its type initializer reads the links Main loads.
                .Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType && t != typeof(PveFogWarMask))
                .Select(Placeholder).Where(p => p != null)
                .Concat(NamedPrefabs.Select(p => Named(p.Key, p.Value))).Append(IntroMovie()).ToArray();
            var withoutBundles = ScriptableObject.CreateInstance<ConfigWithBundleLinks>();
            withoutBundles.Links = placeholders.Concat<Object>(Assets.Select(Asset)).ToArray();

            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            var config = new GameObject("Config");
            config.transform.SetParent(_prefabs.transform, false);
            var links = (PrefabLinks)Add(config, typeof(PrefabLinks), 0);
            links.UiBackgroundPrefab = Placeholder(typeof(BackingLayer));
            foreach (var type in LinkTypes)
            {
                Add(Child(config, type.Name), type, 0);
            }
            config.GetComponentInChildren<UiLinks>(true).CoreUiLayerPrefabs = placeholders;
            config.GetComponentInChildren<BuildingLinks>(true).BuildingsWithoutBundle = new[] { TappedModel() };
            // Each picture path names a picture that isn't there, so its load ends with none.
            var sprites = config.GetComponentInChildren<SpriteLinks>(true);
            foreach (var path in typeof(SpriteLinks).GetFields().Where(f => f.FieldType == typeof(string)))
                path.SetValue(sprites, path.Name);
            foreach (var atlas in typeof(SpriteLinks).GetFields().Where(f => f.FieldType == typeof(Unity.ImageLoader.AtlasStorageParameters)))
                ((Unity.ImageLoader.AtlasStorageParameters)atlas.GetValue(sprites)).Path = atlas.Name;
            sprites.ShopItemPaths = ShopItems.Select(name => new PathItem { NameId = name, Path = name }).ToArray();
            // Each scene plays the blank music of StreamingAssets, and its sounds at full volume: a
            // silent preset would silence every effect.
            var audio = config.GetComponentInChildren<AudioLinks>(true);
            foreach (var preset in typeof(AudioLinks).GetFields().Where(f => f.FieldType == typeof(EnvironmentSoundsPreset)))
                preset.SetValue(audio, new EnvironmentSoundsPreset
                {
                    SkySoundPath = "SkySound", LandSoundPath = "LandSound", EnvironmentMusicPath = "EnvironmentMusic",
                    MinSkySoundVolume = 1f, MaxSkySoundVolume = 1f, MinLandSoundVolume = 1f, MaxLandSoundVolume = 1f,
                    EnvironmentVolume = 1f, MinEffectsVolume = 1f, MaxEffectsVolume = 1f
                });

            var launcher = new GameObject("Main");
            // The root canvas, with the Canvas its layers size themselves by.
            Child(launcher, "UiCanvas").AddComponent<Canvas>().gameObject.AddComponent<UiCanvas>();
            Child(launcher, "EventSystem").AddComponent<EventSystem>();
            new GameObject("DebugHotkeys").AddComponent<BelriNex.Unity.Game.Common.DebugHotkeys>();
            var main = launcher.AddComponent<Main>();
            main.Endpoints = new[] { host };
            main.TcpPort = port;
            main.WsPort = 0;
            main.WssPort = 0;
            main.RootKey = rootKey;
            main.GameMode = GameMode.Release;
            main.AuthMode = AuthMode.Default;
            main.Config = config;
            main.Config3Pve = main.Config4Buildings = main.Config5Intro = main.Config6Units = main.Config7Ui = withoutBundles;
            // The program starts with the focus.
            FrameLoop.Broadcast("OnApplicationFocus", true);
            return main;
        }

        private static GameObject Placeholder(Type type)
        {
            try
            {
                var prefab = Child(_prefabs, type.Name);
                Add(prefab, type, 0);
                return prefab;
            }
            catch (Exception e)
            {
                Debug.LogWarning("No placeholder for " + type.Name + ": " + e.Message);
                return null;
            }
        }

        private static GameObject Named(string name, Type component)
        {
            var prefab = Child(_prefabs, name);
            if (Toggles.Contains(name))
                Add(prefab, typeof(Unity.Utils.TouchToggle), 0);
            if (component != null)
                Add(prefab, component, 0);
            return prefab;
        }

        // Their model, a trap's armed or disarmed and at each level: a blank one with the collider a tap reaches.
        private static GameObject TappedModel()
        {
            var model = Child(_prefabs, "TappedModel");
            var id = model.AddComponent<BuildingPrefabId>();
            id.PrefabId = model.name;
            id.Description = Tapped.Select(d => new BuildingPrefabId.BuildingInfo { DescriptionId = d, Level = 1 }).ToArray();
            Add(GameObject.CreatePrimitive(PrimitiveType.Cube), typeof(MeshRenderer), 0).transform.SetParent(model.transform, false);
            return model;
        }

        // The intro movie: its controller, with the characters and the second scene's ship, whose
        // animations' events call back into it.
        private static GameObject IntroMovie()
        {
            var movie = Child(_prefabs, "IntroMovie");
            var controller = movie.AddComponent<MainIntroController>();
            var characters = Child(movie, "Characters").AddComponent<CharactersController>();
            var ship = Child(Child(movie, "Scene2"), "Ship").AddComponent<Scene2ShipController>();
            controller.Characters = characters;
            characters.MainController = ship.MainController = controller;
            characters.Scene2 = ship.transform.parent.gameObject;
            Add(characters.gameObject, typeof(CharactersController), 1);
            Add(ship.gameObject, typeof(Scene2ShipController), 1);
            Add(movie, typeof(MainIntroController), 0);
            return movie;
        }

        // The war map: each of its three clans' islands in two rows round the clan's centre island, the
        // clans side by side, each under a camera of its own and all three under the overview's (the
        // cameras within CameraController's distances).
        private static void LayOut(BelriNex.Unity.Game.Components.ClanWar.ConfigIslandPosition layout)
        {
            var look = Quaternion.Euler(45f, 0f, 0f);
            for (var side = 0; side < 3; ++side)
            {
                var clan = layout.GetClanData(side);
                clan.CenterIslandPosition = new Vector3(side * ClansApart, 0f, 0f);
                clan.IslandsPosition = Enumerable.Range(0, WarIslands).Select(i => clan.CenterIslandPosition
                    + new Vector3(i % (WarIslands / 2) - (WarIslands / 2 - 1) / 2f, 0f, i / (WarIslands / 2) - 0.5f) * IslandsApart).ToArray();
                clan.CameraPosition = clan.CenterIslandPosition + look * new Vector3(0f, 0f, -24f);
                clan.CameraRotation = look;
            }
            layout.CameraPosition = layout.Clan2.CenterIslandPosition + look * new Vector3(0f, 0f, -40f);
            layout.CameraRotation = look;
        }

        private static Object Asset(Type type)
        {
            var asset = ScriptableObject.CreateInstance(type);
            asset.name = type.Name;
            Fill(asset, null, 0);
            return asset;
        }

        private static Component Add(GameObject go, Type type, int depth)
        {
            var component = go.GetComponent(type) ?? go.AddComponent(type);
            foreach (var carried in Carried.Where(c => c.Key.IsAssignableFrom(type)).SelectMany(c => c.Value))
            {
                if (go.GetComponent(carried) == null)
                    Add(go, carried, depth + 1);
            }
            if (Clicked.TryGetValue(type, out var click))
                UnityEditor.Events.UnityEventTools.AddPersistentListener(go.AddComponent<Button>().onClick, click(component));
            // A scroll view holds its content, however deep it sits, in a viewport the screen's
            // size, hung from the viewport's top as Unity's scroll view lays it out.
            if (component is ScrollRect scroll && scroll.content == null)
            {
                scroll.viewport = (RectTransform)Child(go, "Viewport").transform;
                scroll.viewport.sizeDelta = new Vector2(Screen.width, Screen.height);
                scroll.content = (RectTransform)Child(scroll.viewport.gameObject, "Content").transform;
                scroll.content.anchorMin = new Vector2(0f, 1f);
                scroll.content.anchorMax = Vector2.one;
                scroll.content.pivot = new Vector2(0.5f, 1f);
            }
            // A renderer draws with its blank material.
            if (component is Renderer renderer && renderer.sharedMaterial == null)
                renderer.sharedMaterial = new Material((Shader)null);
            if (NamedChildren.TryGetValue(type, out var children))
            {
                foreach (var (name, childType) in children)
                {
                    Add(Child(go, name), childType, depth + 1);
                }
            }
            Fill(component, go, depth);
            if (Tabbed.TryGetValue(type, out var tabs))
            {
                var group = go.AddComponent<ToggleGroup>();
                foreach (var (tab, changed) in tabs(component))
                {
                    tab.group = group;
                    UnityEditor.Events.UnityEventTools.AddPersistentListener(tab.onValueChanged, changed);
                }
            }
            return component;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// The serialized fields a loaded prefab has set: Unity objects become blank ones (children
        /// for game objects and components), arrays and lists empty, strings "", serializable
        /// classes new.
        /// </summary>
        private static void Fill(object target, GameObject owner, int depth)
        {
            if (depth > FillDepth)
                return;
            var fields = target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField)));
            foreach (var field in fields)
            {
                var type = field.FieldType;
                // A toggle has no group unless its prefab sets one.
                if (field.GetValue(target) != null || type.IsAbstract || type.IsInterface || target is Toggle && type == typeof(ToggleGroup))
                    continue;
                object value = null;
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    // A prefab field holds an asset: it lies with the prefabs, not in the object.
                    var child = Child(field.Name.EndsWith("Prefab") || Effects.Contains(field.Name) ? _prefabs : owner ?? _prefabs, field.Name);
                    if (Panelled.TryGetValue(target.GetType(), out var panelled) && panelled.Contains(field.Name))
                    {
                        var panel = Child(owner, field.Name + "Panel").transform;
                        if (Blocks.TryGetValue(field.Name, out var block))
                            panel.SetParent(owner.transform.Find(block), false);
                        child.transform.SetParent(panel, false);
                    }
                    else if (Blocks.TryGetValue(field.DeclaringType.Name + "." + field.Name, out var block))
                        child.transform.SetParent(owner.transform.Find(block), false);
                    if (Tags.TryGetValue(field.DeclaringType.Name + "." + field.Name, out var tag))
                        child.tag = tag;
                    if (Hidden.Contains(field.DeclaringType.Name + "." + field.Name))
                        child.SetActive(false);
                    if (Scrolled.Contains(field.Name))
                    {
                        var scroll = Child(owner ?? _prefabs, field.Name + "Scroll");
                        var viewport = Child(scroll, "Viewport");
                        child.transform.SetParent(viewport.transform, false);
                        scroll.AddComponent<ScrollRect>().content = (RectTransform)child.transform;
                    }
                    if (FieldComponents.TryGetValue(field.DeclaringType.Name + "." + field.Name, out var carried) || FieldComponents.TryGetValue(field.Name, out carried))
                        foreach (var component in carried)
                            Add(child, component, depth + 1);
                    foreach (var label in Labelled.TryGetValue(field.Name, out var labels) ? labels : new string[0])
                        Add(Child(child, label), typeof(TextMeshProUGUI), depth + 1);
                    foreach (var part in Parts.TryGetValue(field.Name, out var parts) ? parts : Type.EmptyTypes)
                        Add(Child(child, part.Name), part, depth + 1);
                    value = type == typeof(GameObject) ? child : (object)Add(child, type, depth + 1);
                    if (value is Button button && Pressed.TryGetValue(field.DeclaringType.Name + "." + field.Name, out var press))
                        UnityEditor.Events.UnityEventTools.AddPersistentListener(button.onClick, press(target));
                    if (value is ScrollRect scrollView && ScrollContents.TryGetValue(field.Name, out var layout))
                        Add(scrollView.content.gameObject, layout, depth + 2);
                }
                else if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    // An asset is a whole of its own: its fields are filled as its holder's are.
                    value = ScriptableObject.CreateInstance(type);
                    Fill(value, null, depth);
                    if (value is BelriNex.Unity.Game.Components.ClanWar.ConfigIslandPosition layout)
                        LayOut(layout);
                }
                else if (type == typeof(Material))
                    value = new Material((Shader)null);
                else if (type == typeof(Texture2D))
                    value = new Texture2D(1, 1);
                else if (type == typeof(string))
                    value = "";
                else if (type == typeof(Sprite[]))
                    value = Enumerable.Range(0, SpriteTableLength).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
                else if (type == typeof(Color[]))
                    value = Enumerable.Repeat(Color.white, SpriteTableLength).ToArray();
                else if (type.IsArray)
                {
                    var slots = Array.CreateInstance(type.GetElementType(), Slots.TryGetValue(field.Name, out var length) ? length : 0);
                    for (var i = 0; i < length; ++i)
                    {
                        // A prefab table's slots are assets too.
                        var child = Child(field.Name.EndsWith("Prefabs") ? _prefabs : owner ?? _prefabs, field.Name + i);
                        foreach (var component in FieldComponents.TryGetValue(field.Name, out var carried) ? carried : Type.EmptyTypes)
                            Add(child, component, depth + 1);
                        var element = type.GetElementType();
                        var slot = element == typeof(GameObject) ? child : typeof(Component).IsAssignableFrom(element) ? Add(child, element, depth + 1) : Activator.CreateInstance(element);
                        if (!(slot is Object))
                            Fill(slot, child, depth + 1);
                        slots.SetValue(slot, i);
                    }
                    value = slots;
                }
                // Unity makes a serializable class of the game's that has only constructors with
                // arguments without calling one.
                else if (type.IsClass && type.GetConstructor(Type.EmptyTypes) == null && type.IsSerializable && type.Assembly == typeof(Main).Assembly && !type.IsSubclassOf(typeof(Delegate)))
                {
                    value = RuntimeHelpers.GetUninitializedObject(type);
                    Fill(value, owner, depth + 1);
                }
                else if (type.IsClass && type.GetConstructor(Type.EmptyTypes) != null && (typeof(Object).IsAssignableFrom(type) || type.IsSerializable || type.Namespace == "UnityEngine"))
                {
                    value = Activator.CreateInstance(type);
                    if (!typeof(Object).IsAssignableFrom(type))
                        Fill(value, owner, depth + 1);
                }
                if (value != null)
                    field.SetValue(target, value);
            }
        }
    }
}
