/*
 * Snapshots battle building state for bots. BuildingInfoBase copies the index, special type, hp,
 * position and size, plus the next building's type. Towers add attack bits and a max range test,
 * mortars add a lower bound too, and resource buildings copy both buildings' resources. Empty
 * instances carry Id -1 and type None.
 */
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.BattleBots
{
	internal class TowerInfo : BuildingInfoBase
	{
		public static readonly TowerInfo Empty = new TowerInfo();
		
		public readonly DamageBits DamageBits;
		/// <summary>
		/// Set to ModelSRange + 3 and compared directly against the SMagnitude of the offset. It
		/// stays zero when the level is not a TowerLevel, so InRange then holds only at the tower's
		/// own position.
		/// </summary>
		protected readonly FInt MaxSRange;
		
		private TowerInfo()
		{
		}
		
		public TowerInfo(BattleBuilding b, BattleBuilding next) : base(b, next)
		{
			DamageBits = b.AttackBits;
			
			var level = b.Description.Level(b.Level) as TowerLevel;
			if (level != null)
			{
				MaxSRange = level.ModelSRange + 3;
			}
		}
		
		public FRect Rect
		{
			get { return FRect.FromCenterAndSize(this.Position, this.Size); }
		}

		public virtual bool InRange(FVector pos)
		{
			FInt d2 = (pos - Position).SMagnitude;
			return d2 <= MaxSRange;
		}
	}
	
	class MortarInfo : TowerInfo
	{
		private readonly FInt _minSRange;
		public MortarInfo(BattleBuilding b, BattleBuilding next) : base(b, next)
		{
			var level = b.Description.Level(b.Level) as TowerLevel;
			if (level != null)
			{
				_minSRange = level.ModelSMinRange + 1;
			}
		}
		
		/// <summary>
		/// In range only within the band from _minSRange (ModelSMinRange + 1) up to MaxSRange, both
		/// ends included.
		/// </summary>
		public override bool InRange(FVector pos)
		{
			FInt d2 = (pos - Position).SMagnitude;
			return _minSRange <= d2 && d2 <= MaxSRange;
		}
	}
	
	internal class ResourceInfo : BuildingInfoBase
	{
		public static readonly ResourceInfo Empty = new ResourceInfo();
		
		public readonly Resources Resources;
		public readonly Resources NextBldResources;
		
		private ResourceInfo()
		{
		}
		
		public ResourceInfo(BattleBuilding b, BattleBuilding next) : base(b, next)
		{
			Resources = b.Resources;
			NextBldResources = next.Resources;
		}
	}
	
	abstract class BuildingInfoBase : IBuildingInfo
	{
		protected BuildingInfoBase()
		{
			// Marks the empty instance: Id -1 and both types None.
			Id = -1;
			Building = NextBuildingType = SpecialBuilding.None;
		}
		
		protected BuildingInfoBase(BattleBuilding b, BattleBuilding next)
		{
			// Id is taken from the building's Index, not from its Id.
			Id = b.Index;
			Building = b.Description.SpecialType;
			HitPoints = b.HitPoints;
			Position = b.Position;
			Size = b.Size;
			
			// A null next gives None.
			NextBuildingType = next != null ? next.Description.SpecialType : SpecialBuilding.None;
		}
		
		public int Id { get; private set; }
		public SpecialBuilding Building { get; private set; }
		public int HitPoints { get; private set; }
		public SpecialBuilding NextBuildingType { get; private set; }
		public FVector Position { get; private set;}
		public FSize Size { get; private set;}
	}
}
