/*
 * Collects the IPveClickBehaviour components on the same object in Awake, and either runs all of
 * them with a null argument or disables all of them.
 */
using BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class EffectsOnBuildingScript : MonoBehaviour
	{
		private IPveClickBehaviour[] _effects;

		public void Awake()
		{
			_effects = GetComponents<IPveClickBehaviour>();
		}

		public void PlayEffects()
		{
			if (_effects != null)
			{
				for (int i = 0; i < _effects.Length; ++i)
				{
					_effects[i].Run(null);
				}
			}
		}
		
		public void DisableEffects()
		{
			if (_effects != null)
			{
				for (int i = 0; i < _effects.Length; ++i)
				{
					_effects[i].enabled = false;
				}
			}
		}
	}
}
