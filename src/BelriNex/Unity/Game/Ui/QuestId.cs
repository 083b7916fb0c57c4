namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Quests done by an action outside the game. FinishAdventure and SecretStory name no quest of
    /// the config yet.
    /// </summary>
    public static class QuestId
    {
        public const int JoinGroup = QuestsUtils.GroupQuest;
        public const int AppSettings = QuestsUtils.SocPermissionsQuest;
        public const int Assign = QuestsUtils.AssignFacebookQuest;
        public const int RateGame = QuestsUtils.RateGameQuest;
        public const int FinishAdventure = -1;
        public const int SecretStory = -2;
    }
}
