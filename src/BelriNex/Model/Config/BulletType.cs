/*
 * Skips 5: TurretSniper is 4, UnitArcher is set to 6, and the rest count on from there, so Letank
 * is 22.
 */
namespace BelriNex.Model.Config
{
	public enum BulletType
	{
		Turret,
		TurretMortar,
		TurretAir,
		TurretSungun,
		TurretSniper,
		UnitArcher = 6,
		UnitBazooka,
		UnitHealer,
		UnitAir,
		UnitDragon,
		UnitBomber,
		TrapBomb,
		TrapBigBomb,
		TrapMomentoMore,
		TrapAir,
		TrapAirDirect,
		TurretTesla,
		TurretFlameThrower,
		MachineGun,
		UnitClipper,
		TurretCrossBow,
		Letank
	}
}
