/*
 * Reply waiter that discards both results and failures through one shared static instance;
 * HandleVoidCommand runs a command with it when no reply is wanted.
 */
using Common.Nexus;

namespace Common.Net {
  public class DropWaiter : IReplyWaiter {
    public static DropWaiter Instance = new DropWaiter();
    
    public void Processed(IByteView data) {}

    public void Failed(InvokationResult result, string message) {}
  }

  public static class DropWaiterUtils {
    public static void HandleVoidCommand(this ICommandHandler handler, ByteReader reader) {
      handler.ObjectCommand(DropWaiter.Instance, reader);
    }
  }
}
