using Common.Nexus;

namespace Common.Net {
  /// <summary>
  /// Local completion of one handled command: exactly one of Processed or Failed is called.
  /// </summary>
  public interface IReplyWaiter {
    void Processed(IByteView data = null);
    void Failed(InvokationResult result, string message);
  }
}
