/*
 * Form for creating a clan or changing an existing clan's options, depending on _createMode. Init
 * resets and wires the fields when the layer enters the scene stack, and UpdateIcon shows the icon
 * that the flag panel edits. OnCreateButtonClick validates the options and sends them through
 * Share.Client.Clan, and Result handles the answer. _creating is true while a request is pending
 * and keeps Close from closing the scene.
 */
using Common.Nexus;
using BelriNex.Model.Clan;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public partial class CreateClanLayer : UiLayerWithFrame
    {
        public TMP_InputField Name;
        public TextMeshProUGUI NameLabel;
        public TMP_InputField Desc;
        public TMP_InputField MinRating;
        public Image FlagImage;
        public Toggle Opened;
        public Toggle WarParticipant;
        public GameObject MainPanel;
        public CreateFlagPanel FlagPanel;
        public CostButton CreateButton;
        public Button ChangeFlagButton;
        public Button OkButton;

        private bool _creating;
        private bool _createMode;
        private string _warned;

        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            Init();
        }

        private void Init()
        {
            // Clearing the warned name lets the name warning show again on each entry.
            _warned = null;

            if (_createMode)
            {
                Name.text = string.Empty;
                Desc.text = string.Empty;
                FlagPanel.Icon = BelriNex.Model.Clan.Clan.RandIcon();
                // Create mode shows the clan cost on the button; edit mode leaves the fields as
                // they are.
                CreateButton.Set(Share.ConfigCity.Misc.ClanCost, OnCreateButtonClick);
                Name.onValidateInput = ShareUtils.NameCharacterValidate;
            }

            Header.SetClose(Close);
            FlagPanel.SetOk(OnFlagPanelOk);
            UpdateIcon();
            // Every edit of the description is reported as user activity.
            Desc.onValueChanged.AddListener(str => { Share.UiEngine.UpdateLastAction(); });
        }

        private void OnFlagPanelOk()
        {
            ShowMain();
            UpdateIcon();
        }

        private void UpdateIcon()
        {
            ClanIconHelper.SetImage(FlagImage, FlagPanel.Icon, log: true);
        }

        private void Close()
        {
            if (!_creating)
            {
                Scene.Close();
            }

            // Icon images are unloaded even when the scene stays open because a request is
            // pending.
            Share.ImageManager.UnloadClanIconImages(FlagImage);
        }

        protected override void BackButtonPressed()
        {
            Close();
        }

        private void ShowMain()
        {
            FlagPanel.Hide();
            MainPanel.SetActive(true);
        }

        private void ShowFlags()
        {
            MainPanel.SetActive(false);
            FlagPanel.Show();
        }

        public void OnChangeFlagButtonClick()
        {
            ShowFlags();
        }

        public void OnCreateButtonClick()
        {
            var opts = new ClanOptions
            {
                Name = Name.text.Trim(),
                Icon = FlagPanel.Icon,
                Description = Desc.text.Trim(),
                Open = Opened.isOn,
                War = WarParticipant.isOn
            };
            // A blank or non-numeric value parses to 0, and the clamp keeps the result within
            // 0..10000, so 25000 becomes 10000 and -5 becomes 0.
            int.TryParse(MinRating.text.Trim(), out opts.MinRating);
            opts.MinRating = MathUtils.Clamp(opts.MinRating, 0, 10000);

            ClanReply reply;
            if (_createMode)
            {
                // A name that the filter would change triggers one warning; pressing again with
                // the same name skips the warning and goes on to creation.
                if (_warned != opts.Name && opts.Name != RenameUserLayer.Antimat.RemoveMat(opts.Name, false))
                {
                    _warned = opts.Name;
                    MessageBoxLayer.ShowOkDialog(LangUtils.Lang("CreateClanLayer.Antiat.Header"),
                        LangUtils.Lang("CreateClanLayer.Antiat.Text"));
                    return;
                }

                // Only creation sends the player's country.
                opts.Country = Share.User.Country;
                // Local checks run before any request, and a failing reply is shown without
                // contacting the server.
                reply = opts.Check();

                if (reply == ClanReply.Success)
                {
                    _creating = true;
                    Share.Client.Clan.Create(opts, Result);
                }
            }
            else
            {
                reply = opts.Check();

                if (reply == ClanReply.Success)
                {
                    _creating = true;
                    Share.Client.Clan.ChangeOptions(opts, Result);
                }
            }

            if (reply != ClanReply.Success)
            {
                MessageBoxLayer.ShowCreateClanReply(reply);
            }
        }

        private void Result(ClanReply res)
        {
            // Creation always shows the reply, success included; editing shows only failures.
            if (_createMode || res != ClanReply.Success)
            {
                MessageBoxLayer.ShowCreateClanReply(res);
            }
            _creating = false;

            if (res == ClanReply.Success)
            {
                // On success, scenes are popped back to the home scene.
                Share.Scenes.PopTill(Share.PrimaryScenes.HomeScene);
            }
        }

        public void OnNameValueChanged()
        {
            // Strips TextMeshPro tags from the typed text so rich-text markup cannot enter the
            // name.
            Name.text = Name.text.RemoveTextMeshProTags();
        }

        public void OnDescValueChanged()
        {
            Desc.text = Desc.text.RemoveTextMeshProTags();
        }
    }
}
