/*
 * Engine sound ids spaced by ten, from Builder 11 to IntroShipDownfall 61.
 */
namespace BelriNex.Unity.Game {
    public enum EngineSound {
        Unknown = 0,

        Builder = 11,

        Obstacle = 21,

        HelicopterMotor = 31,

        MachineGun = 41,

        EngineFire = 51,

        IntroShipDownfall = 61,
    }
}
