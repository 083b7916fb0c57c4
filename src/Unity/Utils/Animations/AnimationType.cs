namespace Unity.Utils.Animations
{
    /// <summary>
    /// The camera animations TutorialCameraAnimation plays.
    /// </summary>
    public enum AnimationType
    {
        None,
        Tutorial,
        Entered,
    }
}
