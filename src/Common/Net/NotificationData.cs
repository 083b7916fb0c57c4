/*
 * Holds one notification registration: credential type, device, expiry time, token bytes and
 * language. It can check whether the token is absent and whether field lengths are within limits,
 * and it can give a text form that prints the token through Output.Bytes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Common.Nexus;

namespace Common.Net {
  public struct NotificationData {
    public UserCredentialsType Type;
    public String Device;
    public DateTime Expires;
    public byte[] Token;
    public String Lang;

    public bool Empty {
      get { return Token == null;}
    }

    public bool Valid {
      get {
        // Null fields pass; set fields must be shorter than the limits: device under 200 chars,
        // language under 10, token under 1024 bytes.
        return (Device == null || Device.Length < 200)
               && (Lang == null || Lang.Length < 10)
               && (Token == null || Token.Length < 1024);
      }
    }

    public override string ToString() {
      return string.Format(@"{{Type: {0}, Device: {1}, Expires: {2}, Token: {3}, Lang: {4}}}", Type, Device, Expires, Output.Bytes(Token), Lang);
    }
  }
}
