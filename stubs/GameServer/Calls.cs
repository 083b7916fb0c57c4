// Stands in for the game's server: the calls it reads and the events it answers them with.
using Common.Nexus;

namespace GameServer
{
    internal sealed partial class World
    {
        public void Call(Connection connection, int kind, ByteReader reader)
        {
        }
    }
}
