/*
 * Holds the client state sent with the Enter call. UserProxy passes it to UserIo.WriteEnterData,
 * and UserLogger records it through the ToString below.
 */
namespace BelriNex.Common.Net {
[global::Common.Nexus.Dto]
public struct EnterData
{
    public int LastCommand;
    public System.DateTime Time;
    public uint[] ConfigHashes;
    public uint[] CityHash;
    public global::Common.Nexus.ObjectId LastClan;
    public long LastClanChatMessage;
    public MailEntry[] Mail;
    public string Lang;
    public global::Common.Nexus.ObjectId Battle;
    public int Platform;

    public override string ToString()
    {
        // Arrays go through Output.Enumerable so the text shows their elements rather than the
        // array type name.
        return string.Format("{{LastCommand: {0}, Time: {1}, ConfigHashes: {2}, CityHash: {3}, LastClan: {4}, LastClanChatMessage: {5}, Mail: {6}, Lang: {7}, Platform: {8}}}", LastCommand, Time, global::Common.Nexus.Output.Enumerable<uint>(ConfigHashes), global::Common.Nexus.Output.Enumerable<uint>(CityHash), LastClan, LastClanChatMessage, global::Common.Nexus.Output.Enumerable<MailEntry>(Mail), Lang, Platform);
    }
}
}
