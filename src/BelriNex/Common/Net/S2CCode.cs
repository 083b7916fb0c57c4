/*
 * Explicit codes that leave 4, 8 to 15 and 21 unused; each member keeps the number written here.
 */
namespace BelriNex.Common.Net
{
    public enum S2CCode
    {
        User = 1,
        Mail = 2,
        Authentication = 3,
        Message = 5,
        Pong = 6,
        Bug = 7,
        City = 16,
        Clan = 17,
        Battle = 18,
        Chat = 19,
        Informer = 20,
        League = 22,
        Pve = 23
    }
}
