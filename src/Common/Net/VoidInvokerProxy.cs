/*
 * Forwards every Invoke call unchanged to the invoker held in the public Destination field.
 */
using Common.Nexus;

namespace Common.Net {
  public class VoidInvokerProxy : IVoidInvoker {
    public IVoidInvoker Destination;

    public void Invoke(int kind, ObjectId id, IByteView data) {
      Destination.Invoke(kind, id, data);
    }
  }
}
