/*
 * Defence flags combine bitwise; for example, Mortar | Tesla is 0x11, and 0 matches none of them.
 */
using System;

namespace BelriNex.Model.Types {
    [Flags]
    public enum HasDefenceFlags {
        Mortar = 0x01,
        Air = 0x02,
        // ReSharper disable once InconsistentNaming
        SunGun = 0x04,
        Wind = 0x08,
        Tesla = 0x10,
    }
}
