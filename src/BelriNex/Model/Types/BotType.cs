/*
 * Names bot kinds; None is 0, the default for an unset field.
 */
namespace BelriNex.Model.Types {
    public enum BotType {
        None = 0,
        Robot = 1,
        Destroyer = 2,
        Stealer = 3,
    }
}
