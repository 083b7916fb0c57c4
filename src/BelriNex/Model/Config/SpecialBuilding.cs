/*
 * Implicit values from None 0 to HeroPlace 25. IBuildingInfo uses this type for both a building's
 * kind and its next kind. Inserting a member shifts every later number.
 */
namespace BelriNex.Model.Config
{
    public enum SpecialBuilding
    {
        None,
        Hq,
        Builder,
        Camp,
        Factory,
        SpellFactory,
        GoldStorage,
        SteamStorage,
        Wall,
        TurretCannon,
        TurretMortar,
        TurretSungun,
        TurretSniper,
        TurretAir,
        TurretAirSweeper,
        TurretTesla,
        TurretBomber,
        TurretXBow,
        ClanBunker,
        Ship,
        Trap,
        GoldMine,
        SteamMine,
        Laboratory,
        Decoration,
        HeroPlace
    }
}
