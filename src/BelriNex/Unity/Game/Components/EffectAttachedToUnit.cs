/*
 * Keeps the effect at the battle object's view position every frame; AttachTo must be called
 * before the first Update.
 */
using BelriNex.Model.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class EffectAttachedToUnit : MonoBehaviour
    {
        private LiveBattleObject _battleObject;

        public void AttachTo(LiveBattleObject bo)
        {
            _battleObject = bo;
        }

        public void Update()
        {
            transform.position = View.Model2View(_battleObject.Position);
        }
    }
}
