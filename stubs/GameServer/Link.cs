// Stands in for the game's server: moving a device to an account by a code the account asked for.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Common.Net;
using Common.Nexus;

namespace GameServer
{
    internal sealed partial class World
    {
        private static readonly TimeSpan LinkLife = TimeSpan.FromHours(1);
        private readonly Dictionary<string, KeyValuePair<Player, DateTime>> _links = new Dictionary<string, KeyValuePair<Player, DateTime>>();

        /// <summary>
        /// RequestLink (1) answers a new code for the player's account; Switch (3) with a code that
        /// hasn't expired moves the device to that account, and anything else fails.
        /// </summary>
        private void Authentication(Player player, int ordinal, ByteReader reader)
        {
            var connection = player.Connection;
            if (ordinal == 1)
            {
                var code = RandomNumberGenerator.GetBytes(AuthData.LinkLen);
                var expires = DateTime.UtcNow + LinkLife;
                _links[Convert.ToBase64String(code)] = new KeyValuePair<Player, DateTime>(player, expires);
                connection.Send(3, 1, 1605234172u, w => { w.WriteBytesWithLen(code); w.WriteDateTime(expires); });
            }
            else if (ordinal == 3)
            {
                var id = reader.ReadObjectId();
                var device = reader.ReadAuthData();
                var code = reader.ReadBytesWithLen();
                if (code != null && _links.Remove(Convert.ToBase64String(code), out var link) && link.Value > DateTime.UtcNow)
                {
                    var account = link.Key;
                    _byCredentials[Key(device)] = account;
                    connection.Send(3, 3, 3099531016u, w => { w.WriteObjectId(account.Id); w.WriteBytesWithLen(account.Token); });
                }
                else
                    connection.Send(3, 4, 1719220008u, w => { w.WriteObjectId(id); w.Write7BitEncodedInt((int)SwitchResult.UnknownCode); });
            }
        }
    }
}
