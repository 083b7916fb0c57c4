/*
 * Holds the ship gun flash and hit points used by mob animations.
 */
using UnityEngine;
using Unity.Bundles;


namespace BelriNex.Unity.Game.Components.Pve
{
  public class PveFightShipAnimator : MonoBehaviour
  {
    public ShoterFlashUnityWithKickBack GunFire;
    public Transform[] Damages;    
  }
}
