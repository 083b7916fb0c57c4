// Stands in for Unity's colours, curves and gradients (UnityEngine.Color, Color32, AnimationCurve, Gradient).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public float this[int i]
        {
            // Any index other than 0, 1 or 2 reads or writes a here, where Unity throws
            // IndexOutOfRangeException for indices outside 0 to 3.
            get => i == 0 ? r : i == 1 ? g : i == 2 ? b : a;
            set { if (i == 0) r = value; else if (i == 1) g = value; else if (i == 2) b = value; else a = value; }
        }
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f, 1);
        public static Color cyan => new Color(0, 1, 1, 1);
        public static Color magenta => new Color(1, 0, 1, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
        public static Color grey => gray;
        public static Color clear => new Color(0, 0, 0, 0);
        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;
        public float maxColorComponent => Mathf.Max(Mathf.Max(r, g), b);
        /// <summary>
        /// linear and gamma return the colour unchanged here, while Unity converts between gamma
        /// and linear space.
        /// </summary>
        public Color linear => this;
        public Color gamma => this;
        public static Color Lerp(Color x, Color y, float t) { t = Mathf.Clamp01(t); return LerpUnclamped(x, y, t); }
        public static Color LerpUnclamped(Color x, Color y, float t) =>
            new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        public static Color HSVToRGB(float h, float s, float v)
        {
            if (s == 0f) return new Color(v, v, v);
            h = Mathf.Repeat(h, 1f) * 6f;
            var i = Mathf.FloorToInt(h); var f = h - i;
            float p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            switch (i)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }
        public static void RGBToHSV(Color c, out float h, out float s, out float v)
        {
            var max = c.maxColorComponent; var min = Mathf.Min(Mathf.Min(c.r, c.g), c.b);
            v = max; var d = max - min;
            s = max > 0 ? d / max : 0;
            if (d == 0) { h = 0; return; }
            if (max == c.r) h = (c.g - c.b) / d;
            else if (max == c.g) h = 2 + (c.b - c.r) / d;
            else h = 4 + (c.r - c.g) / d;
            h = Mathf.Repeat(h / 6f, 1f);
        }
        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator *(float d, Color x) => x * d;
        public static Color operator /(Color x, float d) => new Color(x.r / d, x.g / d, x.b / d, x.a / d);
        public static bool operator ==(Color x, Color y) => (Vector4)x == (Vector4)y;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);
        public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    [Serializable]
    public struct Color32 : IEquatable<Color32>
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color32 Lerp(Color32 x, Color32 y, float t) { t = Mathf.Clamp01(t); return LerpUnclamped(x, y, t); }
        public static Color32 LerpUnclamped(Color32 x, Color32 y, float t) => new Color32(
            (byte)(x.r + (y.r - x.r) * t), (byte)(x.g + (y.g - x.g) * t), (byte)(x.b + (y.b - x.b) * t), (byte)(x.a + (y.a - x.a) * t));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        static byte ToByte(float f) => (byte)Mathf.Round(Mathf.Clamp01(f) * 255f);
        public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color32 c && Equals(c);
        public override int GetHashCode() => r | g << 8 | b << 16 | a << 24;
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    [Serializable]
    public class AnimationCurve
    {
        readonly List<Keyframe> keyList = new List<Keyframe>();
        public WrapMode preWrapMode = WrapMode.ClampForever, postWrapMode = WrapMode.ClampForever;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public AnimationCurve() { }
        public Keyframe[] keys
        {
            get => keyList.ToArray();
            set { keyList.Clear(); if (value != null) keyList.AddRange(value); keyList.Sort((p, q) => p.time.CompareTo(q.time)); }
        }
        public int length => keyList.Count;
        public Keyframe this[int index] => keyList[index];
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        /// <summary>
        /// A key at a time already on the curve is inserted here as a further key and its index
        /// returned, where Unity refuses it and returns -1.
        /// </summary>
        public int AddKey(Keyframe key)
        {
            var i = keyList.FindIndex(k => k.time > key.time);
            if (i < 0) i = keyList.Count;
            keyList.Insert(i, key);
            return i;
        }
        /// <summary>
        /// MoveKey returns nothing here, while Unity's returns the key's new index.
        /// </summary>
        public void MoveKey(int index, Keyframe key) { keyList.RemoveAt(index); AddKey(key); }
        public void RemoveKey(int index) => keyList.RemoveAt(index);
        public float Evaluate(float time)
        {
            if (keyList.Count == 0) return 0f;
            var first = keyList[0]; var last = keyList[keyList.Count - 1];
            var span = last.time - first.time;
            if (span > 0f)
            {
                if (time > last.time && postWrapMode == WrapMode.Loop) time = first.time + Mathf.Repeat(time - first.time, span);
                else if (time > last.time && postWrapMode == WrapMode.PingPong) time = first.time + Mathf.PingPong(time - first.time, span);
                else if (time < first.time && preWrapMode == WrapMode.Loop) time = first.time + Mathf.Repeat(time - first.time, span);
                else if (time < first.time && preWrapMode == WrapMode.PingPong) time = first.time + Mathf.PingPong(time - first.time, span);
            }
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;
            var i = 1;
            while (keyList[i].time < time) i++;
            var k0 = keyList[i - 1]; var k1 = keyList[i];
            var dt = k1.time - k0.time;
            var t = (time - k0.time) / dt;
            // cubic Hermite between the two keys
            float t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * k0.value + (t3 - 2 * t2 + t) * dt * k0.outTangent
                + (-2 * t3 + 3 * t2) * k1.value + (t3 - t2) * dt * k1.inTangent;
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            var tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha; public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public enum GradientMode { Blend, Fixed }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode;
        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
        public Color Evaluate(float time)
        {
            var c = Pick(colorKeys.Length, i => colorKeys[i].time, time, out var i0, out var i1, out var t);
            var col = c ? Color.LerpUnclamped(colorKeys[i0].color, colorKeys[i1].color, t) : Color.white;
            var a = Pick(alphaKeys.Length, i => alphaKeys[i].time, time, out i0, out i1, out t);
            col.a = a ? Mathf.LerpUnclamped(alphaKeys[i0].alpha, alphaKeys[i1].alpha, t) : 1f;
            return col;
        }
        bool Pick(int n, Func<int, float> at, float time, out int i0, out int i1, out float t)
        {
            i0 = i1 = 0; t = 0f;
            if (n == 0) return false;
            if (time <= at(0)) return true;
            i0 = i1 = n - 1;
            if (time >= at(n - 1)) return true;
            for (var i = 1; i < n; i++)
                if (at(i) >= time)
                {
                    i0 = i - 1; i1 = i;
                    t = mode == GradientMode.Fixed ? 1f : (time - at(i0)) / Mathf.Max(1E-06f, at(i1) - at(i0));
                    return true;
                }
            return true;
        }
    }
}
