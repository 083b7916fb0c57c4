/*
 * Lists attack request outcomes; values are implicit, so Success is 0 and reordering renumbers the
 * rest.
 */
namespace BelriNex.Model.Types {
    public enum AttackResult {
        Success, Online, Shielded, Failed, AleadyInBattle, NoUnits, NoResources,
        NoEnemy, StepBack, NothingToRevenge, AlreadyRevenged, AlreadyComplete,
        Unavailable, Locked, NotRevealed, SameClan, LowVictimHq, Shutdown, Sailing,
        TooFar,
    }
}
