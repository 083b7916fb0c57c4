namespace Unity.Utils
{
    /// <summary>
    /// An item that PlainUiCache reuses: Reinit when taken again, Hide when not needed this pass.
    /// </summary>
    public interface IUiCacheable
    {
        void Reinit();
        void Hide();
    }
}
