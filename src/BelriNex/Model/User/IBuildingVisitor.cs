/*
 * Visitor with one Visit overload for each of twelve building classes, chosen at compile time by
 * argument type. A new building class needs an overload here, and every implementation must then
 * supply it.
 */
namespace BelriNex.Model.User {
    public interface IBuildingVisitor {
        void Visit(TowerBuilding building);
        void Visit(ProducerBuilding building);
        void Visit(StorageBuilding building);
        void Visit(MineBuilding building);
        void Visit(TrapBuilding trap);
        void Visit(WallBuilding building);
        void Visit(LaboratoryBuilding building);
        void Visit(BuilderBuilding building);
        void Visit(CampBuilding building);
        void Visit(ClanBunkerBuilding building);
        void Visit(ShipBuilding building);
        void Visit(HeroPlaceBuilding building);
    }
}
