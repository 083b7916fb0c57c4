/*
 * Asset holding the last scene path, with its default asset location.
 */
using UnityEngine;

namespace WELVALIO.Menu {
	[System.Serializable]
	public class OpenScenesData : ScriptableObject {
		public const string DefaultPath = "Assets/Projects/WELVALIO/Data/OpenScene.asset";

		[SerializeField]
		private string _lastScene;
	}
}
