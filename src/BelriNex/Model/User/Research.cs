/*
 * Stores learned levels per weapon type as an array of dictionaries indexed by the WeaponType
 * value, created only when needed. An id with no entry reads as level 1. Single changes mark block
 * 5 modified and raise Researched.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.Types;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.User {
	/// <summary> Collects user research information </summary>
  public class Research: CityItem {
    public Research(City city) : base(city) {}

    public override void CreateDefault1() {
    }

    public IEnumerable<KeyValuePair<int, int>> LearnedLevel(WeaponType type) {
      // Returns null for a type that has never been set.
      return _learned[(int)type];
    }

    public int LearnedLevel(WeaponType type, int id) {
      var learned = _learned[(int)type];

      int level;
      return learned != null && learned.TryGetValue(id, out level) ? level : 1;
    }

    public int UnitLevel(UnitDescription unit) { return LearnedLevel(WeaponType.Unit, unit.Id); }
    public int UnitLevel(int id) { return LearnedLevel(WeaponType.Unit, id); }

    public int SpellLevel(SpellDescription spell) { return LearnedLevel(WeaponType.Spell, spell.Id); }

    internal void SetLearnedLevel(WeaponType type, IEnumerable<KeyValuePair<int, int>> values) {
      // Replaces every entry for the type. Duplicate keys in values make Dictionary.Add throw.
      var learnedUnits = _learned[(int) type];
      if (learnedUnits == null)
        _learned[(int) type] = learnedUnits = new Dictionary<int, int>();
      else
        learnedUnits.Clear();

      foreach (var v in values)
        learnedUnits.Add(v.Key, v.Value);
    }

    internal void ChangeLearnedLevel(WeaponType type, int id, int level, bool assert = true) {
      // Creates the dictionary on first use, overwrites any earlier level, marks the block and
      // then raises the event.
      var learned = _learned[(int)type] ?? new Dictionary<int, int>();
      learned[id] = level;
      _learned[(int)type] = learned;
      Modified.Set(5);
      if (Researched != null)
        Researched(type, id, level);
    }

    public event Action<WeaponType, int, int> Researched;

    readonly Dictionary<int, int>[] _learned = new Dictionary<int, int>[EnumUtils.MapSize<WeaponType>()];
  }
}
