/*
 * Sends count bytes of an array, starting at offset.
 */
namespace Common.Net {
  public interface IDataSender {
    void SendData(byte[] data, int offset, int count);
  }
}
