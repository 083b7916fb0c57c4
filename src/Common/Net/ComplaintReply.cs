/*
 * Possible answers to a chat complaint, numbered from Success = 0.
 */
namespace Common.Net {
  public enum ComplaintReply {
    Success = 0,
    AlreadyComplainted = 1,
    TooMany = 2,
    NoSuchMember = 3,
    NotInChat = 4
  }
}
