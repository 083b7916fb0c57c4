/*
 * Exposes the last sky object to wake as a static value. The first position that is not the origin
 * becomes DefaultPosition, and later wakes keep it.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Intro {
	public class IntroSkyHorizon : MonoBehaviour {
		public static GameObject GameObject { get; private set; }
		public static Vector3 DefaultPosition { get; private set; }

		public void Awake() {
			GameObject = this.gameObject;
			if(DefaultPosition == Vector3.zero)
				DefaultPosition = this.gameObject.transform.position;
		}
	}
}
