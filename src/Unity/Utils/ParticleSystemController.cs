/*
 * Exposes the max particle and live particle counts of Effect. Awake fills Effect from this
 * object's own ParticleSystem when none was assigned.
 */
using UnityEngine;

namespace Unity.Utils
{
    public class ParticleSystemController : MonoBehaviour
    {
        public ParticleSystem Effect;

        public void Awake()
        {
            if (Effect == null)
                Effect = this.GetComponent<ParticleSystem>();
        }

        public int MaxParticles
        {
            get { return Effect.main.maxParticles; }
            set
            {
                // main is a module handle struct. Setting a field on the local copy still changes
                // the particle system.
                var ps = Effect.main;
                ps.maxParticles = value;
            }
        }

        public int ParticleCount
        {
            get { return Effect.particleCount; }
        }
    }
} // Namespace Unity.Utils
