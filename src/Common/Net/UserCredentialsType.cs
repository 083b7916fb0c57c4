namespace Common.Net {
  /// <summary>
  /// Travels as its integer (AuthData, FindFriends, bound types), so values must not be renumbered.
  /// </summary>
  public enum UserCredentialsType {
    None = 0,
    File = 1,
    DeviceId = 2,
    Admin = 3,
    Facebook = 4,
    Vk = 5,
    Ok = 6,
    Google = 7,
    GameCenter = 8,
    Android = 9,
    Amazon = 10,
    AppStore = 11,
    Steam = 12
  }
}
