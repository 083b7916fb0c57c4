using System;
using Common.Nexus;

namespace Common.Net {
  /// <summary>
  /// User commands shared by every game (kind 2, ordinals 1-9); a game's user interface extends it.
  /// </summary>
  public interface IUserBase {
    void EnterChat(int room, int subroom);
    void Mute(ObjectId victim, DateTime expires);
    void SendComplaint(int command, ObjectId victim);
    void SetupNotification(NotificationData data);
    void Purchase(UserCredentialsType type, string receipt);
    void ScheduleNotification(int id, DateTime when, string message);
    void CancelNotification(int id);
    void SetLastRead(int list, long message);
    void StartPurchase(UserCredentialsType type, string data);
  }
}
