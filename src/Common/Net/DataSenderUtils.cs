/*
 * Forwards a byte view's span, or a whole array from offset 0, to the sender's three-argument
 * SendData.
 */
using System;
using System.Linq;
using Common.Nexus;

namespace Common.Net {
  public static class DataSenderUtils {
    public static void SendData(this IDataSender sender, IByteView view) {
      sender.SendData(view.Data, view.Offset, view.Count);
    }

    public static void SendData(this IDataSender sender, byte[] data) {
      sender.SendData(data, 0, data.Length);
    }
  }
}
