/*
 * Keeps a pooled shadow model under its owner on the ground plane each update, and destroys the
 * pooled shadow when the component is destroyed.
 */
using Unity.Utils;
using static Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class ObjectShadowComponent : IUpdatableComponent, IDestroyableComponent, IComponent
	{
		private readonly Transform _owner;
		private PooledObject _shadow;
		private readonly Transform _transform;
	
		public ObjectShadowComponent(Transform owner, PooledObject shadow)
		{
			_owner = owner;
			_shadow = shadow;
			_transform = _shadow.Model.transform;
		}

		public void Update()
		{
			// A destroyed Unity transform compares equal to null, so the shadow just stops
			// following.
			if (_owner != null)
			{
				var pos = _owner.localPosition;
				// Only local positions are copied, so shadow and owner line up only if both share
				// the same parent space.
				pos.y = 0f;
				_transform.localPosition = pos;
			}
		}

		public void Destroy()
		{
			if (_shadow.Model != null)
				_shadow.Destroy();
		}
	}
}
