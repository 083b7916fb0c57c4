/*
 * Client commands for account linking, switching, friend search and presence status, paired with
 * the events that answer them: link codes, other account ids, switch outcomes and found friends.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;

namespace Common.Net {
  /// <summary>
  /// Account commands sent once authenticated (kind 3); answers arrive as IAuthenticationEvents.
  /// </summary>
  public interface IAuthentication {
    void RequestLink();
    void ExtraCredentials(AuthData data);
    void Switch(ObjectId id, AuthData data, byte[] link);
    void FindFriends(int command, UserCredentialsType type, IEnumerable<string> ids);
    void Paused(bool paused);
    void Header(string header);
    void Status(string status);
  }

  public interface IAuthenticationEvents {
    void LinkCode(byte[] data, DateTime expires);
    void OtherIds(IList<ObjectId> ids);
    void Switched(ObjectId id, byte[] token);
    /// <summary>
    /// reason is one of NotAvailable, TooFrequently or UnknownCode.
    /// </summary>
    void SwitchFailed(ObjectId id, SwitchResult reason);
    void Friends(int command, IList<KeyValuePair<string, ObjectId>> friends);
  }
}
