/*
 * A shooter with no flash: ShowFlash does nothing and returns 0, GotoNextTarget does nothing, and
 * bullets start at this object's own position and rotation.
 */
using BelriNex.Model.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
	public class TeslaShooterFlashUnity : ShoterUnityBase {
		public override float ShowFlash(LiveBattleObject target = null) {
			return 0f;
		}

		public override void GotoNextTarget(LiveBattleObject target = null) {
		}

		public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
			pos = transform.position;
			rotate = transform.rotation;
		}
	}
}
