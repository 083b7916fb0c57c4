/*
 * Answers UI questions about the current tutorial quest and about taken PvE quests. Most methods
 * take the current tutorial quest id from Share.Quests.TutorialQuest and look up its config in
 * Share.ConfigCity.Quest. They then test the type of its CompleteCondition, the first building id
 * of a build condition, or markers in ExtraData. An id of 0 is treated as no tutorial quest.
 * InTutorial and several other checks also return false in the editor. Other members filter the
 * taken quests down to PvE ones and their map points. Some walk backwards through chains of quests
 * linked by CompleteQuestCondition. The rest pick the arrow type for a quest's goal or adjust
 * displayed progress.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.ObstacleQuests;
using UnityEngine;
using Config = BelriNex.Model.Config.Config;
using Nexus = Common.Nexus;
using UnityEngine.Assertions;

namespace BelriNex.Unity.Game
{
	public static class QuestsUtils
	{

        /// <summary>
        /// Fixed quest and building ids matched against config ids and TutorialQuest results
        /// elsewhere in the game.
        /// </summary>
        public const int GroupQuest = 200110;
        public const int SocPermissionsQuest = 200120;
        public const int SailHomeQuest = 100168;
        public const int AssignFacebookQuest = 200130;
        public const int RateGameQuest = 200140;
        public const int TutorialStartQuest = 100020;
        public const int TutorialAfterIntroQuest = 100025;
        public const int TutorialAfterRevengeQuest = 100070;
        public const int TutorialLastPreparationsQuest = 100170;
        public const int TutorialCompleteQuest = 100200;
        public const int ObservatoryTrapsQuest = 300120;
        public const int ObservatorySpellsQuest = 300140;
        public const int SamsungWelcomeQuest = 200150;
        public const int FacebookWallPostQuest = 200155;
        public const int FirstRobotsQuest = 200055;
        public const int FirstCampaign = 1;
        public const int FirstQuestAfterTutorial = 25;
        
        public const int ObservatoryId = 27;
        public const int ShipWreckageId = 26;
        public const int ShipWreckagePart1 = 32;
        public const int ShipWreckagePart2 = 34;
        public const int ShipWreckagePart3 = 35;
        /// <summary>
        /// Public and mutable; it lists the three part ids in part order.
        /// </summary>
        public static int[] WreckageParts = new[] { ShipWreckagePart1, ShipWreckagePart2, ShipWreckagePart3 };

        public static bool ForceLearnProduce()
        {
            return Share.PrimaryScenes.HomeSceneMade() && Share.PrimaryScenes.HomeScene.IsHintProduceArmy;
        }

        public static int TutorialQuest()
        {
            return Share.Quests.TutorialQuest();
        }

        public static bool InTutorial()
        {
            // Editor sessions never count as in tutorial, whatever quest is current.
            return !Share.IsEditor && TutorialQuest() != 0;
        }

        public static bool TutorialFirstQuest()
        {
            return !Share.IsEditor && TutorialQuest() == TutorialStartQuest;
        }

        public static bool IsTutorialCompleteQuest()
        {
            return !Share.IsEditor && TutorialQuest() == TutorialCompleteQuest;
        }

        public static bool TutorialAfterRobotsAttackedUs()
        {
            return !Share.IsEditor && TutorialQuest() == 100055;
        }

        /// <summary>
        /// Maps the quest id to a stage by descending thresholds. 100170 or above gives 3, 100070
        /// or above gives 2, 100025 or above gives 1, and 100020 or above gives 0. For example,
        /// 100055 falls in stage 1, and no tutorial quest (0) gives -1. There is no editor check
        /// here, and any id at or above 100170, such as 2xxxxx ids, also gives 3.
        /// </summary>
        public static int TutorialStage()
        {
            var quest = TutorialQuest();
            if (quest >= TutorialLastPreparationsQuest) {
                return 3;
            }
            if (quest >= TutorialAfterRevengeQuest) {
                return 2;
            }
            if (quest >= TutorialAfterIntroQuest) {
                return 1;
            }
            if (quest >= TutorialStartQuest) {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// True for army-production goals and for build goals above level 1, meaning upgrades. A
        /// build goal at level 1 gives false.
        /// </summary>
        public static bool TutoriaNeedSelection()
        {
            int quest = TutorialQuest();
            var conf = Share.ConfigCity.Quest[quest];
            var action = conf.CompleteCondition as MakeArmyCondition;
            if (action != null) {
                return true;
            }
            var buildC = conf.CompleteCondition as BuildCondition;
            return buildC != null && buildC.Level > 1;
        }

        /// <summary>
        /// Same army test as above, but it tolerates a missing quest table or quest entry by
        /// returning false.
        /// </summary>
        public static bool TutorialNeedProduce()
        {
            var quest = TutorialQuest();
            var cQuest = Share.ConfigCity.Quest;
            if (cQuest != null) {
                var makeArmyAction = Share.ConfigCity.Quest[quest];
                if (makeArmyAction != null) {
                    return makeArmyAction.CompleteCondition is MakeArmyCondition;
                }
            }
            return false;
        }

        public static bool TutorialNeedUpgradeHighlight(Building bld)
        {
            int quest = TutorialQuest();
            var bldCode = Share.ConfigCity.Quest[quest];
            var buildC = bldCode.CompleteCondition as BuildCondition;
            // Only the first building id of the condition is compared.
            return buildC != null && buildC.Descriptions[0] == bld.DescriptionId;
        }

        /// <summary>
        /// An army goal returns the barracks. A build goal returns the matching building only when
        /// it sits exactly one level below the target: target 3 with the building at level 2
        /// returns it, and at level 3 returns null.
        /// </summary>
        public static Building TutorialHighlightedBuilding()
        {
            var quest = Share.ConfigCity.Quest[TutorialQuest()];
            var buildC = quest.CompleteCondition as BuildCondition;
            if (quest.CompleteCondition is MakeArmyCondition) {
                return Share.City.Buildings.FindBarracks();
            } else if (buildC != null) {
                var b = Share.City.Buildings.FindByDescripitionId(buildC.Descriptions[0]);
                if (b != null) {
                    if (b.Level == buildC.Level - 1) {
                        return b;
                    }
                }
            }
            return null;
        }

        public static void CompleteTutorialQuests()
        {
            // The loop ends only when each debug CompleteQuest call changes what TutorialQuest
            // returns. In the editor InTutorial is false, so the loop does nothing.
            while (InTutorial()) {
                int quest = TutorialQuest();
                Share.Client.Debug.CompleteQuest(quest);
            }
        }

		public static bool InDialog()
		{
			return Share.PrimaryScenes.QuestDialog.Active;
		}


		public static bool InExtra()
		{
			return Share.PrimaryScenes.QuestDialog.Extra;
		}

		public static bool NeedTap()
		{
			var questId = TutorialQuest();
			// The id is checked against 0 before the config lookup.
			return questId != 0 && Share.ConfigCity.Quest[questId].CompleteCondition is TapCloseCondition;
		}
		
		public static bool IsTutorialSetName()
		{
			var questId = TutorialQuest();
            return questId != 0 && Share.ConfigCity.Quest[questId].CompleteCondition is SetNameCondition;
		}

		public static bool IsTutorialIntro()
		{
			var questId = TutorialQuest();
			return questId == TutorialStartQuest;
		}
		
		public static bool IsTutorialWeAttackBadRobots()
		{
			if (!InTutorial()) {
				return false;
			}
			var qConfig = Share.ConfigCity.Quest[TutorialQuest()];
			// Quest 100040 counts by id; otherwise any tutorial quest whose goal is finishing a
			// campaign level counts.
			if (qConfig != null && qConfig.Id == 100040) {
				return true;
			}
			return qConfig != null && qConfig.CompleteCondition is CompleteCampaignLevelCondition;
		}
		
		public static int TutorialBattleLevel()
		{
            if (!InTutorial()) {
                return 0;
            }
            var conf = Share.ConfigCity.Quest[TutorialQuest()];
            var c = conf.CompleteCondition as CompleteCampaignLevelCondition;
            // Returns the campaign level of the goal, or 0 outside the tutorial or when the goal
            // is of another type.
            return c == null? 0 : c.Level;
		}


        public static bool IsPve(this Quest q)
        {
            // Delayed-reward quests are never PvE. Non-tutorial quests otherwise are, and tutorial
            // quests are PvE only when IsTutorialPve says so.
            return q.RewardType != RewardType.Delayed &&
                   (!Quest.IsTutorial(q.Id) || q.IsTutorialPve());
        }

        #region Misc

        public static Vector? PathTo(this Quest q) 
        {
            // Reads the text between "(pathto " and the next ")": for "(pathto X)", the 8
            // characters of the prefix are skipped and "X" goes to ParseCell. Only the first
            // marker is used, and a marker without a closing ")" makes Substring throw.
            var pos = q.ExtraData.IndexOf("(pathto ");
            if (pos < 0) {
                return null;
            }
            var posEnd = q.ExtraData.IndexOf(")", pos);
            var map = Share.User.Pve.Map.ConfigMap;
            return map.ParseCell(q.ExtraData.Substring(pos + 8, posEnd - (pos + 8)));
        }
        public static Vector? Center(this Quest q)
        {
            // Same parsing as PathTo for the "(center " marker, which is also 8 characters long.
            var pos = q.ExtraData.IndexOf("(center ");
            if (pos < 0) {
                return null;
            }
            var posEnd = q.ExtraData.IndexOf(")", pos);
            var map = Share.User.Pve.Map.ConfigMap;
            return map.ParseCell(q.ExtraData.Substring(pos + 8, posEnd - (pos + 8)));
        }


        public static bool IsDark()
        {
            if (!InTutorial()) {
                return false;
            }
            var qConfig = Share.ConfigCity.Quest[TutorialQuest()];
            // Substring match, so the marker may sit among other ExtraData text.
            return qConfig.ExtraData.Contains("(dark)");
        }

        public static bool IsTutorialBuildTower()
        {
            if (!InTutorial()) {
                return false;
            }
            var qConfig = Share.ConfigCity.Quest[TutorialQuest()];
            var buildC = qConfig.CompleteCondition as BuildCondition;
            // Build goals count only when their first building id is 12.
            return buildC != null && buildC.Descriptions[0] == 12;
        }

		public static bool IsRobotsAttackUs()
		{
			if (IsTutorialRobotsAttackUs()) {
				return true;
			}
            var battle = Share.BattleService.Battle;
            // Besides the tutorial case, any active battle flagged Fake also counts.
            return battle != null && battle.Fake;
		}

		public static bool IsTutorialRobotsAttackUs()
		{
			if (!InTutorial()) {
				return false;
			}
			var qConfig = Share.ConfigCity.Quest[TutorialQuest()];
			return qConfig != null && qConfig.ExtraData.Contains("(robots attack!)");
		}

        public static bool IsTutorialAchieves()
        {
            if (!InTutorial()) {
                return false;
            }
            var qConfig = Share.ConfigCity.Quest[TutorialQuest()];
            // Exact equality, unlike the Contains checks used for the bracketed markers.
            return qConfig != null && qConfig.ExtraData == "achieves";
        }

        public static bool IsTutorialAchieves(Quest quest)
        {
            return quest != null && quest.ExtraData == "achieves";
        }

        public static bool IsTutorialDup()
		{
			if (!InTutorial()) {
				return false;
			}
            return IsTutorialDup(TutorialQuest());
		}

        /// <summary>
        /// This overload does not check InTutorial and works for any quest id.
        /// </summary>
        public static bool IsTutorialDup(int qq)
        {
            var qConfig = Share.ConfigCity.Quest[qq];
            return qConfig != null && qConfig.ExtraData == "tap";
        }

		public static string TapText()
		{
			int quest = TutorialQuest();
			var data = Share.ConfigCity.Quest[quest].ExtraData;
			// Null or empty ExtraData falls back to the literal "no comment".
			return !string.IsNullOrEmpty(data) ? data : "no comment";
		}

        public static bool NeedToLearnHowToProduceArmyForTheFirstFight()
        {
            // Applies only outside the editor and the tutorial, with HQ at level 2 or lower. It
            // then requires no attack victories at all and exactly 2 PvE victories, so a third PvE
            // win turns it off.
            if (!Share.IsEditor       && 
                !InTutorial()           && 
                BelriNex.Model.User.BuildingsUtils.HqLevel(Share.City.Buildings) <= 2) {
                var statistics = Share.User.Statistics;
                long victories = statistics[BelriNex.Model.User.StatisticId.AttackVictories];
                long victoriesWithNpc = statistics[BelriNex.Model.User.StatisticId.PveAttackVictories];
                return victories == 0 && victoriesWithNpc == 2;
            }
            return false;
        }

        public static bool CenterCameraRespectingNpc()
		{
			if (!InTutorial()) {
				return false;
			}
			int quest = TutorialQuest();
			var conf = Share.ConfigCity.Quest[quest].CompleteCondition as BuildCondition;
			if (conf != null) {
				// Only build goals whose first building id is 12 or 1 qualify.
				if (conf.Descriptions[0] == 12 || conf.Descriptions[0] == 1) {
					return true;
				}
			}
			return false;
		}
		
		public static void StartRobotsAttack()
		{
		}

		
		/// <summary>
		/// Lazy iterator: Taken and the config are read while the caller enumerates, and ids
		/// without a config entry are skipped.
		/// </summary>
		public static IEnumerable<Quest> TakenPve()
		{
			for (int i = 0; i < Share.Quests.Taken.Count; ++i) {
				var qq = Share.ConfigCity.Quest[Share.Quests.Taken[i]];
				if (qq != null && qq.IsPve()) {
					yield return qq;
				}
			}
			yield break;
        }

        public static IEnumerable<Quest> TakenPveWithBaseHelper()
        {
            for (int i = 0; i < Share.Quests.Taken.Count; ++i)
            {
                var qq = Share.ConfigCity.Quest[Share.Quests.Taken[i]];
                if (qq != null ) {
                    // Also yields quests that pass IsBaseHelperPve even when IsPve is false.
                    if (qq.IsPve() || qq.IsBaseHelperPve())
                    {
                        yield return qq;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// The caller's list is cleared and refilled with the points of all taken PvE quests in
        /// quest order. Duplicate points are kept and quests without points add nothing.
        /// </summary>
        public static void AllMapPlaces(List<Vector> result)
		{
			result.Clear();
			foreach (var quest in TakenPve()) {
                if (quest.Points == null) {
                    continue;
                }
				for (int j = 0; j < quest.Points.Length; j++) {
					result.Add(quest.Points[j]);
				}
			}
		}

		public static Quest QuestForPoint(Vector p)
		{
			foreach (var quest in TakenPve()) {
				// Returns the first taken PvE quest whose points include p, or null.
				if (quest.Points != null && System.Linq.Enumerable.Contains(quest.Points, p)) {
					return quest;
				}
			}
			return null;
		}

        /// <summary>
        /// Walks back through predecessors via the first id of each CompleteQuestCondition. The
        /// walk continues while a predecessor's name is the starting quest's CutName prefix
        /// followed by a digit. A name equal to the prefix, one with a non-digit next, or a
        /// different name stops it. Finding any PvE predecessor inside that run gives false; the
        /// starting quest itself is never tested.
        /// </summary>
        public static bool FirstInSausage(this int quest)
        {
            var qq = Share.ConfigCity.Quest[quest];
            var firstName = Quest.CutName(qq.Name);
            while (qq.StartCondition is CompleteQuestCondition) {
                var sit = qq.StartCondition as CompleteQuestCondition;
                var nextquest = sit.Ids[0];
                qq = Share.ConfigCity.Quest[nextquest];
                if (qq.Name.StartsWith(firstName)) {
                    if (qq.Name.Length <= firstName.Length || !char.IsDigit(qq.Name[firstName.Length])) {
                        break;
                    }
                    if (qq.IsPve()) {
                        return false;
                    }
                } else {
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same walk as FirstInSausage but collects the PvE predecessors' ids. If Q3
        /// follows Q2, which follows Q1, all PvE, the list for Q3 is gathered as Q2, Q1 and
        /// reversed to Q1, Q2. The starting quest is not included.
        /// </summary>
        public static List<int> PreviousPveList(this int quest)
        {
            var result = new List<int>();
            var qq = Share.ConfigCity.Quest[quest];
            var firstName = Quest.CutName(qq.Name);
            while (qq.StartCondition is CompleteQuestCondition) {
                var sit = qq.StartCondition as CompleteQuestCondition;
                var nextquest = sit.Ids[0];
                qq = Share.ConfigCity.Quest[nextquest];
                if (qq.Name.StartsWith(firstName)) {
                    if (qq.Name.Length <= firstName.Length || !char.IsDigit(qq.Name[firstName.Length])) {
                        break;
                    }
                    if (qq.IsPve()) {
                        result.Add(nextquest);
                    }
                } else {
                    break;
                }
            }
            Nexus.Utils.ReverseList(result); // they inserted first
            return result;
        }

        public static void CheckForSocnetSettingsQuestCompleted(System.Action<bool> response)
        {
            SocnetUtils.CheckForSocnetSettingsQuestCompleted(response);
        }

        #endregion

        #region QuestFragments

        public static bool NeedObservatory()
        {
            var level = BelriNex.Model.User.BuildingsUtils.HqLevel(Share.City.Buildings);

			// Fires only at HQ level exactly 3 when traps cannot be made, or exactly 5 when spells
			// cannot.
			return (level == 3 && !CanMakeTraps()) || (level == 5 && !CanMakeSpells());
        }

        public static bool ShouldTalkAboutTraps() {
            // True whenever no trap building exists. Otherwise it is true only at HQ level 3 while
            // the trap dialog of the observatory quest has not been shown.
            if (Share.City.Buildings.FindBySpecial(SpecialBuilding.Trap) == null) {
                return true;
            }
            if (!ObstacleQuestsController.IsQuestDialogShown(ObservatoryTrapsQuest) && 
                Share.User.HqLevel == 3) {
                return true;
            }
            return false;
        }

        public static bool ShouldTalkAboutSpells()
        {
            // Same rule as ShouldTalkAboutTraps, for the spell factory at HQ level 5.
            if (Share.City.Buildings.FindBySpecial(SpecialBuilding.SpellFactory) == null) {
                return true;
            }
            if (!ObstacleQuestsController.IsQuestDialogShown(ObservatorySpellsQuest) &&
                Share.User.HqLevel == 5) {
                return true;
            }
            return false;
        }

        public static bool CanMakeTraps()
        {
            return true;
           
        }

        public static bool CanMakeSpells()
        {
            return true;
        }

        #endregion NoobsArrows

        /// <summary>
        /// Checks run in order and the first match wins. A build goal at level 1 or lower gives
        /// Build and above 1 gives Upgrade. A campaign-level or quest-completion goal gives Pve. A
        /// missing quest, missing condition or unlisted condition type gives None.
        /// </summary>
        public static NoobsArrowType GetNoobsArrowTypeForQuest(int id)
        {
            var q = Share.ConfigCity.Quest[id];
            if (q != null && q.CompleteCondition != null) {
                var parameter = q.CompleteCondition;
                var buildC = parameter as BuildCondition;
                if (buildC != null) {
                    return buildC.Level <= 1
                               ? NoobsArrowType.Build
                               : NoobsArrowType.Upgrade;
                }

                if (parameter is PvpAttackCondition) {
                    return NoobsArrowType.Pvp;
                }

                if (parameter is CompleteCampaignLevelCondition || parameter is CompleteQuestCondition) {
                    return NoobsArrowType.Pve;
                }

                if (parameter is MakeArmyCondition) {
                    return NoobsArrowType.MakeArmy;
                }

                if (parameter is ZorgWaveCondition) {
                    return NoobsArrowType.ZorgsWave;
                }

                if (parameter is RemoveFlyerCondition) {
                    return NoobsArrowType.RemoveFlyer;
                }
            }
            return NoobsArrowType.None;
        }
        
        public static bool IsBuildingForQuest(int buildingId, int questId)
        {
            var q = Share.ConfigCity.Quest[questId];
            if (q != null && q.CompleteCondition != null) {
                var parameter = q.CompleteCondition;
                var buildC = parameter as BuildCondition;
                // Any of the condition's building ids may match here, not only the first one.
                return buildC != null && buildC.Descriptions != null && System.Linq.Enumerable.Contains(buildC.Descriptions, buildingId);
            }
            return false;
        }

        public static void PatchQuestProgressValues(int questId, ref int current, ref int max)
        {
            //не показывать валуны на 2 квесте про постройку шахты
            if (questId == 200020 || questId == 200050) {
                // Rescales progress to a maximum of 2: current 5 of max 6 becomes 5 - (6 - 2) = 1
                // of 2.
                current = current - (max - 2);
                max = 2;
            }
        }
    }
}
