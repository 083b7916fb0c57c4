/*
 * Campaign sprite kinds, implicitly numbered 0 to 4.
 */
namespace BelriNex.Unity.Game {
    public enum PveCampaignSprite {
        Island,
        Factory,
        FactoryRuined,
        Lock,
        Robot,
    }
}
