/*
 * Drives one share-to-wall checkbox row. Setting ShareType loads the toggle's saved state and the
 * icon from SocnetUtils and refreshes the reward label. SaveToggleState writes the current check
 * state back. The reward label shows only for BattleWin, and only when the matching quest is taken
 * on a supported platform.
 */
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui {
	public class SocnetWallpostToggle : MonoBehaviour {
		public Image Icon;
		public TMPro.TextMeshProUGUI Reward;
		public Toggle Toggle;
		private SocnetUtils.WallpostShareType _type;
		
		public SocnetUtils.WallpostShareType ShareType {
			get { return _type; }
			set  {
				_type = value;
				// The setter does all of the setup, so the row shows nothing valid until ShareType
				// is assigned.
				InitToggle();
			}
		}

		public void OnEnable() {
			UpdateReward();
		}

		public void OnDisable() {
			Reward.gameObject.SetActive(false);
		}

		public bool IsOn {
			get { return Toggle.isOn; }
			private set {Toggle.isOn = value;}
		}
		public void SaveToggleState(){
			SocnetUtils.SetShareToggle(ShareType, IsOn);
		}

		public void UpdateReward() {
			// Hidden first, so any type other than BattleWin, or a quest that is not taken, leaves
			// the label off.
			Reward.gameObject.SetActive(false);
			switch (_type) {
				case SocnetUtils.WallpostShareType.BattleWin:
					if (Platform.MobileWithEditor || GamePlatform.Gameroom) {
						Quest battleQuest = Share.Quests.IsTaken(QuestsUtils.FacebookWallPostQuest)
								? Share.ConfigCity.Quest[QuestsUtils.FacebookWallPostQuest]
								: null;
						if (battleQuest != null) {
							Reward.text = string.Format("+ {0}", battleQuest.Reward.ToRewardStringWithSpaces());
							Reward.gameObject.SetActive(true);
						}
					}
					break;
			}
		}

		private void InitToggle() {
			IsOn = SocnetUtils.GetShareToggle(ShareType);
			Icon.sprite = SocnetUtils.SocnetIcon;
			
			UpdateReward();
		}
	}
}
