/*
 * Monster catalogue with lookup by id and by name. Both dictionaries are rebuilt whenever Monsters
 * is assigned. It also holds multipliers used in fight maths, and PveFight.UnitsPower reads
 * VulnerabilityMultiplier as a percentage.
 */
namespace BelriNex.Model.Config
{
    #region Usings

    using System.Collections.Generic;

    using global::Common.Geometry;

    #endregion

    public class PveMonsterConfig : IDescriptions<PveMonster>
    {
        private PveMonster[] _monsters;
        /// <summary>
        /// Filled only by UpdateMonsters, so direct changes to the array elements are not picked
        /// up.
        /// </summary>
        private readonly IDictionary<int, PveMonster> _id2Monster = new Dictionary<int, PveMonster>();
        private readonly IDictionary<string, PveMonster> _name2Monster = new Dictionary<string, PveMonster>();
        public int VulnerabilityMultiplier;
        public int LoseMultiplier;
        public int VulnerabilityLoseMultiplier;
        public KeyValuePair<int, int>[] RewardCount;

        /// <summary>
        /// An unknown id throws the dictionary's KeyNotFoundException. Call HasMonster first when
        /// the id may be absent.
        /// </summary>
        public PveMonster this[int id]
        {
            get { return _id2Monster[id]; }
        }

        /// <summary>
        /// Unlike the id lookup, this indexer throws with a message that names the missing monster.
        /// </summary>
        public PveMonster this[string name]
        {
            get
            {
                PveMonster r;
                if (_name2Monster.TryGetValue( name, out r ))
                    return r;
                throw new KeyNotFoundException(string.Format("Unknown monster name: {0}", name));
            }
        }

        public bool HasMonster( int id )
        {
            return _id2Monster.ContainsKey( id );
        }

        public PveMonster[] Monsters
        {
            get { return _monsters; }
            set
            {
                _monsters = value;
                // Assigning the array triggers the rebuild, so the lookups stay consistent with
                // it.
                UpdateMonsters();
            }
        }

        private void UpdateMonsters()
        {
            _id2Monster.Clear();
            _name2Monster.Clear();
            foreach(var m in _monsters)
            {
                // A duplicate Id or Name makes Add throw partway, leaving the lookups partly
                // filled.
                _id2Monster.Add( m.Id, m );
                _name2Monster.Add( m.Name, m );
            }
        }
    }
}
