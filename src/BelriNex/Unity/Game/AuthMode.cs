/*
 * Names login modes with explicit values 0 to 5; Default is 0.
 */
namespace BelriNex.Unity.Game {
    public enum AuthMode {
        Default = 0,
        VK = 1,
        Odnoklassniki = 2,
        SocialAuto = 3,
        Facebook = 4,
        Steam = 5,
    }
}
