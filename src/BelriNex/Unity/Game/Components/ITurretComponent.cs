/*
 * Exposes the id of a turret's last target.
 */
namespace BelriNex.Unity.Game.Components {
    public interface ITurretComponent {
        int LastTargetId { get; }
    }
}
