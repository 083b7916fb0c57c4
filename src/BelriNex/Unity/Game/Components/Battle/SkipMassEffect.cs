/*
 * Throttles repeated effects per effect id. The first CanPlay for an id creates a NearbyCheck from
 * the given distance and pauses, and later calls reuse that check and ignore their own parameters.
 * Clear drops every id.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using Unity.GameEngine;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle {
    public class SkipMassEffect {
        private readonly Dictionary<String, NearbyCheck> _nearbyEvents = new Dictionary<string, NearbyCheck>(64);

        public bool CanPlay(string effectId, Vector3 worldPosition, float localDistance = 0.2f, float localPause = 0.2f, float globalPause = 0) {
            NearbyCheck check;
            if (!_nearbyEvents.TryGetValue(effectId, out check)) {
                // When HD is off, first-seen settings are widened: distance is tripled and pauses
                // are doubled, so the defaults 0.2, 0.2 and 0 become 0.6, 0.4 and 0.
                if (!HdManager.Hd) {
                    localDistance *= 3;
                    localPause *= 2;
                    globalPause *= 2;
                }
                check = new NearbyCheck(localDistance, localPause, globalPause);
                _nearbyEvents[effectId] = check;
            }
            bool canPlayEvent = check.CanPlayEvent(worldPosition);
            return canPlayEvent;
        }

        public void Clear() {
            _nearbyEvents.Clear();
        }
    }
}
