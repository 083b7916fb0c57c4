/*
 * Quest event kinds: Taken 0, Complete 1.
 */
namespace BelriNex.Model.User {
    public enum QuestEventType {
        Taken = 0,
        Complete = 1,
    }
}
