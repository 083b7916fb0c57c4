/*
 * Copies every user call onto two other user implementations, calling the first and then the
 * second with the same arguments. Reference arguments such as arrays, lists and strings are passed
 * on, not copied, so a change the first target makes is visible to the second. For example, a tee
 * over a UserProxy and a UserLogger would both send and record each call.
 */
namespace BelriNex.Common.Net.RPC {
public sealed class UserTee : IUser, global::Common.Net.IUserBase
{
    /// <summary>
    /// Both targets must be non-null. They are not checked here, so a null one throws on its first
    /// forwarded call.
    /// </summary>
    private IUser _pipe1, _pipe2;

    /// <summary>
    /// Order matters: in every method pipe1 runs before pipe2.
    /// </summary>
    public UserTee(IUser pipe1, IUser pipe2)
    {
        _pipe1 = pipe1;
        _pipe2 = pipe2;
    }

    public static UserTee Instantiate(IUser pipe1, IUser pipe2)
    {
        return new UserTee(pipe1, pipe2);
    }

    #region Common.Net.IUser Members

    public void EnterChat(int room, int subroom)
    {
        // If the first target throws, the second is not called for that invocation; this holds for
        // each forwarding method.
        _pipe1.EnterChat(room, subroom);
        _pipe2.EnterChat(room, subroom);
    }

    public void Mute(global::Common.Nexus.ObjectId victim, System.DateTime expires)
    {
        _pipe1.Mute(victim, expires);
        _pipe2.Mute(victim, expires);
    }

    public void SendComplaint(int command, global::Common.Nexus.ObjectId victim)
    {
        _pipe1.SendComplaint(command, victim);
        _pipe2.SendComplaint(command, victim);
    }

    public void SetupNotification(global::Common.Net.NotificationData data)
    {
        _pipe1.SetupNotification(data);
        _pipe2.SetupNotification(data);
    }

    public void Purchase(global::Common.Net.UserCredentialsType type, string receipt)
    {
        _pipe1.Purchase(type, receipt);
        _pipe2.Purchase(type, receipt);
    }

    public void ScheduleNotification(int id, System.DateTime when, string message)
    {
        _pipe1.ScheduleNotification(id, when, message);
        _pipe2.ScheduleNotification(id, when, message);
    }

    public void CancelNotification(int id)
    {
        _pipe1.CancelNotification(id);
        _pipe2.CancelNotification(id);
    }

    public void SetLastRead(int list, long message)
    {
        _pipe1.SetLastRead(list, message);
        _pipe2.SetLastRead(list, message);
    }

    public void StartPurchase(global::Common.Net.UserCredentialsType type, string data)
    {
        _pipe1.StartPurchase(type, data);
        _pipe2.StartPurchase(type, data);
    }

    public void Enter(EnterData data)
    {
        // EnterData is a struct, so each target gets its own copy, but the arrays inside it are
        // the same objects for both.
        _pipe1.Enter(data);
        _pipe2.Enter(data);
    }

    public void ConfigItem(int id, uint hash)
    {
        _pipe1.ConfigItem(id, hash);
        _pipe2.ConfigItem(id, hash);
    }

    public void RemoveMail(long id)
    {
        _pipe1.RemoveMail(id);
        _pipe2.RemoveMail(id);
    }

    public void Attack(CommandHeader header, int logic, long messageId, global::Common.Nexus.ObjectId warVictim, BelriNex.Model.Types.Weapon[] weapons)
    {
        // Each target gets its own CommandHeader copy, but the weapons array and the header's
        // Ticks array are shared between them.
        _pipe1.Attack(header, logic, messageId, warVictim, weapons);
        _pipe2.Attack(header, logic, messageId, warVictim, weapons);
    }

    public void PveAttack(CommandHeader header, int logic, int campaign, int level, bool shipArmy, BelriNex.Model.Types.Weapon[] weapons)
    {
        _pipe1.PveAttack(header, logic, campaign, level, shipArmy, weapons);
        _pipe2.PveAttack(header, logic, campaign, level, shipArmy, weapons);
    }

    public void CancelAttack(int requestId)
    {
        _pipe1.CancelAttack(requestId);
        _pipe2.CancelAttack(requestId);
    }

    public void OldConfigs(System.Collections.Generic.IList<OldConfig> request)
    {
        // Both targets receive the same list instance, so the second sees any items the first
        // added or removed.
        _pipe1.OldConfigs(request);
        _pipe2.OldConfigs(request);
    }

    public void SeenLeagueChange(int league, int leagueIndex)
    {
        _pipe1.SeenLeagueChange(league, leagueIndex);
        _pipe2.SeenLeagueChange(league, leagueIndex);
    }

    public void AddGraves(global::Common.Geometry.FVector[] graves)
    {
        _pipe1.AddGraves(graves);
        _pipe2.AddGraves(graves);
    }

    public void UpdateAchievement(global::BelriNex.Model.Config.AchievementId achievement, long value)
    {
        _pipe1.UpdateAchievement(achievement, value);
        _pipe2.UpdateAchievement(achievement, value);
    }

    public void StoreFacebookEmail(string deviceId, string email)
    {
        _pipe1.StoreFacebookEmail(deviceId, email);
        _pipe2.StoreFacebookEmail(deviceId, email);
    }

    #endregion
}
}
