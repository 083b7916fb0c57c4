/*
 * Holds one weapon type's produced stock as entries in ascending description-id order, with at
 * most one entry per id and every count positive. It also keeps two weight totals. Change adjusts
 * an entry's count and moves either Weight or Locked by the configured weight times the count.
 * Unlock and ReleaseLocked later take locked weight back out of Weight. Weapons owns one list per
 * type and changes stock through it.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
  public class WeaponList : IEnumerable<ProducedWeapon>
  {
    private readonly ILogger _log;
    private readonly List<ProducedWeapon> _list = new List<ProducedWeapon>();

    public WeaponList(ILogger log, WeaponType type)
    {
      _log = log;
      Type = type;
    }

    public int Weight { get; private set; }

    public WeaponType Type { get; private set; }

    public int Count { get { return _list.Count; } }

    public int Locked { get; private set; }

    public ProducedWeapon this[int i] { get { return _list[i]; } }

    public void Change(Config.Config config, int id, int count, bool lockSpace)
    {
      // The change is the per-unit weight times the signed count; for example, weight 3 and count
      // -2 give -6.
      int change = config.WeaponWeight(Type, id) * count;
      // With lockSpace, removing units leaves Weight unchanged and raises Locked instead; in the
      // example above, Locked grows by 6.
      if (lockSpace)
        Locked -= change;
      else
        Weight += change;
      int index = -1;
      int insertIndex = 0;
      // A single pass finds the existing entry and, meanwhile, counts entries with smaller ids to
      // get the insert position.
      for (int i = 0; i != _list.Count; ++i)
      {
        ProducedWeapon item = _list[i];
        if (item.DescriptionId == id)
        {
          index = i;
          int newCount = _list[i].Count + count;
          if (newCount < 0)
            _log.Error("Change to negative count {4}.{3}: {0} + {1} => {2}", _list[i].Count, count, newCount, id, Type);
          // Entries are replaced with a new value. A result below zero is logged and stored as
          // zero.
          _list[i] = new ProducedWeapon(id, Math.Max(newCount, 0));
          break;
        }
        if (item.DescriptionId < id)
          ++insertIndex;
      }

      // When no entry exists, a positive count is inserted in order; for example, ids [1, 4] plus
      // id 3 give insertIndex 1, which yields [1, 3, 4]. A zero or negative count adds nothing and
      // is logged.
      if (index == -1)
      {
        if (count > 0)
          _list.Insert(insertIndex, new ProducedWeapon(id, count));
        else
          _log.Error("Add units with negative count {0}: {1}", id, count);
      }
      else if (_list[index].Count == 0)
        _list.RemoveAt(index);
    }

    public void Clear()
    {
      Weight = 0;
      _list.Clear();
      Locked = 0;
    }

    /// <summary>
    /// Linear scan; an id with no entry yields 0.
    /// </summary>
    public int CountProduced(int id)
    {
      for (int i = 0; i != _list.Count; ++i)
      {
        if (_list[i].DescriptionId == id)
          return _list[i].Count;
      }
      return 0;
    }

    IEnumerator<ProducedWeapon> IEnumerable<ProducedWeapon>.GetEnumerator()
    {
      return _list.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return _list.GetEnumerator();
    }

    public void ReleaseLocked()
    {
      // Drops all locked weight from Weight and clears the lock in one step.
      Weight -= Locked;
      Locked = 0;
    }

    public void Unlock(Config.Config config, int id)
    {
      int weight = config.WeaponWeight(Type, id);
      // Frees one unit's weight from both totals; asking for more than is currently locked throws
      // instead.
      if (weight <= Locked)
      {
        Locked -= weight;
        Weight -= weight;
      }
      else
        throw new Exception(string.Format("Unlock more than locked: {0}, {1} ({2})", Locked, weight, id));
    }
  }
}
