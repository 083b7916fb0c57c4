/*
 * Owns a list of obstacle objects and destroys all of them on Destroy, then drops the list so a
 * second call does nothing.
 */
using System.Collections.Generic;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
	public class AllObstaclesComponent : IDestroyableComponent
	{
		private IList<GameObject> _obstacles;

		public AllObstaclesComponent(IList<GameObject> obstacles)
		{
			_obstacles = obstacles;
		}

		public void Destroy()
		{
			if (_obstacles != null)
			{
				foreach (var gameObject in _obstacles)
				{
					Object.Destroy(gameObject);
				}
			}
			_obstacles = null;
		}
	}
}
