/*
 * Ship building level data: adds hold and room capacities and dispatches itself to building level
 * visitors.
 */
namespace BelriNex.Model.Config
{
    public class ShipLevel : BuildingLevel
    {
        public int Hold;
        public int Room; // Не учитывает кланов
        public int ClanRoom;

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
