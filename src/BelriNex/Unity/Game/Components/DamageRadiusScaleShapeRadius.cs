/*
 * Sets a particle system's shape radius from the outer radius. With a positive DefaultRadius it
 * scales the shape's starting radius proportionally; for example, start 0.5, default 2 and outer 8
 * give 2. Otherwise it uses the outer radius as is.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class DamageRadiusScaleShapeRadius : MonoBehaviour, IRadiusEffect
    {
        public float DefaultRadius;
        public ParticleSystem TargetParticleSystem;

        private float _startRadius;
        
        public void SetRadius(float radiusOuter, float radiusInner)
        {
            float scaledRadius;
            if (DefaultRadius > 0)
            {
                // The start radius is captured while the stored value is not positive, normally on
                // the first call.
                if (_startRadius <= 0)
                {
                    _startRadius = TargetParticleSystem.shape.radius;
                }
                scaledRadius = _startRadius * radiusOuter / DefaultRadius;
            }
            else
            {
                scaledRadius = radiusOuter;
            }
            
            var mainModule = TargetParticleSystem.shape;
            mainModule.radius = scaledRadius;
        }
    }
}
