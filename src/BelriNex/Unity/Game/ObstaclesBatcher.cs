/*
 * Statically batches every mesh found under the "Obstacles" scene object when the Batch flag is on
 * and the tutorial is not running, logging each object's name and the time taken.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{
	public class ObstaclesBatcher : MonoBehaviour
	{
		public static bool Batch;

		public static void BatchObstacles()
		{
			if (!Batch || QuestsUtils.InTutorial())
			{
				 return;
			}
			Stopwatch sw = new Stopwatch();
			sw.Start();
			// Requires an active object named "Obstacles"; GameObject.Find returns null otherwise.
			Transform obstaclesRoot = GameObject.Find("Obstacles").transform;
			List<GameObject> childs = new List<GameObject>();
			var comps = global::Unity.Utils.Utils.ComponentInAllChildren<MeshFilter>(obstaclesRoot);
			foreach (MeshFilter m in comps)
			{
				UnityEngine.Debug.Log(m.gameObject.name);
				// Marked static before Combine, which batches them under the root.
				m.gameObject.isStatic = true;
				childs.Add(m.gameObject);
			}
			StaticBatchingUtility.Combine(childs.ToArray(), obstaclesRoot.gameObject);
			sw.Stop();
			UnityEngine.Debug.LogFormat("batching obstacles {0}, {1} ms", childs.Count, sw.ElapsedMilliseconds);
		}
	}
}
