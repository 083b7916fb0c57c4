/*
 * Turns each user call into a binary message and hands it to an invoker together with the target
 * object id. Each method takes a writer from ThisThread.Writer(), then writes a 7-bit-encoded
 * method ordinal and a fixed 32-bit constant specific to that method. The arguments follow in
 * parameter order, and the method ends by calling _invoker.Invoke(2, _id, writer). Ordinals run
 * from 1 to 20 in declaration order. The receiving side must read the fields in exactly this order
 * and with the same encodings, so any change here changes the wire format.
 */
namespace BelriNex.Common.Net.RPC {
public sealed class UserProxy : IUser, global::Common.Net.IUserBase
{
    /// <summary>
    /// Receives every finished message; none of the methods returns anything to its caller.
    /// </summary>
    private global::Common.Net.IVoidInvoker _invoker;
    /// <summary>
    /// Target id passed to every Invoke call.
    /// </summary>
    private global::Common.Nexus.ObjectId _id;

    public UserProxy(global::Common.Net.IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
    {
        _invoker = invoker;
        _id = id;
    }

    public static UserProxy Instantiate(global::Common.Net.IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
    {
        return new UserProxy(invoker, id);
    }

    #region Common.Net.IUser Members

    public void EnterChat(int room, int subroom)
    {
        // The writer comes from Common.Nexus.ThisThread and goes straight to Invoke; the proxy
        // never stores it.
        var writer = global::Common.Nexus.ThisThread.Writer();
        // Ordinal 1 and then this method's constant; both come before the arguments in every
        // message.
        writer.Write7BitEncodedInt(1);
        writer.WriteUInt32(2448793721U);
        // Int arguments go through Write7BitEncodedInt, while ConfigItem's hash below uses the
        // fixed WriteUInt32.
        writer.Write7BitEncodedInt(room);
        writer.Write7BitEncodedInt(subroom);
        _invoker.Invoke(2, _id, writer);
    }

    public void Mute(global::Common.Nexus.ObjectId victim, System.DateTime expires)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(2);
        writer.WriteUInt32(2741461838U);
        // Ids and dates are written by shared Common.Nexus helpers rather than by the writer
        // directly.
        global::Common.Nexus.ObjectIdUtils.WriteObjectId(writer, victim);
        global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer, expires);
        _invoker.Invoke(2, _id, writer);
    }

    public void SendComplaint(int command, global::Common.Nexus.ObjectId victim)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(3);
        writer.WriteUInt32(2456403818U);
        writer.Write7BitEncodedInt(command);
        global::Common.Nexus.ObjectIdUtils.WriteObjectId(writer, victim);
        _invoker.Invoke(2, _id, writer);
    }

    public void SetupNotification(global::Common.Net.NotificationData data)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(4);
        writer.WriteUInt32(2273456049U);
        // Struct payloads are handed to UserIo writers, and those writers fix the field order
        // inside each struct.
        UserIo.WriteNotificationData(writer, data);
        _invoker.Invoke(2, _id, writer);
    }

    public void Purchase(global::Common.Net.UserCredentialsType type, string receipt)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(5);
        writer.WriteUInt32(1252982988U);
        // The type is sent as its int cast, so changing the numeric values of UserCredentialsType
        // changes what the receiver gets.
        writer.Write7BitEncodedInt((int) type);
        writer.WriteString(receipt);
        _invoker.Invoke(2, _id, writer);
    }

    public void ScheduleNotification(int id, System.DateTime when, string message)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(6);
        writer.WriteUInt32(183666359U);
        writer.Write7BitEncodedInt(id);
        global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer, when);
        writer.WriteString(message);
        _invoker.Invoke(2, _id, writer);
    }

    public void CancelNotification(int id)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(7);
        writer.WriteUInt32(4266942311U);
        writer.Write7BitEncodedInt(id);
        _invoker.Invoke(2, _id, writer);
    }

    public void SetLastRead(int list, long message)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(8);
        writer.WriteUInt32(1941430486U);
        writer.Write7BitEncodedInt(list);
        // The message id uses the long form; writing it as an int would cut off values beyond the
        // int range.
        writer.Write7BitEncodedLong(message);
        _invoker.Invoke(2, _id, writer);
    }

    public void StartPurchase(global::Common.Net.UserCredentialsType type, string data)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(9);
        writer.WriteUInt32(4248419515U);
        writer.Write7BitEncodedInt((int) type);
        writer.WriteString(data);
        _invoker.Invoke(2, _id, writer);
    }

    public void Enter(EnterData data)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(10);
        writer.WriteUInt32(3492047233U);
        UserIo.WriteEnterData(writer, data);
        _invoker.Invoke(2, _id, writer);
    }

    public void ConfigItem(int id, uint hash)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(11);
        writer.WriteUInt32(1761819778U);
        writer.Write7BitEncodedInt(id);
        // The hash is written as a fixed unsigned 32-bit value after the 7-bit-encoded id.
        writer.WriteUInt32(hash);
        _invoker.Invoke(2, _id, writer);
    }

    public void RemoveMail(long id)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(12);
        writer.WriteUInt32(3375583506U);
        writer.Write7BitEncodedLong(id);
        _invoker.Invoke(2, _id, writer);
    }

    public void Attack(CommandHeader header, int logic, long messageId, global::Common.Nexus.ObjectId warVictim, BelriNex.Model.Types.Weapon[] weapons)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(13);
        writer.WriteUInt32(1325902799U);
        // The header goes first through UserIo.WriteCommandHeader, so its command number and ticks
        // come before the attack arguments.
        UserIo.WriteCommandHeader(writer, header);
        writer.Write7BitEncodedInt(logic);
        writer.Write7BitEncodedLong(messageId);
        global::Common.Nexus.ObjectIdUtils.WriteObjectId(writer, warVictim);
        // WriteArray writes the weapons, using UserIo.WriteWeapon for each element.
        writer.WriteArray(weapons, UserIo.WriteWeapon);
        _invoker.Invoke(2, _id, writer);
    }

    public void PveAttack(CommandHeader header, int logic, int campaign, int level, bool shipArmy, BelriNex.Model.Types.Weapon[] weapons)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(14);
        writer.WriteUInt32(2860976299U);
        UserIo.WriteCommandHeader(writer, header);
        writer.Write7BitEncodedInt(logic);
        writer.Write7BitEncodedInt(campaign);
        writer.Write7BitEncodedInt(level);
        // The bool sits between level and weapons; moving it would shift every field after it.
        writer.WriteBool(shipArmy);
        writer.WriteArray(weapons, UserIo.WriteWeapon);
        _invoker.Invoke(2, _id, writer);
    }

    public void CancelAttack(int requestId)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(15);
        writer.WriteUInt32(1823200946U);
        writer.Write7BitEncodedInt(requestId);
        _invoker.Invoke(2, _id, writer);
    }

    public void OldConfigs(System.Collections.Generic.IList<OldConfig> request)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(16);
        writer.WriteUInt32(1980587377U);
        // The request is an IList, so it goes through WriteList with UserIo.WriteOldConfig for
        // each item.
        writer.WriteList(request, UserIo.WriteOldConfig);
        _invoker.Invoke(2, _id, writer);
    }

    public void SeenLeagueChange(int league, int leagueIndex)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(17);
        writer.WriteUInt32(501516350U);
        writer.Write7BitEncodedInt(league);
        writer.Write7BitEncodedInt(leagueIndex);
        _invoker.Invoke(2, _id, writer);
    }

    public void AddGraves(global::Common.Geometry.FVector[] graves)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(18);
        writer.WriteUInt32(2384680787U);
        // Grave vectors are written one at a time with UserIo.WriteFVector.
        writer.WriteArray(graves, UserIo.WriteFVector);
        _invoker.Invoke(2, _id, writer);
    }

    public void UpdateAchievement(global::BelriNex.Model.Config.AchievementId achievement, long value)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(19);
        writer.WriteUInt32(3635286235U);
        // The achievement id travels as its int cast and the value in long form.
        writer.Write7BitEncodedInt((int) achievement);
        writer.Write7BitEncodedLong(value);
        _invoker.Invoke(2, _id, writer);
    }

    public void StoreFacebookEmail(string deviceId, string email)
    {
        var writer = global::Common.Nexus.ThisThread.Writer();
        writer.Write7BitEncodedInt(20);
        writer.WriteUInt32(31775206U);
        // Two strings in parameter order, so the receiver must read deviceId before email.
        writer.WriteString(deviceId);
        writer.WriteString(email);
        _invoker.Invoke(2, _id, writer);
    }

    #endregion
}
}
