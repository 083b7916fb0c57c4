/*
 * Why an account switch failed, as delivered with the SwitchFailed event.
 */
namespace Common.Net {
  public enum SwitchResult {
    NotAvailable = 1,
    TooFrequently = 2,
    UnknownCode = 3
  }
}
