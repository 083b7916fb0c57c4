/*
 * Keeps one instance of each main UI scene and layer, creating each lazily on first property
 * access and reusing it afterwards. The *Made methods test whether a scene exists without creating
 * it. Show methods usually bind data to the cached scene or its layer and then push it onto the
 * scene stack through ShareUtils.Push. Some instead let the scene or layer show itself. Shop scene
 * creation raises an event, so callers can queue work with ForShopScene until the shop exists.
 */
using Common.Nexus;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.ClanWar;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Home.Offer;
using BelriNex.Unity.Game.Ui.Intro;
using BelriNex.Unity.Game.Ui.OPve;
using BelriNex.Unity.Game.Ui.Pve;
using System;

namespace BelriNex.Unity.Game.Ui {
    using global::Model.Messages;
    using global::Unity.GameEngine;
    using global::Unity.Utils;
    using UnityEngine;
    using UnityEngine.Events;
    using Object = UnityEngine.Object;

    public class PrimaryScenes {

        private HomeScene _homeScene;
        private BaseEditorScene _baseEditorScene;
        private ConnectScene _connectScene;
        private ArmyScene _armyScene;
        private LabScene _labScene;
        private BattleScene _battleScene;
        private SceneBase _settingsScene;
        private SpecialOfferScene _specialOfferScene;
        private AchievementsScene _achievementsScene;
        private ShopScene _shopScene;
        private JournalScene _journalScene;
        private BuildingInfoScene _buildingInfo;
        private LayeredScene<InfoAndRatingsLayer> _infoAndRatings;
        private SeeUserScene _seeUser;
        private PveScene _pveScene;
        private LayeredScene<PveArmyPickerLayer> _pveArmyPicker;
        private LayeredScene<PveWhatArmyLayer> _pveWhatArmy;
        private LayeredScene<CreateClanLayer> _createClan;
        private LayeredScene<RateMeLayer> _rateMe;
        private SelectBattleScene _selectBattle;
        private ClanWarsScene _clanWars;
        private ArtifactScene _artifactScene;
        private IntroScene _introScene;
        private QuestDialogLayer _questDialog;
        private ChatLayer _chat;

        /// <summary>
        /// Raised from the ShopScene getter at the moment the shop scene is first built;
        /// ForShopScene subscribes callers here.
        /// </summary>
        public event Action<ShopScene> ShopSceneCreated;
        /// <summary>
        /// Existence checks like these let code such as PopAfterBattle read a scene's OnStack
        /// without creating the scene as a side effect.
        /// </summary>
        public bool HomeSceneMade()
        {
            return this._homeScene != null;
        }
        public bool JournalSceneMade()
        {
            return this._journalScene != null;
        }
        public bool BattleSceneMade()
        {
            return this._battleScene != null;
        }
        public bool PveSceneMade()
        {
            return this._pveScene != null;
        }
        public bool ClanWarsSceneMade()
        {
            return this._clanWars != null;
        }
        public bool QuestDialogMade()
        {
            return this._questDialog != null;
        }

        public bool ChatMade()
        {
            return _chat != null;
        }
        

        public HomeScene HomeScene
        {
            get { return _homeScene ?? (_homeScene = new HomeScene()); }
        }
        public BaseEditorScene BaseEditorScene {
            get { return _baseEditorScene ?? (_baseEditorScene = new BaseEditorScene()); }
        }
        public ConnectScene ConnectScene
        {
            get { return _connectScene ?? (_connectScene = new ConnectScene()); }
        }
        public ChatLayer Chat
        {
            // Chat is built through the layer manager in Base mode, and Init runs once at
            // creation; the value Init returns is what gets cached.
            get { return _chat ?? (_chat = Share.UiLayerManager.InstantiateLayer<ChatLayer>(LayerUiMode.Base).Init()); }
        }
        public ArmyScene ArmyScene {
            get { return _armyScene ?? (_armyScene = new ArmyScene()); }
        }
        public ClanWarsScene ClanWars {
            get { return this._clanWars ?? (this._clanWars = new ClanWarsScene()); }
        }
        public LabScene LabScene {
            get { return _labScene ?? (_labScene = new LabScene()); }
        }
        public SelectBattleScene SelectBattleScene {
            get { return this._selectBattle ?? (this._selectBattle = new SelectBattleScene()); }
        }

        public LayeredScene<PveArmyPickerLayer> PveArmyPickerScene {
            // These layered scenes wrap a layer identified by the string key and use a transparent
            // backing scene.
            get { return _pveArmyPicker ?? (_pveArmyPicker = new LayeredScene<PveArmyPickerLayer>(Share.UiLayerManager, "armypicker", BackingSceneMode.Transparent, LayerUiMode.Base)); }
        }
        public LayeredScene<PveWhatArmyLayer> PveWhatArmyScene {
            get { return _pveWhatArmy ?? (_pveWhatArmy = new LayeredScene<PveWhatArmyLayer>(Share.UiLayerManager, "pvewhatarmy", BackingSceneMode.Transparent, LayerUiMode.Base)); }
        }
        public LayeredScene<CreateClanLayer> CreateClanScene {
            get { return _createClan ?? (_createClan = new LayeredScene<CreateClanLayer>(Share.UiLayerManager, "createClan", BackingSceneMode.Transparent, LayerUiMode.Base)); }
        }
        public LayeredScene<RateMeLayer> RateMeScene {
            get
            {
                // The cached value is what the layer's Init returns, so Init runs only when the
                // scene is first built.
                return _rateMe ?? (_rateMe = new LayeredScene<RateMeLayer>(Share.UiLayerManager, "rateMe", BackingSceneMode.Transparent, LayerUiMode.Base).Layer.Init());
            }
        }
        public QuestDialogLayer QuestDialog
        {
            // Unlike Chat, the quest dialog layer is created in Popup mode.
            get { return _questDialog ?? (_questDialog = Share.UiLayerManager.InstantiateLayer<QuestDialogLayer>(LayerUiMode.Popup).Init()); }
        }

        #region public function

        public void ShowArmy(ProducerBuilding producer) {
            // Bind returns the scene, which is then pushed.
            ShareUtils.Push(ArmyScene.Bind(producer));
        }

        public void ShowLaboratory(LaboratoryBuilding lab) {
            LabScene scene = LabScene;
            scene.Bind(lab);
            ShareUtils.Push(scene);
        }

        public SceneBase SettingsScene
        {
            get { return _settingsScene ?? (_settingsScene = new SettingsScene()); }
        }

        public void ShowSettingsScene()
        {
            ShareUtils.Push(SettingsScene);
        }

        public bool IsSpecialOfferActiveOrLoading()
        {
            // Returns false when the offer scene was never built, and it does not build one.
            // Otherwise it is true while the scene is active or its layer is still loading.
            return this._specialOfferScene != null && (_specialOfferScene.Active || _specialOfferScene.Layer.IsLoading);
        }

        public SpecialOfferScene SpecialOfferScene
        {
            get { return _specialOfferScene ?? (_specialOfferScene = new SpecialOfferScene()); }
        }

        public void ShowSpecialOfferScene(DateTime offerEndTime, SpecialOffer offerValue) {
            // The offer is shown by the layer's SetAndShow; there is no ShareUtils.Push here.
            this.SpecialOfferScene.Layer.SetAndShow(offerEndTime, offerValue);
        }

        public AchievementsScene AchievmentsScene
        {
            get { return _achievementsScene ?? (_achievementsScene = new AchievementsScene()); }
        }

        public void ShowAchievementsScene()
        {
            ShareUtils.Push(AchievmentsScene);
        }
        

        public JournalScene JournalScene
        {
            get { return _journalScene ?? (_journalScene = new JournalScene()); }
        }
        
        /// <summary>
        /// Pops scenes back to the journal, pve or clan wars scene if one of them is on the stack, otherwise to the home scene
        /// </summary>
        public SceneBase PopAfterBattle(bool pve, bool war) {
            // The checks run in order journal, pve, clan wars, and each match overwrites the
            // target. Clan wars therefore wins over pve, pve over journal, and home is the
            // fallback. If the journal and pve scenes are both on the stack, the stack is popped
            // to pve.
            SceneBase layer = Share.PrimaryScenes.HomeScene;
            if (Share.PrimaryScenes.JournalSceneMade() && Share.PrimaryScenes.JournalScene.OnStack) {
                layer = Share.PrimaryScenes.JournalScene;
            } 
            if (Share.PrimaryScenes.PveSceneMade() && Share.PrimaryScenes.PveScene.OnStack) {
                layer = Share.PrimaryScenes.PveScene;
            } 
            if (Share.PrimaryScenes.ClanWarsSceneMade() && Share.PrimaryScenes.ClanWars.OnStack) {
                layer = Share.PrimaryScenes.ClanWars;
            }
            Share.Scenes.PopTill(layer, false);
            return layer;
        }
        

        public void ShowJournalScene()
        {
            ShareUtils.Push(JournalScene);
        }

        public void ShowBaseEditorScene() {
            ShareUtils.Push(BaseEditorScene);
        }

        public void ShowPveArmyPickerScene(Action onOk, string okLangKey = "Ok") {
            // Set returns the layer, whose Scene is what gets pushed.
            ShareUtils.Push(this.PveArmyPickerScene.Layer.Set(onOk, okLangKey).Scene);
        }

        public void ShowSelectBattleScene() {
            // The select-battle scene displays itself through Show rather than being pushed here.
            this.SelectBattleScene.Show();
        }

        public void ShowPveWhatArmy(Model.Config.CampaignLevel level, Action onBase, Action onShip, Action onClose) {
            // The level and callbacks are set on the layer before the scene is pushed, so the
            // layer already holds them when it appears.
            this.PveWhatArmyScene.Layer.Show(level, onBase, onShip, onClose);
            ShareUtils.Push(this.PveWhatArmyScene);
        }

        public void ShowChooseTroopsForHelp(Message message) {
            this.Chat.ShowChooseTroopsForHelp(message);
        }

        public void ShowCreateClan() {
            // Both clan actions reuse the same create-clan layer; ShowCreate and ShowChange decide
            // what it displays.
            this.CreateClanScene.Layer.ShowCreate();
        }

        public void ShowChangeClan(Clan profile) {
            this.CreateClanScene.Layer.ShowChange(profile);
        }

        public void ShowDialog(QuestEventType type, int quest, bool holdOnLast = false, Action last = null, Action done = null) {
            // When no dialog exists for this quest event, nothing is shown and the last and done
            // callbacks are not invoked.
            if (QuestDialogLayer.HasDialog(type, quest)) {
                this.QuestDialog.Show(type, quest, holdOnLast, last, done);
            }
        }
        #endregion

        


        public BuildingInfoScene BuildingInfo {
            get { return this._buildingInfo ?? (this._buildingInfo = new BuildingInfoScene()); }
        }
        public LayeredScene<InfoAndRatingsLayer> InfoAndRatings {
            get { return this._infoAndRatings ?? 
                (this._infoAndRatings = new LayeredScene<InfoAndRatingsLayer>(Share.UiLayerManager, "InfoAndRatings", BackingSceneMode.Transparent, LayerUiMode.Base)); }
        }

        #region Public calls
        public void ShowBuildingInfo(Building bld) {
            // The single cached BuildingInfo scene is rebound on every call, so showing another
            // building replaces the earlier binding.
            this.BuildingInfo.BindInfo(bld);
            ShareUtils.Push(this.BuildingInfo);
        }

        public void ShowBuildingInfo(Building bld, Model.User.User user) {
            this.BuildingInfo.BindInfo(bld, user);
            ShareUtils.Push(this.BuildingInfo);
        }

        public void ShowBuildingUpgrade(Building bld, UnityAction upg, int amount = 1) {
            this.BuildingInfo.BindUpg(bld, upg, amount);
            ShareUtils.Push(this.BuildingInfo);
        }

        public void ShowUserInfo(ObjectId userId) {
            // User info, clan search, clan info and ratings all share one InfoAndRatings scene.
            // Each call binds a panel type and id, then pushes. Search and leaderboard pass
            // ObjectId.None.
            this.InfoAndRatings.Layer.BindPanel(PanelType.UserInfoAndSearch, userId, false);
            ShareUtils.Push(this.InfoAndRatings);
        }

        public void ShowMyClan() {
            // With no clan the user goes to clan search; otherwise the user's clan is opened as a
            // clan id.
            if (Share.User.Clan.Empty) {
                this.ShowSearchClan();
            }
            else {
                this.ShowClanInfo(Share.User.Clan);
            }
        }

        public void ShowSearchClan() {
            this.InfoAndRatings.Layer.BindPanel(PanelType.UserInfoAndSearch, ObjectId.None, false);
            ShareUtils.Push(this.InfoAndRatings);
        }

        public void ShowClanInfo(ObjectId clanId) {
            this.InfoAndRatings.Layer.BindPanel(PanelType.ClanInfo, clanId, false);
            ShareUtils.Push(this.InfoAndRatings);
        }

        public void ShowRatings() {
            this.InfoAndRatings.Layer.BindPanel(PanelType.Leaderboard, ObjectId.None, false);
            ShareUtils.Push(this.InfoAndRatings);
        }
        #endregion



        public ShopScene ShopScene {
            get {
                // The created event fires only in this branch, so subscribers run once, when the
                // shop is first built.
                if (_shopScene == null) {
                    this._shopScene = new ShopScene();
                    if (ShopSceneCreated != null) {
                        ShopSceneCreated(this._shopScene);
                    }
                }
                return _shopScene;
            }
        }

        public BattleScene BattleSceneDirect
        {
            // Returns the field as is: no creation and no Prepare, so it can be null.
            get { return _battleScene; }
        }

        public BattleScene BattleScene
        {
            get
            {
                BattleScene res = _battleScene ?? (_battleScene = new BattleScene());
                // Prepare runs on every read of BattleScene, not only at creation, so each Show
                // call prepares the scene again.
                res.Prepare();
                return res;
            }
        }

        public BattleScene ShowBattleScene()
        {
            BattleScene scene = BattleScene; 
            ShareUtils.Push(scene);
            return scene;
        }

        public BattleScene ShowBattleSceneInsteadOfCurrent()
        {
            BattleScene scene = BattleScene;
            // PopPush swaps the current top scene for the battle scene instead of stacking on top
            // of it.
            Share.Scenes.PopPush(scene);
            return scene;
        }

        public void ShowFakeReplay() {
            // The fake replay path creates the battle scene without Prepare and without pushing
            // it.
            if (this._battleScene == null) {
                this._battleScene = new BattleScene();
            }
            this._battleScene.FakeReplay();
        }

        public PveScene PveScene
        {
            get
            {
                // With no PveLinks the getter returns null and nothing is cached, so callers must
                // check for null.
                if (Share.PrefabLinks.PveLinks == null)
                {
                    return null;
                }
                return _pveScene ?? (_pveScene = new PveScene());
            }
        }

        public void ShowPveScene(bool skipBattleChoise = false, bool pvpArrow = false, bool pveArrow = false)
        {
            // The statistics call is made even when the pve scene cannot be created.
            StatisticUtils.GotoWorld();
            var scene = PveScene;
            if (scene != null)
            {
                scene.SkipChoiseBattle = skipBattleChoise;
                // Reading HomeScene here creates the home scene if it does not exist yet; the
                // quest arrow is skipped during the tutorial.
                if (pveArrow && !QuestsUtils.InTutorial()) {
                     scene.MoveToQuestOnActivate(HomeScene.Layer.TipQuestId);                    
                }
                if (!skipBattleChoise) {
                     scene.ShowNoobsArrows(pvpArrow, pveArrow);   
                }
                // The pve scene is preloaded here rather than pushed.
                scene.PreloadScene();
            }
        }

        public SeeUserScene SeeUser {
            get { return this._seeUser ?? (this._seeUser = new SeeUserScene()); }
        }

        public SeeUserScene ShowSeeUser(ObjectId userId, bool withDamages) {
            SeeUserScene scene = SeeUser;
            // Flags are set on the shared scene before the push, so it opens with this user's
            // settings.
            scene.WithDamages = withDamages;
            scene.UserId = userId;
            ShareUtils.Push(scene);
            return scene;
        }

        public SeeUserScene ShowSeeUser(ObjectId userId, Model.User.User userProfile) {
            SeeUserScene scene = SeeUser;
            scene.SetUserProfile(userId, userProfile);
            ShareUtils.Push(scene);
            return scene;
        }

        public ArtifactScene ArtifactScene {
            get { return this._artifactScene ?? (this._artifactScene = new ArtifactScene()); }
        }

        public void ShowArtifactScene(bool playAddNewPart = false) {
            // The artifact scene is pushed first and configured afterwards, unlike most Show
            // methods here.
            ShareUtils.Push(this.ArtifactScene);
            this.ArtifactScene.Set(playAddNewPart);
        }

        public bool IntroSceneMade() {
            return this._introScene != null;
        }
        public IntroScene IntroScene {
            get { return _introScene ?? (_introScene = new IntroScene()); }
        }

        /// <summary>
        /// Runs the action at once if the shop exists; otherwise it is queued on ShopSceneCreated
        /// and runs when the ShopScene getter first builds it.
        /// </summary>
        public void ForShopScene(Action<ShopScene> action) {
            if (_shopScene != null) {
                action(_shopScene);
            } else {
                this.ShopSceneCreated += action;
            }
        }
    }
}
