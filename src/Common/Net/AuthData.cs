/*
 * Describes login credentials as an object id, a credentials type and an opaque byte payload. The
 * factories pack a login and a secret string into that payload with the thread's writer, and the
 * extension methods move the whole struct on and off the wire. WriteAuthData and ReadAuthData use
 * the same order: id, then type as a 7-bit encoded int, then length-prefixed data.
 */
using Common.Nexus;
using UnityEngine;

namespace Common.Net {
  public struct AuthData {
    public ObjectId Id;
    public UserCredentialsType Type;
    public byte[] Data;
    
    public const int LinkLen = 8;

    public override string ToString() {
      return string.Format("{{Id: {0}, Type: {1}, Data: {2}}}", Id, Type, Output.Bytes(Data));
    }

    public static AuthData CreateVk(string login, string token) {
      return CreateSocial(UserCredentialsType.Vk, login, token);
    }
    
    public static AuthData CreateFacebook(string login, string token) {
      return CreateSocial(UserCredentialsType.Facebook, login, token);
    }
    
    /// <summary>
    /// Admin credentials carry the target object id, while social ones use ObjectId.None; both pack
    /// the two strings in the same order.
    /// </summary>
    public static AuthData CreateAdmin(string login, string password, ObjectId victim) {
      var writer = ThisThread.Writer();
      writer.WriteString(login);
      writer.WriteString(password);
      return new AuthData {
        Id = victim,
        Type = UserCredentialsType.Admin,
        Data = writer.MakeData()
      };
    }
    
    public static AuthData CreateSocial(UserCredentialsType type, string login, string token) {
      var writer = ThisThread.Writer();
      writer.WriteString(login);
      writer.WriteString(token);
      return new AuthData {
        Id = ObjectId.None,
        Type = type,
        Data = writer.MakeData()
      };
    }
  }

  public static class AuthDataIo {
    public static void WriteAuthData(this ByteWriter writer, AuthData value) {
      writer.WriteObjectId(value.Id);
      writer.Write7BitEncodedInt((int)value.Type);
      writer.WriteBytesWithLen(value.Data);
    }

    /// <summary>
    /// Must read fields in exactly the order WriteAuthData writes them.
    /// </summary>
    public static AuthData ReadAuthData(this ByteReader reader) {
      return new AuthData {
        Id = reader.ReadObjectId(),
        Type = (UserCredentialsType)reader.Read7BitEncodedInt(),
        Data = reader.ReadBytesWithLen()
      };
    }
  }
}
