// Stands in for Unity's geometry and random helpers (UnityEngine.Rect, Bounds, Plane, Ray, Random).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's geometry value types and Random with plain float math, with Random drawing
    /// from System.Random.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        float m_XMin, m_YMin, m_Width, m_Height;
        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public Rect(Rect source) : this(source.x, source.y, source.width, source.height) { }
        public static Rect zero => new Rect(0, 0, 0, 0);
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        public float x { get => m_XMin; set => m_XMin = value; }
        public float y { get => m_YMin; set => m_YMin = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public Vector2 position { get => new Vector2(x, y); set { x = value.x; y = value.y; } }
        public Vector2 size { get => new Vector2(width, height); set { width = value.x; height = value.y; } }
        public Vector2 center { get => new Vector2(x + width / 2f, y + height / 2f); set { x = value.x - width / 2f; y = value.y - height / 2f; } }
        public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
        public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }
        public float xMin { get => m_XMin; set { var xm = xMax; m_XMin = value; m_Width = xm - m_XMin; } }
        public float yMin { get => m_YMin; set { var ym = yMax; m_YMin = value; m_Height = ym - m_YMin; } }
        public float xMax { get => m_Width + m_XMin; set => m_Width = value - m_XMin; }
        public float yMax { get => m_Height + m_YMin; set => m_Height = value - m_YMin; }
        public void Set(float nx, float ny, float w, float h) { x = nx; y = ny; width = w; height = h; }
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        public bool Contains(Vector3 p) => Contains((Vector2)p);
        public bool Contains(Vector3 p, bool allowInverse)
        {
            if (!allowInverse) return Contains(p);
            return (width < 0 ? p.x <= xMin && p.x > xMax : p.x >= xMin && p.x < xMax)
                && (height < 0 ? p.y <= yMin && p.y > yMax : p.y >= yMin && p.y < yMax);
        }
        public bool Overlaps(Rect o) => o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;
        /// <summary>
        /// allowInverse is ignored and the rectangles are always normalized, while Unity normalizes
        /// them only when allowInverse is true.
        /// </summary>
        public bool Overlaps(Rect o, bool allowInverse) => Overlaps(Normalized(this)) && Normalized(o).Overlaps(Normalized(this));
        static Rect Normalized(Rect r) => MinMaxRect(Mathf.Min(r.xMin, r.xMax), Mathf.Min(r.yMin, r.yMax), Mathf.Max(r.xMin, r.xMax), Mathf.Max(r.yMin, r.yMax));
        public static Vector2 NormalizedToPoint(Rect r, Vector2 n) => new Vector2(Mathf.Lerp(r.x, r.xMax, n.x), Mathf.Lerp(r.y, r.yMax, n.y));
        public static Vector2 PointToNormalized(Rect r, Vector2 p) => new Vector2(Mathf.InverseLerp(r.x, r.xMax, p.x), Mathf.InverseLerp(r.y, r.yMax, p.y));
        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
        public bool Equals(Rect o) => x == o.x && y == o.y && width == o.width && height == o.height;
        public override bool Equals(object o) => o is Rect r && Equals(r);
        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
        public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
    }

    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 m_Center, m_Extents;
        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
        public Vector3 max { get => center + extents; set => SetMinMax(min, value); }
        public void SetMinMax(Vector3 mn, Vector3 mx) { extents = (mx - mn) * 0.5f; center = mn + extents; }
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.center - b.extents); Encapsulate(b.center + b.extents); }
        public void Expand(float amount) { amount *= 0.5f; extents += new Vector3(amount, amount, amount); }
        public void Expand(Vector3 amount) => extents += amount * 0.5f;
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public bool Intersects(Bounds b) =>
            min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
        public Vector3 ClosestPoint(Vector3 p) => Vector3.Max(min, Vector3.Min(max, p));
        public float SqrDistance(Vector3 p) => (ClosestPoint(p) - p).sqrMagnitude;
        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);
        public bool IntersectRay(Ray ray, out float distance)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (var i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ray.direction[i]) < 1E-12f)
                {
                    if (ray.origin[i] < min[i] || ray.origin[i] > max[i]) { distance = 0; return false; }
                    continue;
                }
                var t1 = (min[i] - ray.origin[i]) / ray.direction[i];
                var t2 = (max[i] - ray.origin[i]) / ray.direction[i];
                tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
                tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
            }
            distance = Mathf.Max(0f, tmin);
            return tmax >= Mathf.Max(0f, tmin);
        }
        public static bool operator ==(Bounds a, Bounds b) => a.center == b.center && a.extents == b.extents;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);
        public bool Equals(Bounds o) => center.Equals(o.center) && extents.Equals(o.extents);
        public override bool Equals(object o) => o is Bounds b && Equals(b);
        public override int GetHashCode() => center.GetHashCode() ^ (extents.GetHashCode() << 2);
        public override string ToString() => $"Center: {center}, Extents: {extents}";
    }

    public struct Ray
    {
        Vector3 m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
        public override string ToString() => $"Origin: {origin}, Dir: {direction}";
    }

    public struct Plane
    {
        Vector3 m_Normal; float m_Distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }
        public Plane(Vector3 a, Vector3 b, Vector3 c) { m_Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a)); m_Distance = -Vector3.Dot(m_Normal, a); }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public void SetNormalAndPosition(Vector3 n, Vector3 p) { m_Normal = n.normalized; m_Distance = -Vector3.Dot(m_Normal, p); }
        public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(normal, p) + distance;
        public bool GetSide(Vector3 p) => GetDistanceToPoint(p) > 0f;
        public Vector3 ClosestPointOnPlane(Vector3 p) => p - normal * GetDistanceToPoint(p);
        public bool Raycast(Ray ray, out float enter)
        {
            var a = Vector3.Dot(ray.direction, normal);
            var num = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(a, 0f)) { enter = 0f; return false; }
            enter = num / a;
            return enter > 0f;
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        /// <summary>
        /// The seed feeds System.Random, so the same seed gives a different sequence from Unity's.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);
        /// <summary>
        /// Write-only in this stub, while Unity's seed can also be read.
        /// </summary>
        public static int seed { set => InitState(value); }
        /// <summary>
        /// Never returns 1 here, since NextDouble stays below 1, while Unity's value can be 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        /// <summary>
        /// max is never returned here, while Unity's float Range includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
        public static Vector3 onUnitSphere
        {
            get
            {
                var z = Range(-1f, 1f); var a = Range(0f, 2f * Mathf.PI); var r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }
        public static Vector2 insideUnitCircle
        {
            get { var a = Range(0f, 2f * Mathf.PI); var r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); }
        }
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
    }
}
