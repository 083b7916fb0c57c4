/*
 * Serializable settings for one destroy phase: a percent the inspector limits to 0–100, plus two
 * lists of effect objects.
 */
namespace BelriNex.Unity.Game.Components {
  using System;
  using UnityEngine;

  [Serializable]
  public class DestroyPhase {
    [Range(0, 100)]
    public int Percent;


    public GameObject[] EnabledEffects;
    public GameObject[] DisableEffects;
  }
}
