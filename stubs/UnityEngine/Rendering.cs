// Stands in for Unity's rendering objects as plain data: meshes, materials, shaders, textures, sprites, renderers, cameras, lights.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Shadowmap, RGB565, ARGB4444, ARGB1555, Default, ARGB2101010, DefaultHDR, ARGBFloat = 11, RFloat = 14, R8 = 16 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public enum SpriteMeshType { FullRect, Tight }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize => new Vector2(1f / Mathf.Max(1, width), 1f / Mathf.Max(1, height));
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; }
        /// <summary>
        /// The mip chain argument is ignored; the texture always has a single level.
        /// </summary>
        public int mipmapCount => 1;
        public static Texture2D whiteTexture => Filled(Color.white);
        public static Texture2D blackTexture => Filled(Color.black);
        static Texture2D Filled(Color c) { var t = new Texture2D(4, 4); t.SetPixels(Enumerable.Repeat(c, 16).ToArray()); return t; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            base.width = width; base.height = height; format = textureFormat;
            pixels = new Color[width * height];
        }
        internal override Object CloneObject()
        {
            var t = (Texture2D)base.CloneObject();
            t.pixels = (Color[])pixels.Clone();
            return t;
        }
        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge, whatever wrapMode says,
        /// whereas Unity clamps or repeats by wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        /// <summary>
        /// Point sampling of the nearest pixel; Unity interpolates between the four neighbouring
        /// pixels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel(Mathf.FloorToInt(u * width), Mathf.FloorToInt(v * height));
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (var j = 0; j < blockHeight; j++) for (var i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels(Color[] colors) { if (colors.Length == pixels.Length) pixels = (Color[])colors.Clone(); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (var j = 0; j < blockHeight; j++) for (var i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels32(Color32[] colors) => SetPixels(colors.Select(c => (Color)c).ToArray());
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors) => SetPixels(x, y, blockWidth, blockHeight, colors.Select(c => (Color)c).ToArray());
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }
        public bool Resize(int w, int h, TextureFormat f, bool hasMipMap) { format = f; return Resize(w, h); }
        /// <summary>
        /// ReadPixels, LoadRawTextureData and Compress leave the pixels as they are, while Unity
        /// reads the active render target, loads the bytes or compresses.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
        // no image codec here: the bytes are kept as they are, and a loaded image keeps the texture's size
        public byte[] EncodeToPNG() => GetPixels32().SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();
        public byte[] EncodeToJPG(int quality = 75) => EncodeToPNG();
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable) => data != null && data.Length > 0;
        public void LoadRawTextureData(byte[] data) { }
        public void Compress(bool highQuality) { }
    }

    /// <summary>
    /// No pixel storage is kept; Create only sets the flag.
    /// </summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public int antiAliasing { get; set; } = 1;
        public bool isCreated { get; private set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public bool Create() => isCreated = true;
        public void Release() => isCreated = false;
        public bool IsCreated() => isCreated;
        public void DiscardContents() { }
        /// <summary>
        /// Every call makes a new texture and ReleaseTemporary does nothing, where Unity pools
        /// temporaries.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1) =>
            new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        /// <summary>
        /// The bounds are centred on the origin whatever the pivot, while Unity offsets them by the
        /// pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        /// <summary>
        /// The uv are always the full unit square rather than the sprite rect's place in the
        /// texture, and the mesh is always this quad, whatever meshType asks.
        /// </summary>
        public Vector2[] uv => new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        public Vector2[] vertices => uv.Select(p => new Vector2((p.x * rect.width - pivot.x) / pixelsPerUnit, (p.y * rect.height - pivot.y) / pixelsPerUnit)).ToArray();
        public ushort[] triangles => new ushort[] { 0, 1, 2, 2, 3, 0 };
        public bool packed => false;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture?.name ?? "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border);
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[][] subMeshes = { new int[0] };
        MeshTopology[] topologies = { MeshTopology.Triangles };
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get => colors.Select(c => (Color32)c).ToArray(); set => colors = value.Select(c => (Color)c).ToArray(); }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector2[] uv4 { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }
        public IndexFormat indexFormat { get; set; }
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        /// <summary>
        /// Always readable; UploadMeshData does not change this.
        /// </summary>
        public bool isReadable => true;

        public Mesh() { name = ""; }
        internal override Object CloneObject()
        {
            var m = (Mesh)base.CloneObject();
            m.verts = (Vector3[])verts.Clone();
            m.subMeshes = subMeshes.Select(s => (int[])s.Clone()).ToArray();
            m.topologies = (MeshTopology[])topologies.Clone();
            return m;
        }
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public int vertexCount => verts.Length;
        public int subMeshCount
        {
            get => subMeshes.Length;
            set
            {
                Array.Resize(ref subMeshes, value); Array.Resize(ref topologies, value);
                for (var i = 0; i < value; i++) subMeshes[i] = subMeshes[i] ?? new int[0];
            }
        }
        public int[] triangles
        {
            get => subMeshes.SelectMany(s => s).ToArray();
            // The bounds are not recalculated and the indices are not checked against the vertex
            // count, both of which Unity does when triangles are set.
            set { subMeshes = new[] { (int[])value.Clone() }; topologies = new[] { MeshTopology.Triangles }; }
        }
        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public MeshTopology GetTopology(int submesh) => topologies[submesh];
        public void SetTriangles(int[] tris, int submesh) => SetIndices(tris, MeshTopology.Triangles, submesh);
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds) => SetTriangles(tris, submesh);
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds) => SetTriangles(tris.ToArray(), submesh);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subMeshes[submesh] = (int[])indices.Clone(); topologies[submesh] = topology;
        }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) => SetIndices(indices, topology, submesh);
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        public void SetColors(List<Color> v) => colors = v.ToArray();
        public void SetColors(List<Color32> v) => colors32 = v.ToArray();
        public void SetUVs(int channel, List<Vector2> v)
        {
            if (channel == 0) uv = v.ToArray(); else if (channel == 1) uv2 = v.ToArray(); else if (channel == 2) uv3 = v.ToArray(); else uv4 = v.ToArray();
        }
        public void SetTangents(List<Vector4> v) => tangents = v.ToArray();
        public void GetVertices(List<Vector3> v) { v.Clear(); v.AddRange(verts); }
        public void GetColors(List<Color> v) { v.Clear(); v.AddRange(colors); }
        public void GetUVs(int channel, List<Vector2> v) { v.Clear(); v.AddRange(channel == 0 ? uv : channel == 1 ? uv2 : channel == 2 ? uv3 : uv4); }
        public void GetTriangles(List<int> t, int submesh) { t.Clear(); t.AddRange(subMeshes[submesh]); }
        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored; boneWeights, bindposes and indexFormat are kept.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0]; subMeshes = new[] { new int[0] }; topologies = new[] { MeshTopology.Triangles };
            normals = new Vector3[0]; tangents = new Vector4[0]; colors = new Color[0];
            uv = new Vector2[0]; uv2 = new Vector2[0]; uv3 = new Vector2[0]; uv4 = new Vector2[0]; bounds = default;
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (var s = 0; s < subMeshes.Length; s++)
            {
                if (topologies[s] != MeshTopology.Triangles) continue;
                var t = subMeshes[s];
                for (var i = 0; i + 2 < t.Length; i += 3)
                {
                    var f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
        /// <summary>
        /// Tangents come out as zero vectors, while Unity computes them from normals and uv.
        /// </summary>
        public void RecalculateTangents() => tangents = new Vector4[verts.Length];
        public void MarkDynamic() { }
        public void ClearBlendShapes() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }
        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);
        /// <summary>
        /// Only positions, normals, colors and the first uv channel are combined; uv2 to uv4,
        /// tangents and bone data, which Unity carries over, are dropped.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices = true)
        {
            var v = new List<Vector3>(); var c = new List<Color>(); var u = new List<Vector2>(); var nm = new List<Vector3>();
            var subs = new List<int[]>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                var offset = v.Count;
                v.AddRange(ci.mesh.verts.Select(p => useMatrices ? ci.transform.MultiplyPoint3x4(p) : p));
                nm.AddRange(ci.mesh.normals.Select(p => useMatrices ? ci.transform.MultiplyVector(p).normalized : p));
                c.AddRange(ci.mesh.colors); u.AddRange(ci.mesh.uv);
                subs.Add(ci.mesh.subMeshes[Mathf.Min(ci.subMeshIndex, ci.mesh.subMeshes.Length - 1)].Select(i => i + offset).ToArray());
            }
            verts = v.ToArray(); normals = nm.ToArray(); colors = c.ToArray(); uv = u.ToArray();
            subMeshes = mergeSubMeshes ? new[] { subs.SelectMany(s => s).ToArray() } : subs.ToArray();
            topologies = subMeshes.Select(_ => MeshTopology.Triangles).ToArray();
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }
    public struct BoneWeight
    {
        public float weight0, weight1, weight2, weight3;
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
    }

    // values and keywords kept by name; Shader.PropertyToID numbers the names
    public class Material : Object
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();
        HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        /// <summary>
        /// Fixed at 2000 rather than taken from the shader.
        /// </summary>
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// mainTextureOffset and mainTextureScale are stored apart from the "_MainTex" values that
        /// GetTextureOffset and GetTextureScale read, while Unity treats them as one.
        /// </summary>
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public bool enableInstancing { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        public int passCount => 1;

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            values = new Dictionary<int, object>(source.values); keywords = new HashSet<string>(source.keywords);
            mainTextureOffset = source.mainTextureOffset; mainTextureScale = source.mainTextureScale;
        }
        public Material(string contents) { shader = new Shader { name = contents }; }
        internal override Object CloneObject()
        {
            var m = (Material)base.CloneObject();
            m.values = new Dictionary<int, object>(values); m.keywords = new HashSet<string>(keywords);
            return m;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public string[] shaderKeywords { get => keywords.ToArray(); set => keywords = new HashSet<string>(value ?? new string[0]); }
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        /// <summary>
        /// True only when a value was set on this material; Unity asks whether the shader declares
        /// the property.
        /// </summary>
        public bool HasProperty(string name) => values.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int id) => values.ContainsKey(id);
        public void CopyPropertiesFromMaterial(Material m) { values = new Dictionary<int, object>(m.values); keywords = new HashSet<string>(m.keywords); }
        // colours, vectors and floats set on both materials are blended; the rest is taken from the start material
        public void Lerp(Material start, Material end, float t)
        {
            foreach (var pair in start.values)
            {
                end.values.TryGetValue(pair.Key, out var to);
                if (pair.Value is Color c0 && to is Color c1) values[pair.Key] = Color.Lerp(c0, c1, t);
                else if (pair.Value is Vector4 v0 && to is Vector4 v1) values[pair.Key] = Vector4.Lerp(v0, v1, t);
                else if (pair.Value is float f0 && to is float f1) values[pair.Key] = Mathf.Lerp(f0, f1, t);
                else values[pair.Key] = pair.Value;
            }
        }
        /// <summary>
        /// SetPass does nothing, and passCount is always 1.
        /// </summary>
        public void SetPass(int pass) { }

        T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => values[id] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => values.TryGetValue(id, out var v) ? v is Color c ? c : v is Vector4 w ? (Color)w : default : default;
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(int id, Vector4 value) => values[id] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => values.TryGetValue(id, out var v) ? v is Vector4 w ? w : v is Color c ? (Vector4)c : default : default;
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => values[id] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => values.TryGetValue(id, out var v) ? v is float f ? f : v is int i ? i : 0f : 0f;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int id, int value) => SetFloat(id, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int id) => (int)GetFloat(id);
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => values[id] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);
        public Texture GetTexture(int id) => Get<Texture>(id, null);
        public void SetMatrix(string name, Matrix4x4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int id, Matrix4x4 value) => values[id] = value;
        public Matrix4x4 GetMatrix(string name) => Get(Shader.PropertyToID(name), Matrix4x4.identity);
        public Matrix4x4 GetMatrix(int id) => Get(id, Matrix4x4.identity);
        public void SetFloatArray(string name, float[] value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloatArray(int id, float[] value) => values[id] = value;
        public void SetVectorArray(string name, Vector4[] value) => values[Shader.PropertyToID(name)] = value;
        public void SetVectorArray(int id, Vector4[] value) => values[id] = value;
        public void SetColorArray(string name, Color[] value) => values[Shader.PropertyToID(name)] = value;
        public void SetTextureOffset(string name, Vector2 value) => values[Shader.PropertyToID(name + "_ST_offset")] = value;
        public void SetTextureScale(string name, Vector2 value) => values[Shader.PropertyToID(name + "_ST_scale")] = value;
        public Vector2 GetTextureOffset(string name) => Get(Shader.PropertyToID(name + "_ST_offset"), Vector2.zero);
        public Vector2 GetTextureScale(string name) => Get(Shader.PropertyToID(name + "_ST_scale"), Vector2.one);
        public void SetBuffer(string name, ComputeBuffer value) => values[Shader.PropertyToID(name)] = value;
        public void SetBuffer(int id, ComputeBuffer value) => values[id] = value;
    }

    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4 }

    public class MaterialPropertyBlock
    {
        readonly Material values = new Material((Shader)null);
        public bool isEmpty => values.values.Count == 0;
        public void Clear() => values.values.Clear();
        public void SetColor(string name, Color value) => values.SetColor(name, value);
        public void SetColor(int id, Color value) => values.SetColor(id, value);
        public Color GetColor(int id) => values.GetColor(id);
        public void SetFloat(string name, float value) => values.SetFloat(name, value);
        public void SetFloat(int id, float value) => values.SetFloat(id, value);
        public float GetFloat(int id) => values.GetFloat(id);
        public void SetVector(string name, Vector4 value) => values.SetVector(name, value);
        public void SetVector(int id, Vector4 value) => values.SetVector(id, value);
        public Vector4 GetVector(int id) => values.GetVector(id);
        public void SetTexture(string name, Texture value) => values.SetTexture(name, value);
        public void SetTexture(int id, Texture value) => values.SetTexture(id, value);
    }

    // shaders are named only; global values are kept in a table that the getters read
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Material globals = new Material((Shader)null);
        static readonly HashSet<string> globalKeywords = new HashSet<string>();
        public int maximumLOD { get; set; }
        public static int globalMaximumLOD { get; set; }
        /// <summary>
        /// Every shader reports that it is supported.
        /// </summary>
        public bool isSupported => true;
        public int renderQueue => 2000;

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        /// <summary>
        /// Never gives null: an unknown name makes a new shader, while Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static void WarmupAllShaders() { }
        public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => globalKeywords.Contains(keyword);
        public static void SetGlobalFloat(string name, float value) => globals.SetFloat(name, value);
        public static void SetGlobalFloat(int id, float value) => globals.SetFloat(id, value);
        public static void SetGlobalInt(string name, int value) => globals.SetInt(name, value);
        public static void SetGlobalInt(int id, int value) => globals.SetInt(id, value);
        public static void SetGlobalVector(string name, Vector4 value) => globals.SetVector(name, value);
        public static void SetGlobalVector(int id, Vector4 value) => globals.SetVector(id, value);
        public static void SetGlobalColor(string name, Color value) => globals.SetColor(name, value);
        public static void SetGlobalColor(int id, Color value) => globals.SetColor(id, value);
        public static void SetGlobalTexture(string name, Texture value) => globals.SetTexture(name, value);
        public static void SetGlobalTexture(int id, Texture value) => globals.SetTexture(id, value);
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals.SetMatrix(name, value);
        public static void SetGlobalMatrix(int id, Matrix4x4 value) => globals.SetMatrix(id, value);
        public static void SetGlobalFloatArray(string name, float[] value) => globals.SetFloatArray(name, value);
        public static void SetGlobalFloatArray(int id, float[] value) => globals.SetFloatArray(id, value);
        public static void SetGlobalVectorArray(string name, Vector4[] value) => globals.SetVectorArray(name, value);
        public static void SetGlobalVectorArray(int id, Vector4[] value) => globals.SetVectorArray(id, value);
        public static void SetGlobalBuffer(string name, ComputeBuffer value) => globals.SetBuffer(name, value);
        public static void SetGlobalBuffer(int id, ComputeBuffer value) => globals.SetBuffer(id, value);
        public static float GetGlobalFloat(string name) => globals.GetFloat(name);
        public static float GetGlobalFloat(int id) => globals.GetFloat(id);
        public static int GetGlobalInt(string name) => globals.GetInt(name);
        public static int GetGlobalInt(int id) => globals.GetInt(id);
        public static Vector4 GetGlobalVector(string name) => globals.GetVector(name);
        public static Vector4 GetGlobalVector(int id) => globals.GetVector(id);
        public static Color GetGlobalColor(string name) => globals.GetColor(name);
        public static Color GetGlobalColor(int id) => globals.GetColor(id);
        public static Texture GetGlobalTexture(string name) => globals.GetTexture(name);
        public static Texture GetGlobalTexture(int id) => globals.GetTexture(id);
        public static Matrix4x4 GetGlobalMatrix(string name) => globals.GetMatrix(name);
        public static Matrix4x4 GetGlobalMatrix(int id) => globals.GetMatrix(id);
    }

    public sealed class ShaderVariantCollection : Object
    {
        public struct ShaderVariant
        {
            public Shader shader;
            public PassType passType;
            public string[] keywords;
            public ShaderVariant(Shader shader, PassType passType, params string[] keywords)
            { this.shader = shader; this.passType = passType; this.keywords = keywords; }
        }
        readonly List<ShaderVariant> variants = new List<ShaderVariant>();
        public bool isWarmedUp { get; private set; }
        public int shaderCount => variants.Select(v => v.shader).Distinct().Count();
        public int variantCount => variants.Count;
        public bool Add(ShaderVariant variant)
        {
            if (Contains(variant)) return false;
            variants.Add(variant); isWarmedUp = false;
            return true;
        }
        public bool Remove(ShaderVariant variant) => variants.RemoveAll(v => Same(v, variant)) > 0;
        public bool Contains(ShaderVariant variant) => variants.Any(v => Same(v, variant));
        static bool Same(ShaderVariant a, ShaderVariant b) =>
            a.shader == b.shader && a.passType == b.passType && (a.keywords ?? new string[0]).SequenceEqual(b.keywords ?? new string[0]);
        public void Clear() { variants.Clear(); isWarmedUp = false; }
        /// <summary>
        /// WarmUp only sets the flag; no shader is compiled.
        /// </summary>
        public void WarmUp() => isWarmedUp = true;
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }
        public string text => System.Text.Encoding.UTF8.GetString(data);
        public byte[] bytes => (byte[])data.Clone();
        public override string ToString() => text;
    }

    public sealed class ComputeBuffer : IDisposable
    {
        Array data;
        public int count { get; }
        public int stride { get; }
        public ComputeBuffer(int count, int stride) { this.count = count; this.stride = stride; }
        public void SetData(Array data) => this.data = (Array)data.Clone();
        public void GetData(Array target) { if (data != null) Array.Copy(data, target, Math.Min(data.Length, target.Length)); }
        public void Release() => data = null;
        public void Dispose() => Release();
        /// <summary>
        /// Stays true after Release, while Unity's IsValid turns false.
        /// </summary>
        public bool IsValid() => true;
    }

    public class Renderer : Component
    {
        Material[] materials_ = new Material[0];
        bool instanced;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Enabled and active in the hierarchy; no camera is consulted, unlike Unity, where this
        /// means seen by some camera.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int lightmapIndex { get; set; } = -1;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; }
        /// <summary>
        /// A zero-size box at the transform position in the base class.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Material sharedMaterial { get => materials_.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])materials_.Clone(); set { materials_ = (Material[])value.Clone(); instanced = false; } }
        // reading material gives this renderer its own copies, as Unity does
        public Material material
        {
            get { Own(); return materials_.FirstOrDefault(); }
            set => sharedMaterial = value;
        }
        public Material[] materials { get { Own(); return (Material[])materials_.Clone(); } set => sharedMaterials = value; }
        void Own()
        {
            if (instanced) return;
            instanced = true;
            materials_ = materials_.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
        }
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public void SetPropertyBlock(MaterialPropertyBlock properties) => blockSet = properties;
        /// <summary>
        /// dest is left unchanged, and the block passed to SetPropertyBlock is stored but never
        /// read, while Unity copies the renderer's block into dest.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
        MaterialPropertyBlock blockSet;
    }
    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return base.bounds;
                var b = mesh.bounds;
                var r = new Bounds(transform.TransformPoint(b.center), Vector3.zero);
                for (var i = 0; i < 8; i++)
                    r.Encapsulate(transform.TransformPoint(b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return r;
            }
        }
    }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public Bounds localBounds { get; set; }
        /// <summary>
        /// Copies the bind-pose vertices; the bones are not applied as Unity's skinning would apply
        /// them.
        /// </summary>
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) mesh.vertices = sharedMesh.vertices; }
    }
    public sealed class MeshFilter : Component
    {
        Mesh shared;
        public Mesh sharedMesh { get => shared; set => shared = value; }
        public Mesh mesh
        {
            // Hands back the shared mesh itself, so edits reach every filter using it, while
            // Unity's first read duplicates an assigned mesh.
            get { if (shared == null) shared = new Mesh(); return shared; }
            set => shared = value;
        }
    }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteMaskInteraction maskInteraction { get; set; }
    }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        public float minVertexDistance { get; set; } = 0.1f;
        /// <summary>
        /// The trail records no points, and Clear does nothing.
        /// </summary>
        public int positionCount => 0;
        public void Clear() { }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = Color.gray;
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
    }

    // nothing is drawn: Blit copies the source texture's pixels where both are Texture2D, else does nothing
    public static class Graphics
    {
        /// <summary>
        /// Blit and the Draw calls leave every target untouched.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void Blit(Texture source, Material mat, int pass = -1) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat = null) { }
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void ClearRandomWriteTargets() { }
        public static void CopyTexture(Texture src, Texture dst)
        {
            // Only two Texture2D of the same size are copied; other pairs are left as they were,
            // where Unity copies between matching textures of any kind.
            if (src is Texture2D s && dst is Texture2D d && s.width == d.width && s.height == d.height) d.SetPixels(s.GetPixels());
        }
    }

    public static class GL
    {
        /// <summary>
        /// Every GL call does nothing here.
        /// </summary>
        public const int TRIANGLES = 4, QUADS = 7, LINES = 1;
        public static bool sRGBWrite { get; set; }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void Color(Color c) { }
        public static void MultiTexCoord2(int unit, float x, float y) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
        public static void InvalidateState() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume = 2, CustomProvided = 4 }
    public enum IndexFormat { UInt16, UInt32 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum OpaqueSortMode { Default, FrontToBack, NoDistanceSort }
    public enum PassType { Normal = 0, Vertex = 1, VertexLM = 2, ForwardBase = 4, ForwardAdd = 5, ShadowCaster = 8, Deferred = 10, Meta = 11, MotionVectors = 12 }
}
