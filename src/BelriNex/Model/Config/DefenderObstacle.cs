/*
 * A placed obstacle (description id, center position, rotation) and its binary encoding. Size and
 * Rect look up the obstacle description and rotate its footprint around Position. The writer emits
 * version 1 and then the id, position and rotation; the reader reads the version but reads the
 * same layout whatever its value.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Config {
    public class DefenderObstacle {
        public int DescriptionId;
        public FVector Position;
        public Rotation Rotation;

        public FSize Size(ObstacleConfig config) {
            return config[DescriptionId].Size(Rotation);
        }

        public FRect Rect(ObstacleConfig config) {
            return FRect.FromCenterAndSize(Position, Size(config));
        }

        public override string ToString() {
            return string.Format("{{DescriptionId: {0}, Position: {1}, Rotation: {2}}}", DescriptionId, Position, Rotation);
        }
    }

    public static class DefenderObstacleIo {
        public static void WriteDefenderObstacle(this ByteWriter writer, DefenderObstacle value) {
            // Written ahead of the fields; ReadDefenderObstacle does not branch on it, so a layout
            // change needs matching reader logic.
            const int version = 1;
            writer.Write7BitEncodedInt(version);
            {
                writer.Write7BitEncodedInt(value.DescriptionId);
                writer.WriteFVector(value.Position);
                writer.Write7BitEncodedInt((int)value.Rotation);
            }
        }

        public static DefenderObstacle ReadDefenderObstacle(this ByteReader reader) {
            int version = reader.Read7BitEncodedInt();
            var value = new DefenderObstacle();
            value.DescriptionId = reader.Read7BitEncodedInt();
            value.Position = reader.ReadFVector();
            value.Rotation = (Rotation)reader.Read7BitEncodedInt();
            return value;
        }
    }
}
