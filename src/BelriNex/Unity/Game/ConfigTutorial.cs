using Common.Geometry;

namespace BelriNex.Unity.Game
{
	// Конфиг сражения в обучении
	public static class ConfigTutorial
	{
	    /// <summary>
	    /// Grid positions the tutorial hand points at: index 0 is the unit hitting the gate, index
	    /// 1 the spectators, both for an attack from above.
	    /// </summary>
	    public static FVector[] TutorialBattleHand = new FVector[2] // это хардкод позиции, на которую нужно указывать рукой
	    {
	            new FVector(26, 18), // позиция юнита, ударяющего по воротам (при атаке сверху)
            new FVector( 30, 18 )}; // позиция зрителей (при атаке сверху)
	}
}
