namespace Unity.Utils.Animations
{
    /// <summary>
    /// An effect that fades out on Hide and reports Done when nothing of it is left to see.
    /// </summary>
    public interface ISmothHideAnimation
    {
        bool Done { get; }
        void Hide();
    }
}
