/*
 * Decodes a ClanInfo from a byte stream, either into a new object or into one the caller supplies.
 * Both overloads read the same six fields in the same order: id, name, icon, members, war flag,
 * league.
 */
namespace BelriNex.Common.Net.RPC
{
  public sealed class BattleEventsIo
  {
    public BattleEventsIo() {}
    public static BelriNex.Model.Clan.ClanInfo ReadClanInfo(global::Common.Nexus.ByteReader data)
    {
      var value = new BelriNex.Model.Clan.ClanInfo();
      value.Id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data);
      value.Name = data.ReadString();
      value.Icon = data.Read7BitEncodedInt();
      value.Members = data.Read7BitEncodedInt();
      value.War = global::Common.Nexus.ByteReaderUtils.ReadBool(data);
      value.League = data.Read7BitEncodedInt();
      return value;
    }
    /// <summary>
    /// Fills an existing instance instead of allocating one, so a caller can reuse a single object.
    /// Every field is overwritten, and the read order must stay in step with the other overload.
    /// </summary>
    public static void ReadClanInfo(global::Common.Nexus.ByteReader data, BelriNex.Model.Clan.ClanInfo result)
    {
      result.Id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data);
      result.Name = data.ReadString();
      result.Icon = data.Read7BitEncodedInt();
      result.Members = data.Read7BitEncodedInt();
      result.War = global::Common.Nexus.ByteReaderUtils.ReadBool(data);
      result.League = data.Read7BitEncodedInt();
    }
  }
}
