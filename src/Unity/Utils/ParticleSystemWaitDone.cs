/*
 * Collects every ParticleSystem under an owner. It estimates the longest time any of them keeps
 * emitting, stored as MinLifeDuration, and whether any of them loops. Stop, Play and
 * RestartParticles act on all collected systems. CheckAlive polls whether any of them is still
 * running. Destroy removes the owner and drops the array, after which those calls do nothing and
 * CheckAlive returns false.
 */
using System;
using UnityEngine;

namespace Unity.Utils
{
    public class ParticleSystemWaitDone
    {
        public ParticleSystemWaitDone(GameObject owner, bool includeInactive)
        {
            Owner = owner;
            _particles = owner.GetComponentsInChildren<ParticleSystem>(includeInactive);

            foreach (ParticleSystem particle in _particles)
            {
                var emission = particle.emission;
                var main = particle.main;
                // Systems that cannot emit add nothing to the estimate.
                if (main.maxParticles <= 0 || !emission.enabled)
                    continue;

                // Only the constant parts of start lifetime and start delay are used.
                var lifeTime = main.startLifetime.constant + main.startDelay.constant;
                if (main.loop)
                {
                    HasLoopParticles = true;
                    // A looping system is counted for one cycle of its duration.
                    lifeTime += main.duration;
                }
                else
                {
                    // With no rate over time, a non-looping system lasts until its last burst has
                    // fired. For lifetime 2, delay 0.5 and bursts at 0 and 1.5, the estimate is 4.
                    if (emission.rateOverTime.constant <= 0f)
                    {
                        if (emission.burstCount > 0)
                        {
                            int num = emission.GetBursts(Bursts);
                            // num - 1 indexes the last burst copied into the shared buffer.
                            lifeTime += Bursts[num - 1].time;
                        }
                    }
                    else
                    {
                        lifeTime += main.duration;
                    }
                }

                // Keeps the largest estimate across all systems: estimates of 1.5 and 3.0 leave
                // 3.0.
                if (lifeTime > MinLifeDuration)
                {
                    MinLifeDuration = lifeTime;
                }
            }
        }

        public bool HasLoopParticles { get; private set; }
        public float MinLifeDuration { get; private set; }

        public GameObject Owner { get; private set; }


        public void Stop()
        {
            if (_particles != null)
            {
                foreach (var part in _particles)
                    part.Stop();
            }
        }

        public void Play()
        {
            if (_particles != null)
            {
                foreach (var part in _particles)
                    part.Play();
            }
        }

        public bool CheckAlive()
        {
            bool alive = false;
            if (_particles != null)
            {
                foreach (var part in _particles)
                {
                    // Destroyed and stopped systems do not count as alive.
                    if (part == null || part.isStopped)
                        continue;

                    // A system with no live particles is still treated as alive while its time is
                    // below its start delay. With a delay of 1 and a time of 0.4, it counts as
                    // alive.
                    if (!part.IsAlive(false) || part.particleCount <= 0)
                    {
                        // Specail chech on start delay - particles may not be created yet.
                        if (part.time >= part.main.startDelay.constant)
                            continue;
                    }

                    // One live system is enough, so the loop stops there.
                    alive = true;
                    break;
                }
            }

            return alive;
        }

        /// <summary>
        /// Sets the particle system time to zero for every particle system.
        /// Use with caution, because time is public for ParticleSystem, and may
        /// be set from outside by this Restart* method. Call it from one place only.
        /// </summary>
        public void RestartParticles()
        {
            if (_particles != null)
            {
                foreach (ParticleSystem particle in _particles)
                {
                    if (particle != null)
                        particle.time = 0;
                }
            }
        }

        public void SetActive(bool value)
        {
            Owner.SetActive(value);
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(Owner);
            // A null array turns Stop, Play, RestartParticles and CheckAlive into no-ops.
            _particles = null;
        }

        ParticleSystem[] _particles;
        /// <summary>
        /// A single static buffer of four bursts, shared by every instance and used only inside the
        /// constructor.
        /// </summary>
        private static readonly ParticleSystem.Burst[] Bursts = new ParticleSystem.Burst[4];
    }
} // Namespace Unity.Utils
