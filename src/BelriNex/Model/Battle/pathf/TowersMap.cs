/*
 * Builds a coarse grid at half the city's size in which each cell lists, in ascending order, the
 * ids of towers, traps and spawners whose range reaches it and whose attack bits match a given
 * damage mask. Each cell owns 64 consecutive slots in one array, ended by int.MaxValue, and Insert
 * and Remove keep that list sorted by shifting entries. Callers convert positions with Pos2Index
 * or Pos2IndexChecking, then ask Safe whether a cell is empty, Get for its ids, or Moved for the
 * ids gained and lost between two cells.
 */
using System;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using System.Collections.Generic;

namespace BelriNex.Model.Battle.pathf
{
    /// <summary>
    /// Обратная карта для зданий.
    /// Карта для быстрого нахождения близко распеложенных к заданной точке зданий.
    /// Предназначена для большого кол-ва однотипных проверок, которые имеет смысл выполнять группой.
    /// В основном для оптимизации 'безопасных' актов нахождения пути.
    /// </summary>
    public class TowersMap
    {
        /// <summary>
        /// Cell c uses _data[c * 64] through _data[c * 64 + 63]; unused slots hold int.MaxValue.
        /// </summary>
        int[] _data;
        const int MaxInOne = 64; // не более 64 окрестных башен может стрелить по одной точке
        int _w;
        int _h;

        public TowersMap(Battle battle, BattleObjectsPack objs, DamageBits damage)
        {
            FSize citySize = battle.Config.Building.CitySize;
            this._w = citySize.WidthInt / 2;
            this._h = citySize.HeightInt / 2;
            _data = new int[_w * _h * MaxInOne];
            ArrayUtils.Fill(_data, int.MaxValue);

            var towers = new List<BattleObject>();
            objs.AppendBuildingsAndTraps(towers);
            // A building is skipped unless its attack bits overlap damage and it has a range. Its
            // position and range are halved to match the grid, and every cell within range of the
            // unit rectangle at that point gets the id.
            foreach (BattleBuilding tower in towers)
            {
                if ((tower.AttackBits & damage) == 0)
                    continue;
                FVector p = tower.Position;
                FInt range;
                if (!Range(tower, out range))
                    continue;
                p /= 2;
                range /= 2;
                var ss = NavigationCellShapes.Inner(Rect.FromCenterAndSize(p.ToVector(), new Size(1, 1)), range, _w, _h);
                foreach (int pp in ss)
                {
                    Insert(tower.Id, pp);
                }
            }
        }

        /// <summary>
        /// Recomputes the cells from the building's current position and range, so both must be
        /// unchanged since insertion for every entry to go. The damage mask is not rechecked; a
        /// cell without the id is left as it was.
        /// </summary>
        public void Remove(BattleBuilding b)
        {
            FInt range;
            if (!Range(b, out range))
                return;
            FVector p = b.Position;
            p /= 2;
            range /= 2;
            foreach (int pp in NavigationCellShapes.Inner(Rect.FromCenterAndSize(p.ToVector(), new Size(1, 1)), range, _w, _h))
            {
                Remove(b.Id, pp);
            }
        }

        public bool Safe(FVector pos)
        {
            int x = Pos2Index(pos);
            x *= MaxInOne;
            // A cell is safe when its first slot is the terminator, meaning no listed building
            // reaches it.
            return _data[x] == int.MaxValue;
        }

        public int Pos2Index(FVector pos)
        {
            // Clamps to the edge cell, so a position left of or above the map maps to column or
            // row 0.
            Vector v = (pos / 2).ToVector();
            if (v.X < 0) v.X = 0;
            if (v.Y < 0) v.Y = 0;
            if (v.X >= _w) v.X = _w - 1;
            if (v.Y >= _h) v.Y = _h - 1;
            return v.X + v.Y * _w;
        }

        /// <summary>
        /// -1 если не внутри карты
        /// </summary>
        public int Pos2IndexChecking(FVector pos)
        {
            Vector v = (pos / 2).ToVector();
            if (v.X < 0) return -1;
            if (v.Y < 0) return -1;
            if (v.X >= _w) return -1;
            if (v.Y >= _h) return -1;
            return v.X + v.Y * _w;
        }

        /// <summary>
        /// Merges the two sorted lists: ids only at from go to goout, ids only at to go to goin,
        /// and shared ids are skipped. For from [2, 5] and to [5, 7], 2 goes out and 5 is skipped;
        /// then int.MaxValue exceeds 7, so 7 goes in. The loop ends when both lists reach the
        /// terminator.
        /// </summary>
        public void Moved(int from, int to, List<int> goin, List<int> goout)
        {
            goin.Clear();
            goout.Clear();
            int f = from * MaxInOne;
            int t = to * MaxInOne;
            int df = _data[f];
            int dt = _data[t];
            while (df != int.MaxValue || dt != int.MaxValue)
            {
                if (df == dt)
                {
                    df = _data[++f];
                    dt = _data[++t];
                    continue;
                }
                if (df < dt)
                {
                    goout.Add(df);
                    df = _data[++f];
                    continue;
                }
                else
                {
                    goin.Add(dt);
                    dt = _data[++t];
                    continue;
                }
            }
        }

        /// <summary>
        /// pos is a cell index from Pos2Index, not a slot index.
        /// </summary>
        public void Get(int pos, List<int> list)
        {
            list.Clear();
            pos *= MaxInOne;
            for (; _data[pos] != int.MaxValue; pos++)
                list.Add(_data[pos]);
        }

        /// <summary>
        /// Uses the pickup range for towers, the activation range for traps and the spawner range
        /// plus 4 for spawners; anything else has no range. The result is raised to at least 2.5,
        /// then FInt.FromRaw(128) is added.
        /// </summary>
        bool Range(BattleBuilding b, out FInt r)
        {
            if (b.Type == BattleObjectType.BldTower)
            {
                r = ((TargetingBehaviour)b.Behaviour).PickupRange();
            }
            else if (b.Type == BattleObjectType.BldTrap)
            {
                r = ((TrapLevel)b.LevelDescription).ActivationRange;
            }
            else if (b.Behaviour is SpawnerBuildingBehaviour)
            {
                r = new FInt(((SpawnerBuildingBehaviour)b.Behaviour).Range() + 4);
            }
            else
            {
                r = default(FInt);
                return false;
            }
            if (r < (FInt)2.5f)
                r = (FInt)2.5f;
            r = r + FInt.FromRaw(128);
            return true;
        }

        /// <summary>
        /// Walks the slots and, wherever a stored id is larger, swaps the two and carries the
        /// larger one forward until the terminator slot takes it. Inserting 5 into [3, 8] gives [3,
        /// 5, 8]; an equal id is passed over, so a duplicate adds a second copy.
        /// </summary>
        void Insert(int id, int pp)
        {
            pp *= MaxInOne;
            while (true)
            {
                int i = _data[pp];
                if (i == int.MaxValue)
                {
                    _data[pp] = id;
                    break;
                }
                else if (i > id)
                {
                    _data[pp] = id;
                    id = i;
                }
                pp++;
            }
        }

        /// <summary>
        /// From the first matching slot on, each slot takes its successor, so the terminator moves
        /// down one: removing 5 from [3, 5, 8] leaves [3, 8]. Only one copy of a duplicated id is
        /// removed.
        /// </summary>
        void Remove(int id, int pp)
        {
            pp *= MaxInOne;
            bool copy = false;
            for (; _data[pp] != int.MaxValue; pp++)
            {
                if (!copy && _data[pp] == id)
                    copy = true;
                if (copy)
                    _data[pp] = _data[pp + 1];
            }
        }
    }
}
