/*
 * Value-type copy of a Types.Weapon for battle use that adds whether it came from the clan and its
 * index; Weapon() rebuilds a Types.Weapon from the type, description id, level and current Count,
 * leaving Clan and Index out.
 */
using System;
using System.Linq;
using BelriNex.Model.Types;

namespace BelriNex.Model.Battle
{
    public struct BattleWeapon
    {
        #region Public Fields

        /// <summary>
        /// Being a struct field, Count changes only in the copy that is modified.
        /// </summary>
        public int Count;
        public int DescriptionId;
        public int Level;
        public bool Clan;
        public int Index;
        public WeaponType Type;

        #endregion Public Fields

        #region Public Constructors

        public BattleWeapon(Types.Weapon weapon, bool clan, int index)
        {
            this.Type = weapon.Type;
            this.DescriptionId = weapon.DescriptionId;
            this.Level = weapon.Level;
            this.Count = weapon.Count;
            this.Clan = clan;
            this.Index = index;
            
        }

        #endregion Public Constructors

        #region Public Methods

        public Types.Weapon Weapon()
        {
            return new Types.Weapon(this.Type, this.DescriptionId, this.Level, this.Count);
        }

        #endregion Public Methods
    }
}
