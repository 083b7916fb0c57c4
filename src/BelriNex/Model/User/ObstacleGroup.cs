namespace BelriNex.Model.User
{
    /// <summary>
    /// Obstacle groups with their own generation; the values index ObstacleConfig.Groups.
    /// </summary>
    public enum ObstacleGroup
    {
        Airplanes,
        Graves
    }

    /// <summary>
    /// Obstacle description ids that code names directly.
    /// </summary>
    public enum ObstacleIndex
    {
        Grave = Obstacle.Grave,
        IceKingTower
    }
}
