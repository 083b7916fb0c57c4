/*
 * One island in the campaign map, drawn in a locked, open or cleared state. Init binds it to a
 * container and a CampaignLevel. Set derives visibility from the user's Pve progress and then
 * loads sprites, choosing which ones by whether the lock ended up visible. Selected swaps name
 * labels and buttons, and Pressed goes through the container's Select and PveBattle, so selection
 * state lives in the container rather than here.
 */
using System;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;
using TMPro;
using Unity.ImageLoader;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.OPve
{
    /// <summary>
    /// Матч в кампании. Островок.
    /// </summary>
    public class OPveLevel : MonoBehaviour
    {
        public GameObject[] Stars;
        public TextMeshProUGUI Name;
        public TextMeshProUGUI SelectedName;
        public TextMeshProUGUI LockedName;
        public TextMeshProUGUI RuinedName;
        public GameObject BattleButton;
        public GameObject ButtonBacklight;
        public Image Island;
        public GameObject Factory;
        public GameObject FactoryRuined;
        public GameObject Lock;
        public GameObject RoboButton;
        public GameObject Point;
        public GameObject StarsBlock;
        public GameObject TutorialArrow;
        public GameObject Upper;

        private IPveLevelContainer _layer;

        /// <summary>
        /// Матч кампании, которому соответствует панель
        /// </summary>
        public CampaignLevel Level { get; private set; }

        /// <summary>
        /// Инициализировать панель
        /// </summary>
        /// <param name="layer">Контейнер</param>
        /// <param name="levelInfo">Матч кампании</param>
        public void Init(IPveLevelContainer layer, CampaignLevel levelInfo)
        {
            // The container is kept for Pressed, which asks it to select this island and start
            // battles.
            _layer = layer;
            Level = levelInfo;
            string levelId = ShareUtils.DisplayName(Level);
            Name.text = levelId;
            SelectedName.text = levelId;
            LockedName.text = levelId;
            RuinedName.text = levelId;

            // Clears the backlight from any earlier state.
            Highlight = false;
            // Upper is moved out of this island so it is no longer a child of it.
            Unbind(Upper);
        }

        private void Unbind(GameObject o)
        {
            // Reparents to the grandparent while keeping the world position, then makes it the
            // last sibling so it draws above the other islands.
            o.transform.SetParent(transform.parent.parent, true);
            o.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Можно ли атаковать
        /// </summary>
        public bool CanAttack
        {
            get
            {
                // The status output is discarded. Only the Success result matters here.
                CampaignLevelStatus _;
                return Share.User.Pve.CheckAttack(Level, false, out _, true) == AttackResult.Success;
            }
        }

        public bool Highlight
        {
            set
            {
                // The backlight is optional, so a missing reference is skipped.
                if (ButtonBacklight != null)
                {
                    ButtonBacklight.SetActive(value);
                }
            }
        }

        public int LevelStars
        {
            get { return Share.User.Pve.LevelStatus(Level).Stars; }
        }

        public void Set(System.Action onAllSpritesLoaded = null)
        {
            // Each property read queries the user's Pve data again, so both values are cached for
            // the checks below.
            var canAttack = CanAttack;
            StarsBlock.SetActive(canAttack);
            Lock.SetActive(!canAttack);
            Point.SetActive(canAttack);
            var levelStars = LevelStars;
            // Three stars counts as cleared: the factory is swapped for its ruined version. A
            // locked island shows neither.
            Factory.SetActive(canAttack && levelStars < 3);
            FactoryRuined.SetActive(canAttack && levelStars >= 3);
            if (canAttack)
            {
                for (var i = 0; i < Stars.Length; i++)
                {
                    // Shows the first LevelStars stars. Example: with 2 stars, Stars[0] and
                    // Stars[1] are on and the rest are off.
                    Stars[i].SetActive(i < LevelStars);
                }
            }
            if(TutorialArrow != null){
                // The arrow points only at an open, untouched island during the tutorial, and only
                // if the island has an arrow at all.
                TutorialArrow.SetActive(QuestsUtils.InTutorial() && canAttack && levelStars == 0);
            }
            // Starts in the unselected look; SelectBattleLayer.Select can select it later.
            Selected(false);
            // Must run after the SetActive calls above, because FillImagesWithSprites checks
            // Lock.activeSelf to choose the sprites.
            FillImagesWithSprites(onAllSpritesLoaded);
        }

        private void FillImagesWithSprites(System.Action onAllSpritesLoaded = null)
        {
            // All sprites go into one loader so that a single Commit callback covers them
            // together.
            SyncImageLoader loader = Share.ImageManager.SyncLoader();            
            Share.ImageManager.AddPveCampaighSpriteToLoad(loader, Island, PveCampaignSprite.Island);

            // A locked island loads only the lock. An open one loads the factory, ruined factory
            // and robot sprites instead.
            if (Lock.activeSelf)
            {
                Share.ImageManager.AddPveCampaighSpriteToLoad(loader, Lock.GetComponent<UnityEngine.UI.Image>(), PveCampaignSprite.Lock);                
            }
            else
            {
                Share.ImageManager.AddPveCampaighSpriteToLoad(loader, Factory.GetComponent<UnityEngine.UI.Image>(), PveCampaignSprite.Factory);
                Share.ImageManager.AddPveCampaighSpriteToLoad(loader, FactoryRuined.GetComponent<UnityEngine.UI.Image>(), PveCampaignSprite.FactoryRuined);                
                Share.ImageManager.AddPveCampaighSpriteToLoad(loader, RoboButton.GetComponent<UnityEngine.UI.Image>(), PveCampaignSprite.Robot);
            }

            loader.Commit(onAllSpritesLoaded);
        }

        /// <summary>
        /// Unloads all five images whatever state the island is in, including images whose sprites
        /// were never loaded.
        /// </summary>
        public void ClearLoadedSprites()
        {
            Share.ImageManager.UnloadSpriteFromImage(Island, false, false);
            Share.ImageManager.UnloadSpriteFromImage(Lock.GetComponent<UnityEngine.UI.Image>(), false, false);
            Share.ImageManager.UnloadSpriteFromImage(Factory.GetComponent<UnityEngine.UI.Image>(), false, false);
            Share.ImageManager.UnloadSpriteFromImage(FactoryRuined.GetComponent<UnityEngine.UI.Image>(), false, false);
            Share.ImageManager.UnloadSpriteFromImage(RoboButton.GetComponent<UnityEngine.UI.Image>(), false, false);
        }

        /// <summary>
        /// All four labels are hidden first, so exactly one is shown: selected, locked, cleared at
        /// 3 stars or more, or plain, in that order of priority.
        /// </summary>
        internal void Selected(bool value)
        {
            Name.gameObject.SetActive(false);
            SelectedName.gameObject.SetActive(false);
            LockedName.gameObject.SetActive(false);
            RuinedName.gameObject.SetActive(false);
            if (value)
            {
                SelectedName.gameObject.SetActive(true);
            }
            else
            {
                if (!CanAttack)
                {
                    LockedName.gameObject.SetActive(true);
                }
                else if (LevelStars >= 3)
                {
                    RuinedName.gameObject.SetActive(true);
                }
                else
                {
                    Name.gameObject.SetActive(true);
                }
            }

            if (value)
            {
                if (CanAttack)
                {
                    RoboButton.SetActive(true);
                    BattleButton.gameObject.SetActive(true);
                }
                else
                {
                    // A selected locked island gets no buttons; its lock is enlarged to 1.2
                    // instead.
                    Lock.transform.localScale = new Vector3(1.2f, 1.2f, 1);
                }
            }
            else
            {
                // Deselecting undoes both branches: it resets the lock scale and hides both
                // buttons.
                Lock.transform.localScale = new Vector3(1, 1, 1);
                RoboButton.SetActive(false);
                BattleButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// With SelectBattleLayer as the container, Select returns true only if this island was
        /// already selected. So the first tap selects it and a second tap starts the battle.
        /// </summary>
        public void Pressed()
        {
            if (_layer.Select(this) && CanAttack)
            {
                // During the tutorial, only the level named by TutorialBattleLevel can start a
                // battle.
                if (!QuestsUtils.InTutorial() || QuestsUtils.TutorialBattleLevel() == Level.Id)
                {
                    _layer.PveBattle(Level);
                }
            }
        }
    }
}
