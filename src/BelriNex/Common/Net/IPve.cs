/*
 * Declares IPve, void commands on the sea map, and IPveEvents, whose only callback is Disconnect.
 * The CommandHeader is usually the last argument. SetPath and Reveal put it second, CollectReward
 * puts it first, and SetSeenPath takes none.
 */
using BelriNex.Model.Messages;
using Common.Nexus;
using Common.Geometry;
using BelriNex.Model.Config;
using System.Collections.Generic;
using BelriNex.Model.Battle;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Model.Pve;

namespace BelriNex.Common.Net
{
    public interface IPve
    {
        /// <summary>
        /// SetPath and Reveal both carry a PveState before and a PveState after, next to the
        /// header.
        /// </summary>
        void SetPath(IList<Vector> path, CommandHeader header, PveState before, PveState after);
        void ResetPath(CommandHeader header);
        void Reveal(Vector point, CommandHeader header, PveState before, PveState after);
        void Collect(Vector point, CommandHeader header);
        /// <summary>
        /// Clan units and own units arrive as separate Weapon arrays, together with a paid flag.
        /// </summary>
        void LoadUnits(Weapon[] clanUnits, Weapon[] units, bool paid, CommandHeader header);
        void SinkUnits(int unit, int level, int count, bool clan, CommandHeader header);
        void ClearEvents(CommandHeader header);
        void SetSeenPath(SeenPath value);
        void TapClose(int quest, CommandHeader header);
        void Work(Vector point, CommandHeader header);
        void UnloadHold(CommandHeader header);
        void ImmediateSail(bool withExploring, CommandHeader header);
        void CollectReward(CommandHeader header, int quest);
    }
    public interface IPveEvents
    {
        void Disconnect();
    }
}
