/*
 * Keeps the clan unit list as one entry per weapon type, id and level, with a running total
 * weight; NextRequest is always 15 minutes after LastRequest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    internal class ClanUnits : IClanUnits
    {
        public DateTime LastRequest { get; set; }

        public DateTime NextRequest
        {
            get { return LastRequest + TimeSpan.FromMinutes(15); }
        }

        public int Weight { get; private set; }

        public Weapon[] ToArray()
        {
            return _list.ToArray();
        }

        public IEnumerator<Weapon> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Linear scan; returns the count of the matching entry, or 0 when none exists.
        /// </summary>
        public int Count(WeaponType type, int id, int level)
        {
            for (var i = 0; i != _list.Count; i++)
            {
                var weapon = _list[i];
                if (weapon.Type == type && weapon.DescriptionId == id && weapon.Level == level)
                    return weapon.Count;
            }
            return 0;
        }

        int IClanUnits.Count(int id, int lvl)
        {
            return Count(WeaponType.Unit, id, lvl);
        }

        public void Change(Config.Config config, Weapon unit)
        {
            // Weight changes by the weapon's configured weight times the signed count before the
            // list is searched, so negative counts lower it.
            Weight += config.WeaponWeight(unit.Type, unit.DescriptionId)*unit.Count;

            for (var i = 0; i != _list.Count; i++)
            {
                var weapon = _list[i];
                // Counts of a matching entry are summed; at zero or below the entry is removed,
                // otherwise the updated entry is stored back at index i.
                if (weapon.Type == unit.Type && weapon.DescriptionId == unit.DescriptionId && weapon.Level == unit.Level)
                {
                    weapon.Count += unit.Count;
                    if (weapon.Count <= 0)
                        _list.RemoveAt(i);
                    else
                        _list[i] = weapon;
                    return;
                }
            }

            // An unmatched change is appended only if its count is positive; e.g. adding 3 then -3
            // of the same unit leaves no entry.
            if (unit.Count > 0)
                _list.Add(unit);
        }

        private readonly IList<Weapon> _list = new List<Weapon>();
    }
}
