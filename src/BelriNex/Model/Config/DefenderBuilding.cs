/*
 * One placed building in a defender's base: its description id, level, center position, rotation,
 * flags, stored resources and mode. Size and the rectangles are worked out from the building
 * config, using the description's rotated footprint centered on Position.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public class DefenderBuilding {
        public int DescriptionId;
        public int Level;
        public FVector Position;
        public Rotation Rotation;
        public DefenderBuildingFlags Flags;
        public Types.Resources Resources;
        public int Mode;

        public FSize Size(BuildingConfig config) {
            // The cast sends the lookup through the ConfigItemBase indexer, keyed by description
            // id.
            return ((ConfigItemBase<BuildingDescription>)config)[DescriptionId].Size(Rotation);
        }

        public FRect Rect(BuildingConfig config) {
            return FRect.FromCenterAndSize(Position, Size(config));
        }

        public FRect RectWithBorder(BuildingConfig config) {
            // Same center as Rect, with the size enlarged through FSize.Expand(2).
            return FRect.FromCenterAndSize(Position, Size(config).Expand(2));
        }

        public override string ToString() {
            // Mode is not included in the text.
            return string.Format("{{DescriptionId: {0}, Level: {1}, Position: {2}, Rotation: {3}, Flags: {4}, Resources: {5}}}", 
                DescriptionId, Level, Position, Rotation, Flags, Resources);
        }
    }
}
