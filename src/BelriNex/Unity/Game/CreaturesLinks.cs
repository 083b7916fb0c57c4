/*
 * Serves serialized prefab and material references, choosing a random array element for human
 * prefabs and for body and head materials independently. RandomElement returns null for a null or
 * empty array; Random.Range with int bounds excludes the upper bound, so every index can be
 * picked.
 */
using BelriNex.Unity.Game.Ui;
using UnityEngine;

namespace BelriNex.Unity.Game
{
	public class CreaturesLinks : MonoBehaviour
	{
		[Header("Птички")]
		public GameObject Bird;

		public Villager[] Humans;

		public Villager Robot;

		// ReSharper disable once InconsistentNaming
		public Material[] HumanBodyMaterials;

		// ReSharper disable once InconsistentNaming
		public Material[] HumanHeadMaterials;

		public GameObject GetBirdPrefab()
		{
			return Bird;
		}

		public GameObject GetHumanPrefab()
		{
			var result = RandomElement(Humans);
			return result != null ? result.gameObject : null;
		}

		public GameObject GetRobotPrefab()
		{
			return Robot != null ? Robot.gameObject : null;
		}

		public void GetHumanMaterials(out Material bodyMat, out Material headMat)
		{
			bodyMat = RandomElement(HumanBodyMaterials);
			headMat = RandomElement(HumanHeadMaterials);
		}

		private static T RandomElement<T>(T[] arr) where T : Object
		{
			if (arr == null || arr.Length == 0) return null;
			return arr[Random.Range(0, arr.Length)];
		}
	}
}
