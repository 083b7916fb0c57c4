/*
 * Enumerates clan weapons with request times, a total Weight, counts by id and level, and an array
 * form.
 */
using BelriNex.Model.Types;
using System;
using System.Collections.Generic;

namespace BelriNex.Model.User {
    public interface IClanUnits: IEnumerable<Weapon> {
        DateTime LastRequest { get; }
        DateTime NextRequest { get; }
        int Weight { get; }
        int Count(int id, int lvl);
        Weapon[] ToArray();
    }
}
