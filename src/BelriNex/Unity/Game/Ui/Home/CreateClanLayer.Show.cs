using BelriNex.Model.Clan;

namespace BelriNex.Unity.Game.Ui.Home
{
    public partial class CreateClanLayer
    {
        /// <summary>
        /// Opens the form to found a clan: empty fields, a random flag and the creation cost.
        /// </summary>
        public void ShowCreate()
        {
            _createMode = true;
            Name.interactable = true;
            CreateButton.gameObject.SetActive(true);
            OkButton.gameObject.SetActive(false);
            ShowMain();
            ShareUtils.Push(Scene);
        }

        /// <summary>
        /// Opens the form on the options of the player's clan; its name stays as it is.
        /// </summary>
        public void ShowChange(Clan profile)
        {
            _createMode = false;
            var options = profile.Options;
            Name.text = options.Name;
            Name.interactable = false;
            Desc.text = options.Description;
            MinRating.text = options.MinRating.ToString();
            Opened.isOn = options.Open;
            WarParticipant.isOn = options.War;
            FlagPanel.Icon = options.Icon;
            CreateButton.gameObject.SetActive(false);
            OkButton.gameObject.SetActive(true);
            ShowMain();
            ShareUtils.Push(Scene);
        }
    }
}
