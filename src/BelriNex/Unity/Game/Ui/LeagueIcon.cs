/*
 * Shows a league rank as a group icon plus a sub-rank number, placed relative to the sprite's
 * pivot. SetLeague clamps the index and maps every run of three ranks onto one sprite; the lowest
 * and highest indexes get their own sprites and no number. With Hd set, a higher-resolution image
 * is loaded asynchronously. When it lands, a static event makes every active icon mark its
 * material dirty.
 */
using System;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class LeagueIcon : MonoBehaviour
    {
        public bool Hd = false;
        public Image LeagueImage;
        public TextMeshProUGUI LeagueNumberText;
        public int League;

        /// <summary>
        /// Static, so one HD load redraws all icons; each instance subscribes in Awake and
        /// unsubscribes in OnDestroy, so destroyed icons are not called.
        /// </summary>
        private static event Action HdImageSet;

        private void Awake()
        {
            HdImageSet += Redraw;
        }

        private void OnDestroy()
        {
            HdImageSet -= Redraw;
        }

        private void Redraw()
        {
            if (gameObject.activeInHierarchy)
                LeagueImage.SetMaterialDirty();
        }

        /// <summary>
        /// With 5 sprites, allLeagues = (5-2)*3+1 = 10. Index 0 uses sprite 0 and index 10 uses
        /// sprite 4, both without a number. Index 4 gives id (3/3)+1 = 2 and ToRoman(3 - 3%3 = 3).
        /// Index 6 gives id 2 and ToRoman(1), so a higher index within a group shows a smaller
        /// number.
        /// </summary>
        public void SetLeague(int leagueIndex)
        {
            UiSprites sprites = null;
            if (Share.PrefabLinks != null && Share.PrefabLinks.UiLinks != null)
                sprites = Share.PrefabLinks.UiLinks.Sprites;
            // Without sprites, nothing changes, including League.
            if (sprites == null)
            {
                return;
            }
            if (leagueIndex < 0)
            {
                Debug.LogWarning("Invalid league index: " + leagueIndex);
                leagueIndex = 0;
            }

            int leaguesCount = 3; // count of leagues in one league group
            // maximum league index
            var allLeagues = (sprites.LeagueIcons.Length - 2) * leaguesCount + 1;
            if (leagueIndex > allLeagues)
                leagueIndex = allLeagues;

            League = leagueIndex;

            if (leagueIndex == 0 || leagueIndex == allLeagues) // outside ranks
            {
                var id = leagueIndex == 0 ? 0 : sprites.LeagueIcons.Length - 1;
                SetLeagueImage(sprites, id);
                LeagueNumberText.gameObject.SetActive(false);
            }
            else
            {
                // setting picture and image
                var id = ((leagueIndex - 1) / leaguesCount) + 1;
                
                SetLeagueImage(sprites, id);
                LeagueNumberText.text = TimeUtils.ToRoman(leaguesCount - (leagueIndex - 1) % leaguesCount);
                LeagueNumberText.gameObject.SetActive(true);
            }
        }

        private void SetLeagueImage(UiSprites sprites, int id)
        {
            LeagueImage.sprite = sprites.LeagueIcons[id];
            RelocateLeagueNumber();
            if (Hd)
            {
                Share.ImageManager.StorageLoadLeagueIconImage(id, false, () =>
                    Share.ImageManager.LoadLeagueIconImage(LeagueImage, null, id, () =>
                    {
                        RelocateLeagueNumber();
                        if (HdImageSet != null) HdImageSet();
                    }));
            }
        }

        /// <summary>
        /// Re-places the number on resize, but only while it is visible.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            if (LeagueNumberText.gameObject.activeSelf)
                RelocateLeagueNumber();
        }

        /// <summary>
        /// The sprite is scaled to fit, so ratio is the smaller axis scale. An image of 100x100
        /// with a 200x100 sprite gives ratio 0.5; with pivot (100,80), the offset is (0,30)*0.5 =
        /// (0,15).
        /// </summary>
        private void RelocateLeagueNumber()
        {
            var sprite = LeagueImage.sprite;
            var imageSize = LeagueImage.rectTransform.rect.size;
            var spriteSize = sprite.rect.size;

            var ratio = Mathf.Min(imageSize.x / spriteSize.x, imageSize.y / spriteSize.y);

            // sprite.pivot= image plus widths (from the bottom)
            // spriteSize/2= image plus widths modified from center(since it is anchor)
            // spriteSize= image plus widths
            // pivot-spriteSize/2= shift ad image.width & image.height are equal
            // (pivot-spriteSize/2)*ratio= resize image
            LeagueNumberText.rectTransform.anchoredPosition = (sprite.pivot - (spriteSize / 2.0f)) * ratio;
        }
    }
}
