/*
 * Five void callbacks: an object added, an object removed, an explosion with its
 * ShooterDescription and FVector position, a star, and a resource given from a BattleObject.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using System.Linq;
using Common.Nexus;

namespace BelriNex.Model.Battle
{
    public interface IBattleListener
    {
		void OnBattleObjectAdded(BattleObject obj);
		void OnBattleObjectRemoved(BattleObject obj);
        void OnExplosion(ShooterDescription desc, FVector position);
        void OnStar();
        void OnGiveResource(BattleObject from, ResourceId res);
    }
}
