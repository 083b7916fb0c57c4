/*
 * DoRemove plays the falling-pieces animation when the object is active in the hierarchy,
 * otherwise it finishes at once; either way RemoveDone turns true when done, and the context menu
 * entry runs it from the editor.
 */
using UnityEngine;
using BelriNex.Unity.Game.Islands;

namespace BelriNex.Unity.Game.Components
{
	public class FallDownWhenDie : MonoBehaviour, IRemovableModel
	{
		[ContextMenu("Test fall down")]
		public void DoRemove()
		{
			if (gameObject.activeInHierarchy)
			{
				FallPieces.DoFallPiece(this, gameObject, OnFallDone);
			}
			else
			{
				OnFallDone();
			}
		}

		public bool RemoveDone { get; private set; }

		private void OnFallDone()
		{
			RemoveDone = true;
		}
	}	
}
