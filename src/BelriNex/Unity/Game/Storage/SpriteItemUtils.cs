/*
 * Extension lookup over SpriteItem arrays: a linear scan returns the first sprite whose NameId
 * equals nameId by ordinal string comparison, or null when nothing matches.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Storage
{
	public static class SpriteItemUtils
	{
		public static Sprite GetSprite(this SpriteLinker.SpriteItem[] items, string nameId)
		{
			for (var i = 0; i < items.Length; i++)
			{
				var sprite = items[i];
				if (sprite.NameId == nameId)
				{
					return sprite.Sprite;
				}
			}
			return null;
		}
	}
}
