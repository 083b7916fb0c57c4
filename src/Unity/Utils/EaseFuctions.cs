/*
 * Easing curves that map a progress value k, normally from 0 to 1, to an eased value. The quad,
 * cubic, sine, circ, elastic and back families come in In, Out and InOut forms. An InOut form runs
 * the In shape on the first half and the Out shape on the second, each scaled to half. Several
 * bodies reassign k inside the expression and rely on C# evaluating left to right.
 */
namespace Unity.Utils
{
    using global::System;
    using UnityEngine;

    public static class EaseFuctions
    {
        private const float HalfPi = Mathf.PI / 2;

        public static float EaseInQuad(float k){ return k * k; }
        public static float EaseOutQuad(this float k){ return -k * (k - 2); }
        /// <summary>
        /// For k = 0.75, k becomes 1.5 and then 0.5 after --k, and the result is -0.5 * (0.5 * -1.5
        /// - 1) = 0.875.
        /// </summary>
        public static float EaseInOutQuad(this float k){ return (k *= 2) < 1?0.5f * k * k:-0.5f * ((--k) * (k - 2) - 1); }
        public static float EaseInCubic(float k){ return k * k * k; }
        public static float EaseOutCubic(float k){ return (--k) * k * k + 1; }
        public static float EaseInOutCubic(float k){ return (k *= 2) < 1?0.5f * k * k * k:0.5f * ((k -= 2) * k * k + 2); }
        public static float EaseInSine(float k) {return 1 - Mathf.Cos(k * HalfPi);}
        public static float EaseOutSine(float k) {return Mathf.Sin(k * HalfPi);}
        public static float EaseInOutSine(float k) {return -0.5f * (Mathf.Cos(Mathf.PI * k) - 1);}
        public static float EaseInCirc(float k) {return 1 - Mathf.Sqrt(1 - k * k);}
        public static float EaseOutCirc(float k) {return Mathf.Sqrt(1 - (--k) * k);}
        public static float EaseInOutCirc(float k) {return (k /= .5f) < 1 ? -.5f * (Mathf.Sqrt(1 - k * k) - 1) : .5f * (Mathf.Sqrt(1 - (k -= 2) * k) + 1);}

        public static float EaseInElastic(float k)
        {
            // Inputs at or beyond the ends return exactly 0 or 1 without evaluating the
            // oscillation.
            if (k <= 0) { return 0; }
            if (k >= 1) { return 1; }
            return -(Mathf.Pow(2, 10 * (--k)) * Mathf.Sin((k - 0.1f) * (2 * Mathf.PI) / 0.4f));
        }

        public static float EaseOutElastic(float k)
        {
            if (k <= 0) { return 0; }
            if (k >= 1) { return 1; }
            return Mathf.Pow(2, -10*k) * Mathf.Sin((k-0.1f) * (2 * Mathf.PI) / 0.4f) + 1;
        }

        public static float EaseInOutElastic(float k)
        {
            if (k <= 0) { return 0; }
            if (k >= 1) { return 1; }
            return (k *= 2) < 1 ? -0.5f * (Mathf.Pow(2, 10 * (--k)) * Mathf.Sin((k - 0.1f) * (2 * Mathf.PI) / 0.4f)) :
                Mathf.Pow(2, -10 * (--k)) * Mathf.Sin((k - 0.1f) * (2 * Mathf.PI) / 0.4f) * 0.5f + 1;
        }

        public static float EaseInBack(float k)
        {
            const float s = 1.70158f;
            // The back curves overshoot: EaseInBack dips below 0 early on, and EaseOutBack rises
            // above 1 before settling.
            return k * k * ((s + 1) * k - s);
        }

        public static float EaseOutBack(this float k)
        {
            const float s = 1.70158f;
            return (--k) * k * ((s + 1) * k + s) + 1;
        }

        public static float EaseInOutBack(float k)
        {
            const float s =  1.70158f * 1.525f;
            return (k *= 2) < 1 ? 0.5f * (k * k * ((s + 1) * k - s)) :
                0.5f * ((k-=2) * k * ((s + 1) * k + s) + 2);
        }

        public static float SlowMo(float k)
        {
            const float p = 0.7f;
            const float t = 0.15f;
            var r = k + ((0.5f - k) * p);
            return k < t ? r - ((k = 1f - (k / t)) * k * k * k * r) :
                k > 1 - t ? r + ((k - r) * (k = (k - (1 - t)) / t) * k * k * k) : r;
        }

        public static float Yoyo(float k)
        {
            const float t = 0.15f;
            // Rises from 0 to 1 over the first 0.15, holds 1, and falls back to 0 over the last
            // 0.15; k = 0.075 gives 1 - 0.5 * 0.5 = 0.75.
            return k < t ? 1 - ((k = 1 - (k / t)) * k) : k > 1 - t ? 1 - ((k = (k - (1 - t)) / t) * k) : 1;
        }
        
    }
}
