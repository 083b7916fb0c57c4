/*
 * Scales the Targets, or this object when there are none, uniformly by radiusOuter / DefaultRadius
 * times each one's x scale captured on the first call. For example, an original scale of 2 with
 * DefaultRadius 1 and radius 3 gives 6.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class DamageRadiusScaleMesh : MonoBehaviour, IRadiusEffect
    {
        public Transform[] Targets;
        public float DefaultRadius = 1;

        private float[] _defScales;

        public float RadiusOuter { get; private set; }

        public void SetRadius(float radiusOuter, float radiusInner)
        {
            RadiusOuter = radiusOuter;
            // Original scales are read only once, so repeated calls scale from the originals
            // instead of compounding.
            if (_defScales == null)
            {
                if (Targets == null || Targets.Length == 0)
                {
                    _defScales = new[] {gameObject.transform.localScale.x};
                }
                else
                {
                    int len = Targets.Length;
                    _defScales = new float[len];
                    for (int i = 0; i < len; ++i)
                    {
                        _defScales[i] = Targets[i].localScale.x;
                    }
                }
            }

            float scale = radiusOuter / DefaultRadius;
            // A zero or negative ratio leaves the current scales unchanged.
            if (scale > 0)
            {
                if (Targets == null || Targets.Length == 0)
                {
                    float sc = _defScales[0] * scale;
                    gameObject.transform.localScale = new Vector3(sc, sc, sc);
                }
                else
                {
                    for (int i = 0; i < Targets.Length; ++i)
                    {
                        float sc = _defScales[i] * scale;
                        Targets[i].localScale = new Vector3(sc, sc, sc);
                    }
                }
            }
        }
    }
}
