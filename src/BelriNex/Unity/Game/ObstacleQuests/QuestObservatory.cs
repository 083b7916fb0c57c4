/*
 * Observatory quest handler. Selecting the observatory opens the current stage's dialog once per
 * quest id and hides the Talk button for that selection; the info action reopens the dialog at any
 * time. The stage is chosen from headquarters level and two quest checks.
 */
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;

namespace BelriNex.Unity.Game.ObstacleQuests
{
    public class QuestObservatory : ObstacleQuestBase
    {
        /// <summary>
        /// Set when selection opened the dialog on its own; AddActionButtons reads and clears it,
        /// so only the next button build skips Talk.
        /// </summary>
        private bool _skipTalkBtn;

        public QuestObservatory(HomeScene scene, ObstacleQuestsController controller) : base(scene, controller)
        {
        }

        public override void SelectObstacle(Obstacle obstacle)
        {
            int questId = GetQuestId();
            if (!IsQuestDialogShown(questId))
            {
                ShowQuestDialog(questId);
                _skipTalkBtn = true;
            }
        }

        public override void AddActionButtons(Obstacle obstacle, SelectionLayer layerActionButtons)
        {
            if (!_skipTalkBtn)
            {
                layerActionButtons.ShowAction(BuildingActionType.Talk);
            }
            _skipTalkBtn = false;
        }

        public override void ShowObstacleInfo(Obstacle obstacle)
        {
            ShowQuestDialog(GetQuestId());
        }

        private static int GetQuestId()
        {
            int id;
            // Checks run in order and the first true one wins: HQ level 4 with no trap talk due
            // skips the first two and gives 300130.
            if (BuildingsUtils.HqLevel(Share.City.Buildings) < 3)
            {
                id = 300110;
            }
            else if (QuestsUtils.ShouldTalkAboutTraps())
            {
                id = 300120;
            }
            else if (BuildingsUtils.HqLevel(Share.City.Buildings) < 5)
            {
                id = 300130;
            }
            else if (QuestsUtils.ShouldTalkAboutSpells())
            {
                id = 300140;
            }
            else
            {
                id = 300150;
            }
            return id;
        }
    }
}
