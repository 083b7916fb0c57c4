/*
 * Plays the effects of registered building components one after another, half a second apart, once
 * RunAll starts a pass. Components are registered with Add and dropped with Clear. The owner must
 * call Update every frame; while the 3D camera animator is moving, the sequence pauses and keeps
 * its place.
 */
using System.Collections.Generic;
using BelriNex.Unity.Game.Components.Home;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class EffectsOnBuildingsController
    {
        /// <summary>
        /// Seconds of game time (Time.time) between two consecutive components.
        /// </summary>
        private const float DeltaBetweenEffects = 0.5f;

        private List<EffectsOnBuildingComponent> _components;
        private bool _runAll;
        private int _runIndex;

        /// <summary>
        /// Mirrors _components.Count; Add and Clear keep the two in step.
        /// </summary>
        private int _length;
        private float _nextEffectTime;

        public EffectsOnBuildingsController()
        {
            _components = new List<EffectsOnBuildingComponent>();
        }

        public void Update()
        {
            if (_runAll && !Share.Graphics.Camera3D.AnimatorMoving)
            {
                if (_runIndex < _length)
                {
                    if (Time.time > _nextEffectTime)
                    {
                        _components[_runIndex++].PlayEffects();
                        _nextEffectTime = Time.time + DeltaBetweenEffects;
                    }
                }
                else
                {
                    _runAll = false;
                }
            }
        }

        public void RunAll()
        {
            if (_length > 0)
            {
                _runAll = true;
                _runIndex = 0;
                // Zero lets the first component play on the next Update that camera movement does
                // not block.
                _nextEffectTime = 0;
            }
        }

        public void Add(EffectsOnBuildingComponent component)
        {
            _components.Add(component);
            _length++;
        }

        public void Clear()
        {
            _runAll = false;
            _components.Clear();
            _length = 0;
        }
    }
}
