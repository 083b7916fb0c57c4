/*
 * A visitor with one Visit overload for each of thirteen building level types. Every implementing
 * class must supply all thirteen, and a new level type needs its own overload here.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
	public interface IBuildingLevelVisitor
	{
		void Visit(GenericLevel level);
		void Visit(TowerLevel level);
		void Visit(ProducerLevel level);
		void Visit(StorageLevel level);
		void Visit(MineLevel level);
		void Visit(TrapLevel level);
		void Visit(WallLevel level);
		void Visit(BuilderLevel level);
		void Visit(LaboratoryLevel level);
		void Visit(CampLevel level);
		void Visit(ClanBunkerLevel level);
		void Visit(ShipLevel level);
		void Visit(HeroPlaceLevel level);
	}
}
