namespace Unity.Utils.Animations
{
    /// <summary>
    /// A spinning part (propeller, wheel) that its owner can switch on and off.
    /// </summary>
    public interface IRotateBehaviour
    {
        bool enabled { get; set; }
    }

    public interface IRotateWhenVisibleBehaviour : IRotateBehaviour
    {
        bool RotateOnlyWhenVisible { get; set; }
    }

    public interface ILimitableRotateBehaviour : IRotateBehaviour
    {
        void RotateToAngle(float angle);
    }

    public interface IExtraSpeedRotateBehaviour : IRotateBehaviour
    {
        bool ExtraSpeed { get; set; }
    }
}
