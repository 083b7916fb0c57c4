/*
 * The constructor subscribes RunWave to the building's prepare-to-attack event, and Destroy
 * unsubscribes it before base teardown. RunWave calls ShowFlash toward the target when the model
 * component is a ShoterComponent and plays the air-wave sound. It does nothing when there is no
 * model component.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components.Home;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class AirSweeperBattleComponent : AirSweeperComponent
	{
		public AirSweeperBattleComponent(BattleBuilding building, ObjectComponent modelComponent)
			: base(building, modelComponent)
		{
			BattleObjectUtils.AddEventOnPrepareToAttack(building, RunWave);
		}

		private void RunWave(int i, LiveBattleObject target, BulletType bulletType)
		{
			if (base.ModelComponent != null)
			{
				ShoterComponent shoterComponent = base.ModelComponent as ShoterComponent;
				if (shoterComponent != null)
				{
					shoterComponent.ShowFlash(target);
				}
				AudioSoundExt.Play(BattlePoolManager.Effect.AirWaveShoot);
			}
		}

		public override void Destroy()
		{
			BattleObjectUtils.RemoveEventOnPrepareToAttack((BattleBuilding)(object)base.Building, RunWave);
			base.Destroy();
		}
	}
}
