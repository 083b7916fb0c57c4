/*
 * Why a remote call failed: an unexpected error or a wrong hash.
 */
namespace Common.Net {
  public enum InvokationResult {
    Unexpected = 1,
    WrongHash = 2
  }
}
