using System.Collections.Generic;

namespace Common.Net.RPC
{
  /// <summary>
  /// Per-element writers and readers passed as delegates to the enumerable and list helpers.
  /// </summary>
  public sealed class AuthenticationIo
  {
    public AuthenticationIo() {}
    public static void WriteString(Common.Nexus.ByteWriter data, string value)
    {
      data.WriteString(value);
    }
    public static KeyValuePair<string, Common.Nexus.ObjectId> ReadFriend(Common.Nexus.ByteReader data)
    {
      var key = data.ReadString();
      return new KeyValuePair<string, Common.Nexus.ObjectId>(key, Common.Nexus.ObjectIdUtils.ReadObjectId(data));
    }
  }
}
