namespace BelriNex.Unity.Game.Common.DebugBattle
{
	/// <summary>
	/// The army a debug or robot battle is fought with.
	/// </summary>
	public enum ArmyType
	{
		Destroyer,
		Stealer,
		Custom,
		Robot,
		RobotWave2,
		RobotWave2Repeat,
	}
}
