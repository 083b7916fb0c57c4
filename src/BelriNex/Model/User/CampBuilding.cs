/*
 * A camp adds its level's unit capacity to the parent when added. When construction finishes, it
 * adds only the gain over the previous level.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using System;

namespace BelriNex.Model.User {
	public class CampBuilding : Building
	{
		public CampLevel CampLevelDescription {
			get {
				return (CampLevel)LevelDescription;
			}
		}

		#region Building override

		public override void Accept(IBuildingVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override void DoneConstruction(DateTime start, DateTime finish) {
			// Read before the base call, while Level is still the old level: an upgrade from
			// capacity 20 to 30 adds 10.
			int oldCapacity = Level <= 0 ? 0 : this.CampLevelDescription.Capacity;
			base.DoneConstruction(start, finish);
			this.Parent.ChangeWeaponCapacity(WeaponType.Unit, this.CampLevelDescription.Capacity - oldCapacity);
		}

		public CampBuilding() {
			
		}

		public override void Added() {
			this.Parent.ChangeWeaponCapacity(WeaponType.Unit, this.CampLevelDescription.Capacity);
		}

		#endregion
	}
}
