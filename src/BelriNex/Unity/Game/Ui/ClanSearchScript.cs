/*
 * Clan search panel. ShowRecommendedClans and OnSearchButtonClick each show a loading note and ask
 * the server for clans. Both replies land in OnGetClansList, which either fills the list and hides
 * the note or shows a not-found note. The create clan button is refreshed on each show and appears
 * only for a user with no clan and a clan bunker of level 1 or more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui.Scroll;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using Common.Nexus;

using Debug = UnityEngine.Debug;

namespace BelriNex.Unity.Game.Ui
{
    public class ClanSearchScript : MonoBehaviour
    {
        public TMP_InputField SearchString;
        public TextMeshProUGUI NoteText;
        public SearchClanScrollOptimizer ScrollOptimizer;
        public GameObject CreateClanButton;

        private bool _isInitialized;

        public void ShowRecommendedClans()
        {
            // First call only: sets up the scroll list, a 15-character input limit and
            // per-character validation through ShareUtils.NameCharacterValidate.
            if (!_isInitialized)
            {
                ScrollOptimizer.Init();
                SearchString.characterLimit = 15;
                SearchString.onValidateInput = (s, i, c) => ShareUtils.NameCharacterValidate(s, i, c);
                ScrollOptimizer.SetItems(null);
                _isInitialized = true;
            }

            SetCreateClanButton();

            // Clearing the box keeps an old query from sitting above the recommended list.
            ClearSearchParameters();
            SetNote("SearchClan.Loading");
            Share.Client.Info.RecommendedClans(true, true, OnGetClansList);
        }

        public void ShowSearchResult(string request)
        {
            if (!string.IsNullOrEmpty(request))
            {
                SearchString.text = request;
                OnSearchButtonClick();
            }
            else
            {
                ShowRecommendedClans();
            }

            SetCreateClanButton();
        }

        public void OnEndEdit()
        {
            // Only a Return or keypad Enter press in this frame starts a search; any other way of
            // ending the edit does not.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                OnSearchButtonClick();
            }
        }

        public void OnSearchButtonClick()
        {
            // A blank or whitespace-only query falls back to the recommended list.
            if (string.IsNullOrEmpty(SearchString.text.Trim()))
            {
                ShowRecommendedClans();
                return;
            }

            // Emptied first so old results are not shown while the search is pending.
            ScrollOptimizer.SetItems(null);
            SetNote("SearchClan.Loading");
            Share.Client.Info.FindClans(SearchString.text.Trim(), null, OnGetClansList);
        }

        public void OnCreateClanButtonClick()
        {
            Share.PrimaryScenes.ShowCreateClan();
        }

        private void SetCreateClanButton()
        {
            var clanBunker = Share.City.Buildings.FindByDescripition(Share.ConfigCity.Building[SpecialBuilding.ClanBunker]);
            var active = !Share.User.Clan.Valid && clanBunker != null && clanBunker.Level > 0;
            CreateClanButton.SetActive(active);
        }

        private void SetNote(string text)
        {
            NoteText.text = LangUtils.Lang(text);
            NoteText.gameObject.SetActive(true);
        }

        private void HideNote()
        {
            NoteText.gameObject.SetActive(false);
        }

        private void ClearSearchParameters()
        {
            SearchString.text = string.Empty;
        }

        private void OnGetClansList(IEnumerable<ClanInfo> clansList)
        {
            // Reuses the sequence if it is already an IList, so Any and SetItems do not enumerate
            // it twice.
            var clans = clansList as IList<ClanInfo> ?? clansList.ToList();
            if (clans.Any())
            {
                HideNote();
                ScrollOptimizer.SetItems(clans);
            }
            else
            {
                // The list is not cleared here, so items set before the request remain.
                SetNote("SearchClan.DataNotFound");
            }
        }

        public void OnInputChanged()
        {
            // TextMeshPro input field checks text on CharValidation callback, but here we have callback after text is changed - so we can remove invalid characters
            SearchString.text = StringUtils.RemoveTextMeshProTags(SearchString.text, false);
        }
    }
}
