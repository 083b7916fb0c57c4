/*
 * Encodes each IAuthentication call as an outgoing message and hands it to the invoker with the
 * stored object id. Every method takes the current thread's writer and writes its own command id,
 * 1 to 7 in declaration order, followed by a fixed hash. It then appends its arguments in
 * parameter order and calls Invoke, always with the first argument 3. Invoke returns nothing, so
 * no reply reaches the caller.
 */
using System.Collections.Generic;
using Common.Nexus;

namespace Common.Net.RPC
{
  public sealed class AuthenticationProxy : IAuthentication
  {
    private IVoidInvoker _invoker;
    private Common.Nexus.ObjectId _id;
    public AuthenticationProxy(IVoidInvoker invoker, Common.Nexus.ObjectId id)
    {
      _invoker = invoker;
      _id = id;
    }
    public static AuthenticationProxy Instantiate(IVoidInvoker invoker, Common.Nexus.ObjectId id)
    { return new AuthenticationProxy(invoker, id); }
    public void RequestLink()
    {
      var args = Common.Nexus.ThisThread.Writer();
      args.Write7BitEncodedInt(1); /*command id*/
      args.WriteUInt32(3108305622u); /*hash*/
      // The command id and hash identify this method to the receiving side. If this method's
      // parameters change, both must change together with that side.
      _invoker.Invoke(3, _id, args);
    }
    public void ExtraCredentials(AuthData data)
    {
      var args = Common.Nexus.ThisThread.Writer();
      args.Write7BitEncodedInt(2); /*command id*/
      args.WriteUInt32(748243293u); /*hash*/
      AuthDataIo.WriteAuthData(args, data);
      _invoker.Invoke(3, _id, args);
    }
    public void Switch(Common.Nexus.ObjectId id, AuthData data, byte[] link)
    {
      var args = Common.Nexus.ThisThread.Writer();
      args.Write7BitEncodedInt(3); /*command id*/
      args.WriteUInt32(2555016689u); /*hash*/
      // Arguments follow the header in parameter order: object id, then auth data, then the byte
      // array written with its length.
      Common.Nexus.ObjectIdUtils.WriteObjectId(args, id);
      AuthDataIo.WriteAuthData(args, data);
      args.WriteBytesWithLen(link);
      _invoker.Invoke(3, _id, args);
    }
    public void FindFriends(int command, UserCredentialsType type, IEnumerable<string> ids)
    {
      var args = Common.Nexus.ThisThread.Writer();
      args.Write7BitEncodedInt(4); /*command id*/
      args.WriteUInt32(2574907568u); /*hash*/
      args.Write7BitEncodedInt(command);
      // The enum is sent as its integer value, so the receiving side must cast it back to
      // UserCredentialsType.
      args.Write7BitEncodedInt((int)type);
      // The string sequence is written through WriteEnumerable, with AuthenticationIo.WriteString
      // as the writer for each item.
      args.WriteEnumerable<string>(ids, AuthenticationIo.WriteString);
      _invoker.Invoke(3, _id, args);
    }
    public void Paused(bool paused)
    {
      var args = Common.Nexus.ThisThread.Writer();
      args.Write7BitEncodedInt(5); /*command id*/
      args.WriteUInt32(1509340292u); /*hash*/
      args.WriteBool(paused);
      _invoker.Invoke(3, _id, args);
    }
    public void Header(string header)
    {
      var args = Common.Nexus.ThisThread.Writer();
      args.Write7BitEncodedInt(6); /*command id*/
      args.WriteUInt32(2802887483u); /*hash*/
      args.WriteString(header);
      _invoker.Invoke(3, _id, args);
    }
    public void Status(string status)
    {
      var args = Common.Nexus.ThisThread.Writer();
      args.Write7BitEncodedInt(7); /*command id*/
      args.WriteUInt32(405664654u); /*hash*/
      args.WriteString(status);
      _invoker.Invoke(3, _id, args);
    }
  }
}
