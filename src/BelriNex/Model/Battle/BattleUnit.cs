/*
 * A combat unit on either side of a battle, whose hit points come from its config description at
 * its level. Complete must run after Battle and Position are set. It fills the hit points and
 * picks the behaviour that drives movement and targeting. After that, most target and event
 * members forward to that behaviour cast as UnitBehaviour. The unit also keeps keyed link nodes so
 * it can sit in several linked lists at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{

	public class BattleUnit : LiveBattleObject, IUnit, IMultiLinkedListElementHolder<BattleUnit>
	{
		private BattleSide _side;
		/// <summary>
		/// One prev/next node per list key, handed out by GetMultiListElement.
		/// </summary>
		readonly Dictionary<int, PrevNext<BattleUnit>> _multiList = new Dictionary<int, PrevNext<BattleUnit>>();

		/// <summary>
		/// A clanIndex of -1 marks a unit outside the clan defenders. A non-negative value is the
		/// slot whose killed count DefenderUnitBehaviour raises when the unit dies.
		/// </summary>
		public BattleUnit(UnitDescription desc, int level, BattleSide side, int clanIndex = -1)
		{
			Description = desc;
			Level = level;
			_side = side;
			ClanIndex = clanIndex;
		}
		
		public int ClanIndex { get; internal set; }
		public UnitDescription Description { get; private set; }
		public int Level { get; private set; }
		public FVector PrevPosition { get; internal set; }

		public UnitLevel LevelDescription { get { return Description.Level(Level); } }

		public override int MaxHitPoints { get { return LevelDescription.HitPoints; } }
		public override BattleSide Side { get { return _side; } }

		public override BattleObjectType Type { get { return _side == BattleSide.Attacker ? BattleObjectType.AttackerUnit : BattleObjectType.DefenderUnit; } }

		public List<FVector> WayPoints { get; internal set; }
		public int CurrentWayPoint { get; internal set; }

		/// <summary>
		/// These read the behaviour set by Complete, so they only mean something after Complete has
		/// run.
		/// </summary>
		public bool NearTarget { get { return ((UnitBehaviour) Behaviour).NearTarget; } }
		public bool OnWall { get { return ((UnitBehaviour) Behaviour).OnWall; } }

		public int HighlightTarget { get; private set; }
		/// <summary>
		/// The first matching check wins, so an air hero gets the hero behaviour. For attackers,
		/// air units with an attack range of at least 1 fly ranged and the rest fly melee. Defender
		/// healers reuse the flying behaviour.
		/// </summary>
		public void Complete()
		{
			HitPoints = LevelDescription.HitPoints;
			if (_side == BattleSide.Attacker)
			{
				if (Description.IsHero())
					Behaviour = new HeroGroundBehaviour(this);
				else if (Description.IsAir())
				{
					IBattleBehaviour s = ModelBattleUtils.UnitAttackRange(Battle,Description) >= 1 ? new FlyingUnitBehaviour(this) : (IBattleBehaviour)new FlyingMeleeUnitBehaviour(this);
					Behaviour = s;
				}
				else if (IsKamikadzeee)
					Behaviour = new KamikadzeeBehaviour(this);
				else Behaviour = new GroundUnitBehaviour(this);
			}
			else
			{
				if (Description.IsHero())
					Behaviour = new HeroDefenderBehaviour(this);
				else if (Description.IsHealer())
					Behaviour = new FlyingUnitBehaviour(this);
				else Behaviour = new DefenderUnitBehaviour(this);
			}
			// PrevPosition starts at the placement point rather than a default vector.
			PrevPosition = Position;
			// HighlightTarget is only computed for attackers outside server replay. Otherwise it
			// keeps its default value.
			if (Battle.Mode != BattleMode.ServerReplay)
			{
				if (_side == BattleSide.Attacker)
					HighlightTarget = ((UnitBehaviour) Behaviour).FutureTarget();
			}
		}

		public override FSize Size { get { return new FSize(0, 0, true); } }

		public FVector TargetPoint { get { return ((UnitBehaviour) Behaviour).TargetPoint; } }

		public LiveBattleObject Target { get { return ((UnitBehaviour) Behaviour).Target; } }

		public override bool IsKamikadzeee { get { return Description.IsKamikadzee(); } }

		public bool IsAir { get { return Description.IsAir(); } }

		public void AddEventOnTargetChanged(Action<LiveBattleObject> action)
		{
			((UnitBehaviour) Behaviour).OnTargetChanged += action;
		}

		public void RemoveEventOnTargetChanged(Action<LiveBattleObject> action)
		{
			((UnitBehaviour) Behaviour).OnTargetChanged -= action;
		}

		public void AddEventOnFlyAway(Action action)
		{
			((UnitBehaviour) Behaviour).OnFlyAway += action;
		}

		public void RemoveEventOnFlyAway(Action action)
		{
			((UnitBehaviour) Behaviour).OnFlyAway -= action;
		}

		public bool PositionOverBuilding()
		{
			return Battle.Objs.HasBuildingOnStart(Position.ToVector());
		}
		
		protected override void Death()
		{
            ((UnitBehaviour) Behaviour).Death();
			Battle.Objs.Remove(this);
		}

		protected override void AppendFields(StringBuilder builder)
		{
			// Adds ",Name[Level]", for example ",Name[3]", before the base fields.
			builder.Append(",").Append(Description.Name).Append('[').Append(Level).Append(']');
			base.AppendFields(builder);
		}

		public Dictionary<int, PrevNext<BattleUnit>> GetMultiListElement()
        {
			return _multiList;
		}
	}
}
