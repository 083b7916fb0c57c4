/*
 * Names object kinds from User to ClanWar, numbered from 1 so zero matches none.
 */
namespace BelriNex.Model.Types {
    public enum ObjectKind {
        User = 1,
        Clan = 2,
        Battle = 3,
        Chat = 4,
        League = 5,
        Top = 6,
        ClanWar = 7,
    }
}
