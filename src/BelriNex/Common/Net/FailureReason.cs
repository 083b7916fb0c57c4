namespace BelriNex.Common.Net
{
    /// <summary>
    /// Why an enter was refused (IUserEvents.EnterFailed); sent as a 7-bit int.
    /// </summary>
    public enum FailureReason
    {
        None = 0,
        Defending = 1,
    }
}
