/*
 * Shows user and clan info on a label.
 */
using BelriNex.Model.Clan;
using BelriNex.Model.Types;
namespace BelriNex.Unity.Game.Ui {
    internal interface IUserLabel {
        void ShowInfo(UserInfo userInfo, ClanInfo info);
    }
}
