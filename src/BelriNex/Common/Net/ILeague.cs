/*
 * Get takes an int serial, and ILeagueEvents.League returns a serial together with the league data
 * as a ByteView.
 */
using BelriNex.Model.Messages;
using Common.Nexus;

namespace BelriNex.Common.Net
{
    public interface ILeague
    {
        void Get(int serial);
    }
    public interface ILeagueEvents
    {
        void League(int serial, ByteView data);
    }
}
