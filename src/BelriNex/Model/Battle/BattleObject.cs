/*
 * Base class for everything on the battlefield: it holds the owning Battle, the Id and the
 * position, while subclasses supply size, type, side, liveness and Tick. Hit does nothing unless a
 * damageable subclass overrides it. ToString prints the short class name and lets each subclass
 * add fields through AppendFields.
 */
using System;
using System.Text;
using Common.Nexus;
using Common.Geometry;

namespace BelriNex.Model.Battle
{
	public abstract class BattleObject
	{
		/// <summary>
		/// Type filters: this one adds Obstacle to the four building types, BuildingTypesWithTraps
		/// adds BldTrap instead, and BuildingTypes has neither.
		/// </summary>
		public static readonly BattleObjectType[] BuildingTypesWithObstacles = new []
		{
			BattleObjectType.BldGeneric, 
			BattleObjectType.BldResource,
			BattleObjectType.BldTower,
			BattleObjectType.BldWall,
			BattleObjectType.Obstacle
		};

		public static readonly BattleObjectType[] BuildingTypesWithTraps = new[]
		{
			BattleObjectType.BldGeneric,
			BattleObjectType.BldResource,
			BattleObjectType.BldTower,
			BattleObjectType.BldWall,
			BattleObjectType.BldTrap
		};

		public static readonly BattleObjectType[] BuildingTypes = new[]
        {
            BattleObjectType.BldGeneric,
            BattleObjectType.BldResource,
            BattleObjectType.BldTower,
            BattleObjectType.BldWall
        };
		#region Public Fields

		public Battle Battle;
		public int Id;

		#endregion Public Fields

        #region Public Properties

		public abstract FSize Size { get; }

		public FVector Position { get; set; }
		
		public override string ToString()
		{
			var t = GetType().ToString();
			// Keeps only the text after the last dot, so BelriNex.Model.Battle.BattleBuilding
			// prints as "[BattleBuilding,...]".
			var s = t.LastIndexOf('.')+1;
			var builder = new StringBuilder();
			builder.Append('[');
			builder.Append(t, s, t.Length - s);
			AppendFields(builder);
			builder.Append(']');
			return builder.ToString();
		}

		protected virtual void AppendFields(StringBuilder builder)
		{
			builder.Append(",id=").Append(Id);
			builder.Append(",x=").Append(Position.X);
			builder.Append(",y=").Append(Position.Y);
		}

		public abstract BattleObjectType Type { get; }

		public abstract bool Alive { get; }

		public virtual bool IsKamikadzeee { get { return false; }}

		public virtual bool Ticking { get { return false; }}
		#endregion Public Properties

        #region Public Methods

		public virtual void Hit(BattleObject shooter, int damage)
		{
		}

		public abstract void Tick(int tick);

		public abstract BattleSide Side { get; }

		#endregion Public Methods
	}


}
