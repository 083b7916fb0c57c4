/*
 * Twenty-seven Visit overloads, one per condition or action class, and every implementing class
 * must provide each of them. The overload is chosen from the argument's static type, so a call
 * made with a concrete class reaches that class's overload. A new class needs its own overload
 * here and in every implementation.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
	public interface IQuestConditionVisitor
	{
		void Visit(CompleteQuestCondition condition);
		void Visit(CompleteCampaignLevelCondition condition);
		/// <summary>
		/// Action classes such as PutTreasureAction share this visitor, and their parameter is
		/// still named condition.
		/// </summary>
		void Visit(PutTreasureAction condition);
		void Visit(TakeTreasureCondition condition);
		void Visit(SpawnMonsterAction condition);
		void Visit(KillMonsterCondition condition);
		void Visit(TapCloseCondition condition);
		void Visit(StayCondition condition);
		void Visit(KillCountCondition condition);
		void Visit(QuestTakenCondition condition);
		void Visit(WorkCondition condition);
		void Visit(MakeArmyCondition condition);
		void Visit(BuildCondition condition);
		void Visit(SetNameCondition condition);
		void Visit(GiveUnitsAction condition);
		void Visit(RevealCondition condition);
		void Visit(GiveShieldAction condition);
		void Visit(PvpAttackCondition condition);
		void Visit(RemoveFlyerCondition condition);
		void Visit(GenerateFlyerAction condition);
		void Visit(SinkUnitsCondition condition);
		void Visit(FillUnitsCondition condition);
        void Visit(SailingCondition condition);
		void Visit(NeverCondition condition);
		void Visit(GiveArtifactAction condition);
		void Visit(ManyMonstersCondition condition);
		void Visit(ZorgWaveCondition condition);
	}
}
