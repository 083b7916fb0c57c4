/*
 * Plays one of two fly triggers, chosen at random, once enough time has passed since the last
 * flash.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
  public class MeleeAnimatorUnity : ShoterAnimatorUnity
  {
    const string AnimNameFlyingRandom1 = "FlyExpression1";
    const string AnimNameFlyingRandom2 = "FlyExpression2";
    int _animNameFlyingRandom1;
    int _animNameFlyingRandom2;
    bool _initedRandom;

    public bool DoFlyRandom()
    {
      // Trigger hashes are computed on first use.
      if (!_initedRandom)
      {
        _initedRandom = true;
        _animNameFlyingRandom1 = Animator.StringToHash(AnimNameFlyingRandom1);
        _animNameFlyingRandom2 = Animator.StringToHash(AnimNameFlyingRandom2);
      }

      // Requires three flash animation durations since the last flash and an Animator. The return
      // value says whether a trigger was set.
      if (Time.time >= LastFlashAnimationStartTime + AnimationDuration*3 && Animator != null)
      {
        Animator.SetTrigger(Random.value < 0.5f ? _animNameFlyingRandom1 : _animNameFlyingRandom2);
        return true; 
      }

      return false;
    }
  }
}
