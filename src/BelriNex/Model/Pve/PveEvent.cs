/*
 * Records one PvE map event: its position, its content, and snapshots of the hold and the units
 * taken before it, with a ToString for logging.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
    public struct PveEvent
    {
        [Version(1, 0)]
        public Vector Position;
        public IPveEventContent Content;

        /// <summary>
        /// HoldBeforeEvent and the two unit arrays carry a later Version attribute than Position
        /// and Content.
        /// </summary>
        [Version(2, 0)]
        public Resources HoldBeforeEvent;

        public Types.Weapon[] UnitsBeforeEvent;
        public Types.Weapon[] ClanUnitsBeforeEvent;

        public override string ToString()
        {
            return string.Format("{{Position: {0}, Content: {1}, HoldBeforeEvent: {2}, UnitsBeforeEvent: {3}, ClanUnitsBeforeEvent: {4}}}", Position, Content, HoldBeforeEvent, Output.Enumerable(UnitsBeforeEvent), Output.Enumerable(ClanUnitsBeforeEvent));
        }
    }
}
