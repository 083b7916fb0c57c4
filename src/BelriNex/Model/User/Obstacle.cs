using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using System;

namespace BelriNex.Model.User
{
    /// <summary>
    /// Represents a placed obstacle. Its footprint comes from its description and rotation, and it
    /// is kept in step with the city's occupancy mask whenever `Locate` moves it. `ObstacleIo`
    /// writes a version number before the fields, so that older records without a reward can still
    /// be read.
    /// </summary>
    public class Obstacle : ICityObject
    {
        /// <summary>
        /// Description ids that `IsGrave` and `IsChest` compare against.
        /// </summary>
        public const int Grave = 1;
        public const int Chest = 4;

        public int Index;

        public Obstacle(ObstacleDescription description)
        {
            Description = description;
        }

        public Obstacles Parent { get; internal set; }

        public ObstacleDescription Description { get; internal set; }
        public FVector Position { get; internal set; }
        public Rotation Rotation { get; internal set; }
        /// <summary>
        /// The footprint depends on rotation, so a turned obstacle can swap width and height.
        /// </summary>
        public FSize Size { get { return Description.Size(Rotation); } }
        public int Reward { get; internal set; }

        public FRect Rect { get { return FRect.FromCenterAndSize(Position, Description.Size(Rotation)); } }

        public int DescriptionId { get { return Description.Id; } }
        public bool IsGrave { get { return Description.Id == Grave; } }
        public bool IsChest { get { return Description.Id == Chest; } }

        public override string ToString()
        {
            return string.Format("{{Type: {0}, Name: {1}, Index: {2}, Position: {3}, Rotation: {4}, Reward: {5}}}", Description.Id, Description.Name, Index, Position, Rotation, Reward);
        }

        /// <summary>
        /// The old footprint must be cleared before `Position` and `Rotation` change; cleared
        /// afterwards, the rectangle would be computed from the new placement and the old cells
        /// would stay marked.
        /// </summary>
        public void Locate(FVector pos, Rotation rotation)
        {
            Parent.City.ClearMask(CityObjectUtils.ObjectRect(this), true);
            Position = pos;
            Rotation = rotation;
            Parent.City.SetMask(this, false, false);
        }
    }

    public static class ObstacleIo
    {
        /// <summary>
        /// The leading 2 is the record version. The fields that follow must stay in the same order
        /// that `ReadObstacle` reads them.
        /// </summary>
        public static void WriteObstacle(this ByteWriter writer, Obstacle obstacle)
        {
            writer.Write7BitEncodedInt(2);
            writer.Write7BitEncodedInt(obstacle.DescriptionId);
            writer.Write7BitEncodedInt((int)obstacle.Rotation);
            CoordinateUtils.WritePosition(writer, obstacle.Position);
            writer.Write7BitEncodedInt(obstacle.Reward);
        }

        public static Obstacle ReadObstacle(this ByteReader reader, ObstacleConfig config)
        {
            // Records older than version 2 carry no reward, so the reward is set to 0 for them.
            Int32 version = reader.Read7BitEncodedInt();
            Int32 id = reader.Read7BitEncodedInt();
            return new Obstacle(config[id])
            {
                Rotation = (Rotation)reader.Read7BitEncodedInt(),
                Position = CoordinateUtils.ReadPosition(reader),
                Reward = version < 2 ? 0 : reader.Read7BitEncodedInt()
            };
        }
    }
}
