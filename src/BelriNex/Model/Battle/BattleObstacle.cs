/*
 * Static map obstacle built from a defender's saved obstacle: description and size come from the
 * battle config, position and rotation are copied, and it is always alive, sideless and inert on
 * each tick.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
	public class BattleObstacle : BattleObject, IBattleCityObject, ICityObject
	{
		private readonly FSize _size;
		public ObstacleDescription Description { get; private set; }
		public Rotation Rotation { get; private set; }

		public BattleObstacle(Battle battle, DefenderObstacle obstacle)
		{
			Battle = battle;
			var os = Battle.Config.Obstacle;
			Description = os[obstacle.DescriptionId];
			_size = obstacle.Size(os);
			Position = obstacle.Position; 
			Rotation = obstacle.Rotation; 
		}

		public override FSize Size
		{
			get { return _size; }
		}

		public ICityObjectDescription CityObjectDescription
		{
			get { return Description; }
		}

		public override BattleObjectType Type
		{
			get { return BattleObjectType.Obstacle; }
		}

		/// <summary>
		/// Obstacles cannot be destroyed, so they stay in their list for the whole battle.
		/// </summary>
		public override bool Alive
		{
			get { return true; }
		}

		public override BattleSide Side
		{
			get { return BattleSide.None; }
		}

		public override void Tick(int tick)
		{

		}
	}
}
