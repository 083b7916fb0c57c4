using System;

namespace BelriNex.Model.User {
    /// <summary>
    /// Each failure is its own bit, so one reply can report several problems together. Success is
    /// zero, so check for it with equality. HasFlag(Success) is true for every value.
    /// </summary>
    [Flags]
    public enum ChangeCityReply {
        // Operation is succeeded
        Success = 0,

        // Entire building stayed out of map visible area
        OutOfMap = 0x01,

        // Entire building overlaped another building or obstacle bounding
        Overlap = 0x02,

        // User's limit of building with this type reached out
        OutOfLimit = 0x04,

        // Buidling is busy by other operation, wait the time and repeat query
        Busy = 0x08,

        // User resources cannot be changed
        NoResources = 0x10,

        // Rotation value is invalid
        InvalidRotation = 0x20,

        // Building type is invalid
        InvalidBuilding = 0x40,

        // Building position is invalid
        InvalidPosition = 0x80,

        // Resource id is invalid or something wrong with it
        InvalidResource = 0x100,

        // Unchanged by some way, situation is not cricital, do nothing
        Unmodified = 0x200,

        // Building is currently under construction
        UnderConstruction = 0x400,

        // Wrong building kind for the operation
        WrongKind = 0x800,

        // Nothing to collect
        NothingToCollect = 0x1000,

        // Station or barrack level is too low to produce unit, or squad storage is too small
        LowHq = 0x2000,

        // This building or unit type is not available for this hq level, believe player violate rules
        NotAvailable = 0x4000,

        // Count value is invalid
        InvalidCount = 0x8000,

        // Building is already named
        AlreadyNamed = 0x1_0000,

        // Bot is collecting not sailing
        NotBusy = 0x2_0000,

        // Triying to place building so far in the future
        FarFuture = 0x4_0000,

        // On Revert - Can't revert the building, because it was constructed at time in the past
        FarPast = 0x8_0000,

        // Step back time is so far and reject building placement.
        StepBack = 0x10_0000,

        /// <summary>
        /// Bits 0x40_0000 and 0x80_0000 are unassigned between StorageFilled and WrongCommand.
        /// </summary>
        StorageFilled = 0x20_0000,
        NeedMoreWorkers = Busy,

        SpaceShortage = 0x40_0000,

        /// <summary>
        /// This jumps to 0x100_0000. The unassigned bits in between must not be reused without
        /// checking every mask test.
        /// </summary>
        WrongCommand = 0x100_0000,

        // Packets that is sent quickly after other is failed
        Cooldown = 0x200_0000,
    }
}
