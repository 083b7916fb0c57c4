/*
 * Sets an effect radius; the inner radius defaults to 0.
 */
namespace BelriNex.Unity.Game.Components {
    public interface IRadiusEffect {
        void SetRadius(float radiusOuter, float radiusInner = 0f);
    }
}
