using Common.Nexus;

namespace Common.Net {
  /// <summary>
  /// Decodes one command, [7-bit ordinal][hash][args], and calls the matching method.
  /// </summary>
  public interface ICommandHandler {
    void ObjectCommand(IReplyWaiter waiter, ByteReader data);
  }
}
