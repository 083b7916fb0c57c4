/*
 * Loads the player's clan war when the scene enters the stack and again whenever the clan's war
 * status changes, then switches between the attack layer and the between-wars countdown layer.
 * LoadWar clears MyClanWar and requests the war profile and full war info asynchronously. SetWar
 * then fills the attack layer, the ratings and the islands. ShowLayers runs after each step, but
 * it does nothing until the scene is active, so OnActivated runs it again. Island taps open a
 * member menu on one reused label. Attack checks the war rules, then hands off to the battle scene
 * under a UI freeze.
 */
using System.Collections.Generic;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Clan;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components.ClanWar;
using BelriNex.Unity.Game.Ui.ClanWar;
using BelriNex.Unity.Game.Ui.Home;
using Common.Nexus;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// The clan war screen: during a war the enemy clans' islands to pick a victim from, between
    /// wars the countdown to the next one.
    /// </summary>
    public class ClanWarsScene : SceneBase
    {
        private readonly ClanWarsAttackLayer _attackLayer;
        private readonly ClanWarsNoWarLayer _noWarLayer;
        /// <summary>
        /// Null when the attack layer has no IslandsPrefab; every use checks for this.
        /// </summary>
        private ClanWarVictimIslands _islands;
        /// <summary>
        /// Pool of user icons parented to the attack layer; SetWar gives it to the islands.
        /// </summary>
        private PoolManager.PoolOne _userIcons;
        /// <summary>
        /// One hidden label, reused for every member menu.
        /// </summary>
        private UserLabelScript _menuLabel;
        /// <summary>
        /// Built on the first ShowRatings call and kept for the life of the scene.
        /// </summary>
        private LayeredScene<ClanWarsRatingsLayer> _ratings;

        public ClanWarsScene()
            : base("ClanWars", BackingSceneMode.Default)
        {
            _attackLayer = InstantiateLayer<ClanWarsAttackLayer>(Share.UiLayerManager, LayerUiMode.Base, false);
            _noWarLayer = InstantiateLayer<ClanWarsNoWarLayer>(Share.UiLayerManager, LayerUiMode.Base, false);
            // Clan selection from the attack layer goes through SelectClan, so the islands follow
            // it.
            _attackLayer.Init(SelectClan);
        }

        /// <summary>
        /// The war of the player's clan, null until it is loaded or when there is none.
        /// </summary>
        public Model.ClanWar.ClanWar MyClanWar { get; private set; }

        public void Attack(ObjectId userId)
        {
            // The user-specific check runs first, and the general attack check runs only if it
            // passes; the first non-null error is shown.
            var err = ClanWarClientUtils.CanAttackUser(MyClanWar, userId) ?? ClanWarClientUtils.CanAttack(MyClanWar);
            if (err != null)
            {
                MessageBoxLayer.Warning(err, true);
                return;
            }
            // BattleScene releases freeze 1 when the victim is found or the attack fails.
            Share.UiEngine.Freezer.Freeze(1, true);
            Share.PrimaryScenes.BattleScene.StartClanWar(userId);
        }

        /// <summary>
        /// The war ratings, from the attack layer and between wars; its screen is built once and
        /// shown once its images are loaded.
        /// </summary>
        public void ShowRatings()
        {
            if (_ratings == null)
            {
                _ratings = new LayeredScene<ClanWarsRatingsLayer>(Share.UiLayerManager, "ClanWarsRatings", BackingSceneMode.Transparent, LayerUiMode.Base);
                _ratings.Layer.Init();
            }
            // Updated on every call, so the ratings show the current war, which is null between
            // wars.
            _ratings.Layer.UpdateCurrentWar(MyClanWar);
            _ratings.Layer.LoadImages(() => ShareUtils.Push(_ratings));
        }

        protected override void Init()
        {
            // Both prefabs are optional; without them the scene has no islands and no member menu.
            if (_attackLayer.IslandsPrefab != null)
            {
                var islands = Object.Instantiate(_attackLayer.IslandsPrefab);
                islands.transform.SetParent(Root.transform, false);
                _islands = islands.GetComponent<ClanWarVictimIslands>();
                _islands.Init(OnUserClick);
            }
            if (_attackLayer.UserInfoPrefab != null)
            {
                _userIcons = Share.Pools.UiPool.CreatePool(_attackLayer.UserInfoPrefab, 8, _attackLayer.transform);
                var label = Object.Instantiate(_attackLayer.UserInfoPrefab);
                // Kept inactive until a member menu opens on it.
                label.SetActive(false);
                _menuLabel = label.GetComponent<UserLabelScript>();
            }
        }

        protected override IInputState CreateInputState(IList<global::Unity.GameEngine.Touch> touches)
        {
            // Touches do nothing until the islands exist and a war has loaded.
            if (_islands == null || MyClanWar == null)
                return null;
            // The position is captured at touch start, and the island hit test runs on release
            // with that position.
            var position = touches[0].Position;
            return new InputStateOnUp(() =>
            {
                var info = _islands.IsClickToIsland(position, out var pointer, out var rightSide);
                if (info != null)
                    OnUserClick(info.UserId, pointer, rightSide, info.Points);
            });
        }

        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            // Unsubscribed in OnExitSceneStack, so a scene that has left the stack no longer
            // reloads.
            Share.Client.Clan.WarStatusChanged += OnWarStatusChanged;
            LoadWar();
        }

        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();
            Share.Client.Clan.WarStatusChanged -= OnWarStatusChanged;
            // Closes any member menu opened from this scene.
            ClanMemberMenuLayer.Close();
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            Share.Graphics.DisableBackgrounds();
            ShowLayers();
        }

        private void OnWarStatusChanged(ClanWarStatus status)
        {
            LoadWar();
        }

        private void LoadWar()
        {
            // Cleared first so the attack layer hides while the new war loads.
            MyClanWar = null;
            if (Share.Client.Clan.WarNow)
            {
                Share.Client.Info.RequestClanWarProfile(Share.Client.Clan.War.Id, war =>
                {
                    // A null profile goes to SetWar(null), so the screen stays without a war.
                    // Otherwise the full war info is loaded before the war is shown.
                    if (war == null)
                        SetWar(null);
                    else
                        ClanWarClientUtils.LoadFullClanWarInfo(war, () => SetWar(war));
                });
            }
            ShowLayers();
        }

        private void SetWar(Model.ClanWar.ClanWar war)
        {
            MyClanWar = war;
            if (war != null)
            {
                ClanWarClientUtils.OnTodayWarUpdated(war);
                if (_ratings != null)
                    _ratings.Layer.UpdateCurrentWar(war);
                _attackLayer.Set(war);
                if (_islands != null)
                    _islands.Set(war, _userIcons);
                // Every load resets the selection to no clan.
                SelectClan(ObjectId.None);
            }
            ShowLayers();
        }

        private void ShowLayers()
        {
            // Skipped while inactive; OnActivated calls this again.
            if (!Active)
                return;
            var war = MyClanWar != null;
            _attackLayer.Active = war;
            // The countdown shows only when the client reports no war. While a war exists but its
            // profile is still loading, neither layer is shown.
            _noWarLayer.Active = !war && !Share.Client.Clan.WarNow;
            if (_noWarLayer.Active)
                _noWarLayer.Set(ClanWarUtils.NextStart(Share.User.Now, Share.Client.Clan.ClanWarsDebug), LoadWar);
        }

        private void SelectClan(ObjectId clanId)
        {
            _attackLayer.SelectClan(clanId);
            if (_islands != null)
                _islands.SelectClan(clanId);
        }

        private void OnUserClick(ObjectId userId, Vector2 pos, bool rightSide, int points)
        {
            if (_menuLabel == null)
                return;
            // Only the user id is given to the label; the two other arguments are null.
            _menuLabel.SetUser(userId, null, null);
            ClanMemberMenuLayer.OpenMenu(_menuLabel, points, pos, rightSide);
        }
    }
}
