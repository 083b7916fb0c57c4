/*
 * Groups building-level pairs into triples ("atlases") by how often they appear together in the
 * same sample. The constructor parses pairs of comma-separated lines (building ids, then levels)
 * into the parallel lists _buildings and _levels. It then fills the co-occurrence table _freq, and
 * only after that builds the triples greedily from it. MakeOutput prints the triples using names
 * from a Config. MakeFreq2Csv works independently from the same parsed lists: it builds
 * per-HQ-level histograms of building levels and writes them as CSV percentages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelriNex.Model.Config;
using Common.Nexus;

namespace BelriNex.Model.User
{
    public class AtlasMaker
    {
        /// <summary>
        /// For each key (building id * 65536 + level), counts the samples in which each other key
        /// also appears; the entry for the key itself equals the number of samples containing it.
        /// </summary>
        private Dictionary<int, Dictionary<int, int>> _freq = new Dictionary<int, Dictionary<int, int>>();
        /// <summary>
        /// Each entry holds exactly three keys; a 0 marks a slot for which no partner was found.
        /// </summary>
        private List<int[]> _atlases = new List<int[]>();
        /// <summary>
        /// Keys already placed, so each key ends up in at most one atlas.
        /// </summary>
        private HashSet<int> _used = new HashSet<int>();

        /// <summary>
        /// Building ids dropped from _freq, so they never appear in an atlas; MakeFreq2Csv does not
        /// apply this list.
        /// </summary>
        private static int[] _skipList = new[] { 11, 14, 25 };
        /// <summary>
        /// BestNotUsed only pairs keys whose building ids are both inside this list or both outside
        /// it.
        /// </summary>
        private static int[] _group = new[] { 7, 8, 9, 10, 12, 13, 15, 16, 17, 18, 35, 36 };

        /// <summary>
        /// _buildings[i][j] pairs with _levels[i][j], so a level line needs at least as many
        /// entries as its building line.
        /// </summary>
        private List<int[]> _buildings = new List<int[]>();
        private List<int[]> _levels = new List<int[]>();
        
        public AtlasMaker(string[] data)
        {
            // Line i holds building ids and line i+1 their levels; the first blank building line
            // ends the input.
            for (int i = 0; i < data.Length; i += 2)
            {
                var line1 = data[i].Trim();
                if (string.IsNullOrEmpty(line1)) break;
                _buildings.Add(line1.Split(',').Select(int.Parse).ToArray());
                _levels.Add(data[i + 1].Trim().Split(',').Select(int.Parse).ToArray());
            }

            // Must run before MakeAtlases, which reads _freq.
            MakeFreqTables();

            MakeAtlases();
        }

        /// <summary>
        /// One CSV row: the label, the building id, and the first level that gets the " (2)" suffix
        /// instead of " (1)".
        /// </summary>
        private class Bd
        {
            public readonly string Name;
            public readonly int Id;
            public readonly int LevelBundle2;

            public Bd(string name, int id, int levelBundle2)
            {
                Name = name;
                Id = id;
                LevelBundle2 = levelBundle2;
            }
        }

        /// <summary>
        /// One text line per atlas, with each name followed by a space.
        /// </summary>
        public string MakeOutput(Config.Config config)
        {
            var output = new StringBuilder();
            foreach (var atlas in _atlases)
            {
                for (int i = 0; i < atlas.Length; i++)
                {
                    output.Append(Name(atlas[i], config)).Append(" ");
                }
                output.Append("\n");
            }
            return output.ToString();
        }

        /// <summary>
        /// Splits a key back into id and level, e.g. 458755 gives id 7 and level 3; an empty atlas
        /// slot (key 0) prints as "0[0]".
        /// </summary>
        private string Name(int key, Config.Config config)
        {
            int it = key / 65536;
            int lvl = key % 65536;
            if (it == 0) return "0[" + lvl + "]";
            return config.Building[it].Name + "[" + lvl + "]";
        }

        private void MakeFreqTables()
        {
            for (int i = 0; i < _buildings.Count; i++)
            {
                var bb1 = _buildings[i];
                var ll1 = _levels[i];
                var bb = new HashSet<int>(); 
                for (int j = 0; j < bb1.Length; j++)
                {
                    int b = bb1[j];
                    int l = ll1[j];
                    // Folding these levels into the one below makes them share a key, so they
                    // count as the same entry.
                    if (b == 24 && l == 2) l = 1;//army camp2 -> 1
                    if (b == 7 && l == 2) l = 1;//gold mine 2 -> 1
                    if (b == 4 && l == 5) l = 4;//spell factory 5 = 4
                    if (b == 4 && l == 7) l = 6;//spell factory 7 = 6
                    if (b == 35 && l == 2) l = 1;//air sweeper 2 = 1
                    if (b == 35 && l == 4) l = 3;//air sweeper 4 = 3
                    if (b == 35 && l == 6) l = 5;//air sweeper 6 = 5

                    // Example: building 7 at level 3 gives 7 * 65536 + 3 = 458755.
                    int k = b * 65536 + l;
                    // The set keeps one copy of each key, so a sample holding several identical
                    // buildings adds only 1 to each count.
                    if (!bb.Contains(k) && !_skipList.Contains(b)) bb.Add(k);
                }

                var bb2 = bb.ToArray();
                // Every ordered pair of keys in the sample, the key with itself included, adds 1;
                // a sample with keys A and B raises A→A, A→B, B→A and B→B by one each.
                for (int j = 0; j < bb2.Length; j++)
                {
                    int key = bb2[j];
                    Dictionary<int, int> byKey;
                    if (!_freq.TryGetValue(key, out byKey))
                    {
                        byKey = new Dictionary<int, int>();
                        _freq[key] = byKey;
                    }
                    for (int k = 0; k < bb2.Length; k++)
                    {
                        byKey[bb2[k]] = byKey.GetOrDefault(bb2[k], 0) + 1;
                    }
                }
            }
        }

        public string MakeFreq2Csv()
        {
            // Per HQ level, counts of each (id, level) at index id << 4 | level, which assumes ids
            // below 64 and levels below 16.
            var hqCount2attacTable = new Dictionary<int, int[]>();
            var bestByColumn = new Dictionary<int, int[]>();
            for (int i = 0; i < _buildings.Count; i++)
            {
                var bb1 = _buildings[i];
                var ll1 = _levels[i];
                // The first entry with id 1 is treated as the HQ; its level selects the table.
                var hqIndex = Array.IndexOf(bb1, 1);
                if (hqIndex < 0)
                {
                    throw new Exception("Undefined hq at buildings: " + string.Join(",", bb1.Select(p => p.ToString()).ToArray()));
                }
                var hqLevel = ll1[hqIndex];
                if (!hqCount2attacTable.ContainsKey(hqLevel))
                {
                    hqCount2attacTable.Add(hqLevel, new int[64 * 16]);
                }
                var attacTable = hqCount2attacTable[hqLevel];
                var count = new int[64];
                for (int j = 0; j < bb1.Length; j++)
                {
                    int b = bb1[j];
                    int l = ll1[j];
                    // Example: id 12 at level 3 goes to slot 12 << 4 | 3 = 195.
                    var key = b << 4 | l;
                    attacTable[key]++;
                    count[b]++;
                }
                if (!bestByColumn.ContainsKey(hqLevel))
                {
                    bestByColumn.Add(hqLevel, new int[64 * 16]);
                }
                // Per HQ level, the largest number of copies of each id found in any one sample;
                // only the first 64 slots are used.
                attacTable = bestByColumn[hqLevel];
                for (int j = 0; j < count.Length; j++)
                {
                    if (count[j] > attacTable[j])
                    {
                        attacTable[j] = count[j];
                    }
                }
            }

            var bds = new[]
            {
                new Bd("HQ", 1, 4),
                new Bd("Clan Bunker", 2, 2),
                new Bd("Barracks", 3, 6),
                new Bd("Army Camp", 24, 4),
                new Bd("Spell Factory", 4, 0),
                new Bd("Laboratory", 5, 2),
                new Bd("Gold mine", 7, 7),
                new Bd("Gold storage", 8, 7),
                new Bd("Steam mine", 9, 7),
                new Bd("Steam storage", 10, 7),
                new Bd("Wall", 11, 4),
                new Bd("T - Cannon", 12, 5),
                new Bd("T - Sniper", 15, 4),
                new Bd("T - Mortir", 16, 2),
                new Bd("T - Air", 17, 0),
                new Bd("T - SunGun", 13, 0),
                new Bd("T - AirSweeper", 35, 0),
                new Bd("T - Tesla", 18, 0),
                new Bd("T - Bomber", 36, 0),
                new Bd("Trap bomb", 19, 3),
                new Bd("Trap big bomb", 20, 0),
                new Bd("Trap momento more", 21, 0),
                new Bd("Trap air", 22, 0),
                new Bd("Trap air direct", 23, 0),
            };
            
            var output = new List<List<string>>();
            // Each HQ level from 1 to 9 gets a blank row and a header row; levels with no samples
            // stop there.
            for (int i = 1; i < 10; i++)
            {
                output.Add(new List<string>());
                var row = new List<string>(){"HQ " + i};
                
                for (int j = 0; j < 13; j++)
                {
                    row.Add("lvl " + j);
                }
                output.Add(row);

                if (!hqCount2attacTable.ContainsKey(i)) continue;
                var attacTable = hqCount2attacTable[i];
                var bestLine = bestByColumn[i];
                // Count of id 1 at level i (slot 1 << 4 | i), which equals this table's sample
                // count when each sample holds one id-1 entry.
                int all = attacTable[16 | i];
                var ll = row;
                row = ll;
                ll[0] = row[0] + " (" + all + ")";
                foreach (var bd in bds)
                {
                    // A floor of 1 avoids division by zero for ids never seen at this HQ level.
                    var cn = bestLine[bd.Id];
                    if (cn == 0)
                    {
                        cn = 1;
                    }
                    row = new List<string>();
                    row.Add(bd.Name);
                    var ll2 = row;
                    for (int j = 0; j < 13; j++)
                    {
                        var key = bd.Id << 4 | j;
                        if (attacTable[key] != 0)
                        {
                            // Share of the maximum possible, e.g. 15 occurrences with all = 10 and
                            // cn = 3 gives 15 * 100 / 30 = 50%.
                            int per = attacTable[key] * 100 / (all * cn);
                            ll2.Add(per + "%" + (j < bd.LevelBundle2 ? " (1)" : " (2)"));
                        }
                        else
                        {
                            ll2.Add(string.Empty);
                        }
                    }
                    output.Add(ll2);
                }
            }
            var r = new StringBuilder();
            foreach (var line in output)
            {
                while (line.Count < 14) line.Add(string.Empty);
                r.AppendLine(string.Join(",", line.ToArray()));
            }
            return r.ToString();
        }

        private void MakeAtlases()
        {
            // Seeds are taken in dictionary enumeration order, so the grouping depends on that
            // order.
            foreach (var keyAndTable in _freq)
            {
                var key = keyAndTable.Key;
                if (_used.Contains(key)) continue;

                var table = keyAndTable.Value;
                var group = _group.Contains(key / 65536);
                // Marked before the search because the seed is in its own table and would
                // otherwise be picked as its own partner.
                _used.Add(key);

                // A result of 0 means no eligible partner; it is stored as is and not marked.
                var value2 = BestNotUsed(table, group);
                if (value2 > 0)
                {
                    _used.Add(value2);
                } 
                var value3 = BestNotUsed(table, group);
                if (value3 > 0)
                {
                    _used.Add(value3);
                }
                _atlases.Add(new [] { key, value2, value3 });
            }
        }

        /// <summary>
        /// Returns the unused, same-class key with the highest count; strict &gt; keeps the first
        /// of equal counts, and 0 is returned when nothing qualifies.
        /// </summary>
        private int BestNotUsed(Dictionary<int, int> d, bool group)
        {
            int res = 0, count = 0;
            foreach (var ad in d.Keys)
            {
                if (!_used.Contains(ad) && group == _group.Contains(ad / 65536))
                {
                    var cnt = d[ad];
                    if (cnt > count)
                    {
                        count = cnt;
                        res = ad;
                    }
                }
            }
            return res;
        }
    }
}
