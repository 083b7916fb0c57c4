/*
 * Empty holder class for league event serializers; it has no members.
 */
using Common.Nexus;
using Common.Net;

#pragma warning disable 108
#pragma warning disable 109
#pragma warning disable 1591
namespace BelriNex.Common.Net.RPC
{
    public sealed class LeagueEventsIo
    {
    }
}
#pragma warning restore 108
#pragma warning restore 109
#pragma warning restore 1591
