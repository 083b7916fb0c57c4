/*
 * Lists PvE request results: 0 for Success and 1 to 15 for each refusal.
 */
namespace BelriNex.Model.User {
    public enum PveReply {
        Success = 0,
        NotRevealed = 1,
        InvalidMove = 2,
        CrossIsle = 3,
        NotExplored = 4,
        SelfCross = 5,
        NotExist = 6,
        NotAvailable = 7,
        Returning = 8,
        StorageFilled = 9,
        NotHome = 10,
        NoUnits = 11,
        NoRoom = 12,
        Sailing = 13,
        TooFar = 14,
        NoResources = 15,
    }
}
