/*
 * Plays the mob side of a PvE fight on an object with an Animator. AnimateFightStart parents the
 * player's ship under ShipContainer, warms the damage-effect pool and schedules the "Fight"
 * animator flag, which Update sets once the scheduled time passes. AnimateFightDone clears the
 * flag and hides the ship. Between these calls the shot and damage methods flash the mob's guns
 * and hit effects, flash the ship gun, and place pooled hit effects on the ship side nearest the
 * mob. All of them rely on the ship animator cached at fight start.
 */
using UnityEngine;
using Unity.Bundles;
using Unity.Utils;


namespace BelriNex.Unity.Game.Components.Pve
{
  [RequireComponent(typeof(Animator))]
  public class PveFightMobAnimator : PrefabIdForBundle
  {
    public Transform ShipContainer;

    [Tooltip("Из чего может стрелять моб")]
    public ShoterUnityBase[] MobShoters;

    [Tooltip("Эффекты попадания в моба")]
    public ShoterUnityBase[] MobDamages;

    [Tooltip("Каким эффектом моб дамажит корабль игрока")]
    public GameObject[] DamagesEffectPrefab;
    public PveMobDeathEffect Death;

    public float TransitionToFightDuration = 0.25f;

    private Animator _animator;
    private GameObject _ship;
    private PveFightShipAnimator _shipAnimator;
    /// <summary>
    /// Time at which Update turns on "Fight"; zero means nothing is scheduled.
    /// </summary>
    private float _startFightAnimationTime;
    /// <summary>
    /// Remembers an active fight so OnEnable can set the flag again.
    /// </summary>
    private bool _inFight;

    public void AnimateFightStart(GameObject ship, float duration = 0f, float pause = 0f)
    {
      // The flag waits for the pause plus half the transition, e.g. duration 1 and pause 0.5 give
      // Time.time + 1.
      _startFightAnimationTime = Time.time + pause + duration / 2f;

      if (Share.Pools != null && Share.Pools.PvePool != null)
      {
        foreach (var g in DamagesEffectPrefab)
        {
          // One pooled instance per effect prefab is created up front so UserDamaged can take them
          // from the pool.
          Share.Pools.PvePool.CreatePool(g, 1);
        }
      }

      _ship = ship;
      if (ship != null)
      {
        ship.SetActive(true);
        var shipTransform = ship.transform;
        if (shipTransform.parent != ShipContainer)
        {
          shipTransform.SetParent(ShipContainer, false);
        }
        // The local pose is reset even when the ship already sits in ShipContainer.
        shipTransform.localPosition = Vector3.zero;
        shipTransform.localRotation = Quaternion.identity;

        _shipAnimator = ship.GetComponent<PveFightShipAnimator>();

        var propellers = ship.GetComponent<PveShipPropellers>();
        if (propellers != null)
        {
          propellers.AnimateVisible(false, 0f);
          // Propellers are hidden at once, then shown over half the duration, with pause plus half
          // the duration as the third argument, the same moment the "Fight" flag is due.
          propellers.AnimateVisible(true, duration * 0.5f, pause + duration * 0.5f);
        }
        else
        {
          Debug.LogWarning("Undefined PveShipPropellers at " + ship.FullName(), ship);
          ship.SetActive(true);
        }
      }
      else
      {
        Debug.LogWarning("ship is null");
        // Without a ship animator, UserShot and UserDamaged do nothing.
        _shipAnimator = null;
      }
    }

    public void AnimateFightDone(float duration)
    {
      _inFight = false;
      // Cancels a start that has not fired yet, so Update cannot turn "Fight" back on after the
      // fight ends.
      _startFightAnimationTime = 0f;
      if (_animator != null)
      {
        _animator.SetBool("Fight", false);
      }
      _shipAnimator = null;

      if (_ship != null)
      {
        var propellers = _ship.GetComponent<PveShipPropellers>();
        if (propellers != null)
        {
          propellers.AnimateVisible(false, duration);
        }
        else
        {
          // Ships without propellers are deactivated instead of being faded out.
          _ship.SetActive(false);
        }
        _ship = null;
      }
    }

    public void MobShot(int gunIndex = 0)
    {
      // An out-of-range index, including any index when MobShoters is empty, is logged and
      // ignored.
      if (gunIndex < 0 || gunIndex >= MobShoters.Length)
      {
        Debug.LogError("Wrong MobShot index=" + gunIndex + " at " + gameObject.FullName(), gameObject);
        return;
      }
      var fire = MobShoters[gunIndex];
      if (fire != null)
      {
        fire.ShowFlash();
      }
      else
      {
        Debug.LogError("MobShoters index=" + gunIndex + " is null at " + gameObject.FullName(), gameObject);
      }
    }

    public void MobShotWithDamage(int gunIndex = 0)
    {
      MobShot(gunIndex);
      UserDamaged();
    }

    public void MobRandomShot()
    {
      // With no shooters, Random.Range(0, 0) returns 0, which MobShot then rejects with a logged
      // error.
      MobShot(Random.Range(0, MobShoters.Length));
    }

    public void MobRandomShotWithDamage()
    {
      MobShot(Random.Range(0, MobShoters.Length));
      UserDamaged();
    }

    public void MobAllShotWithDamage()
    {
      for (var i = 0; i < MobShoters.Length; i++)
      {
        MobShot(i);
      }

      // Damage is applied once after every gun has fired, not once per gun.
      UserDamaged();
    }

    public void MobDamage(int hitIndex = 0)
    {
      var hit = MobDamages[hitIndex];
      if (hit != null)
      {
        hit.ShowFlash();
      }
      else
      {
        Debug.LogError("MobHits index=" + hitIndex + " is null at " + gameObject.FullName(), gameObject);
      }
    }

    public void MobRandomDamage()
    {
      var cnt = MobDamages.Length;
      if (cnt > 0)
      {
        MobDamage(Random.Range(0, cnt));
      }
      else
      {
        Debug.LogWarning("Mob " + gameObject.FullName() + " has not MobDamages", gameObject);
      }
    }

    public void UserShot()
    {
      if (_shipAnimator != null && _shipAnimator.GunFire != null)
      {
        _shipAnimator.GunFire.ShowFlash();
      }
    }

    public void UserShotWithDamage()
    {
      UserShot();
      MobRandomDamage();
    }

    public void UserShotWithDamageIndex(int index)
    {
      UserShot();
      MobDamage(index);
    }

    public void UserDamaged()
    {
      if (_shipAnimator == null)
      {
        return;
      }

      // The mob's root position relative to the container, rotated into the container's local
      // axes, used to pick which side of the ship was hit.
      var pos = ShipContainer.InverseTransformDirection(_animator.rootPosition - ShipContainer.position);

      // nearest side
      var imin = -1;
      var minD = float.MaxValue;
      for (var i = 0; i < _shipAnimator.Damages.Length; i++)
      {
        var side = _shipAnimator.Damages[i];
        // Compares against each damage point's localPosition; on a tie the earlier index is kept.
        var d = (side.localPosition - pos).sqrMagnitude;
        if (d < minD)
        {
          minD = d;
          imin = i;
        }
      }

      // imin stays -1 only when the ship has no damage points.
      if (imin >= 0)
      {
        // A random effect prefab is taken; it is expected to have been pooled by
        // AnimateFightStart.
        var prefab = DamagesEffectPrefab[Random.Range(0, DamagesEffectPrefab.Length)];
        GameObject damage = null;
        if (Share.Pools != null && Share.Pools.PvePool != null)
        {
          damage = Share.Pools.PvePool.GetFromPool(prefab, 1);
        }
        else
        {
          Debug.LogError("PvePool is null");
        }
        if (damage != null)
        {
          // The effect takes the world position and rotation of the chosen damage point.
          damage.transform.position = _shipAnimator.Damages[imin].position;
          damage.transform.rotation = _shipAnimator.Damages[imin].rotation;
        }
      }
      else
      {
        Debug.LogWarning("Undefined PVE ship damage at side=" + pos);
      }
    }

    public void Awake()
    {
      _animator = GetComponent<Animator>();
    }

    public void Update()
    {
      // Fires once, because resetting the time to zero stops later frames from setting the flag
      // again.
      if (_startFightAnimationTime != 0f && Time.time >= _startFightAnimationTime)
      {
        _startFightAnimationTime = 0f;
        _inFight = true;
        _animator.SetBool("Fight", true);
      }
    }

    public void OnEnable()
    {
      // Reapplies the flag when the object is enabled again during a fight.
      if (_inFight && _animator != null)
      {
        _animator.SetBool("Fight", true);
      }
    }

    public bool ShowDeath()
    {
      if (Death != null)
      {
        Death.Execute();
        // Returns whether a death effect was configured and run.
        return true;
      }
      return false;
    }
  }
}
