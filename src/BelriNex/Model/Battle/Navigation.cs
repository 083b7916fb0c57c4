/*
 * Holds per-cell lists of building ids that are read out through a shared bit mask, so each id is
 * reported once per query across cells.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
    public class Navigation
    {

        #region Cells

        private class Cell
        {
            private readonly List<int> _buildings = new List<int>();

            public void Add(int building)
            {
                _buildings.Add(building);
            }

            /// <summary>
            /// Each id maps to bit id &amp; 31 of word id &gt;&gt; 5; for example, id 37 is bit 5
            /// of word 1. Marked ids are skipped, and the XOR runs only on a clear bit, so it sets
            /// it. Ids stay marked until the mask is cleared, and the mask needs a word for the
            /// largest id.
            /// </summary>
            public void List(List<int> result, uint[] mask)
            {
                for (var i = 0; i != _buildings.Count; i++)
                {
                    var bldId = _buildings[i];
                    var bucket = bldId >> 5;
                    var bit = 1u << (bldId & 31);

                    if ((mask[bucket] & bit) != 0)
                    {
                        continue;
                    }
                    mask[bucket] ^= bit;
                    result.Add(bldId);
                }
            }
        }
        #endregion

        public Navigation()
        {
        }



        public void Update(Size size, IEnumerable<IBuilding> source)
        {
        }

    }

    public class OrigNavi
    {
        public OrigNavi()
        {
        }
    }
}
