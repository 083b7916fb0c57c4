using Common.Nexus;

namespace Common.Net {
  /// <summary>
  /// Object info requests (kind 20); answers arrive as IInformerEventsBase.Info, with null data for
  /// an unknown object.
  /// </summary>
  public interface IInformerBase {
    void GetInfo(int kind, ObjectId id);
    void Profile(int kind, ObjectId id);
  }

  public interface IInformerEventsBase {
    void Info(int kind, ObjectId id, byte[] data);
  }
}
