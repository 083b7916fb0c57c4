using Common.Nexus;

namespace Common.Net {
  /// <summary>
  /// Sends one encoded call, [ordinal][hash][args], to the object id of the given kind; no reply
  /// is awaited.
  /// </summary>
  public interface IVoidInvoker {
    void Invoke(int kind, ObjectId id, IByteView data);
  }
}
