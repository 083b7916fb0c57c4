namespace Unity.GameEngine
{
    /// <summary>
    /// The screenshot shown behind transparent scenes.
    /// </summary>
    public interface ISceneBackground
    {
        bool Active { get; set; }
        UnityEngine.Texture CurrentScreenshot { get; }
        void CaptureScreenshot();
    }
}
