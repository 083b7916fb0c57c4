namespace Unity.GameEngine
{
    /// <summary>
    /// Finds the prefab of a UI layer by its name; null when there is none.
    /// </summary>
    public delegate UnityEngine.GameObject GetUiLayerPrefabByName(string name);

    /// <summary>
    /// Reasons the UI engine's FreezeLayer is frozen or shows loading for.
    /// </summary>
    public static class UiFreezerLock
    {
        public const int BundleScene = 1001;
        public const int RateMe = 1002;
    }
}
