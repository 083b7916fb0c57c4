/*
 * Exposes a ReadStoredMessage that decodes a stored chat message from a byte stream by delegating
 * to StoredMessageIo.
 */
namespace Common.Net.RPC
{
  public sealed class ChatEventsIo
  {
    public ChatEventsIo() {}
    public static Model.Messages.StoredMessage ReadStoredMessage(Common.Nexus.ByteReader data)
    {
      return Model.Messages.StoredMessageIo.ReadStoredMessage(data);
    }
  }
}
