namespace Common.Net {
  /// <summary>
  /// Sent as a byte after authentication, or negated as the handshake status, where 0 reads as 1.
  /// ConnectionFailure is only raised locally.
  /// </summary>
  public enum AuthResult {
    Success = 0,
    Ok = Success,
    OldClient = 1,
    Redirect = 2,
    Maintenance = 3,
    UnknownCredentials = 4,
    ConnectionFailure = 5
  }
}
