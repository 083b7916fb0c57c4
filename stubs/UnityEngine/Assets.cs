// Stands in for Unity's asset bundles, web requests and small editor/runtime helpers: there is no bundle here, so loads
// answer nothing; WWW reads files and makes real HTTP requests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        public bool isStreamedSceneAssetBundle => false;
        public static AssetBundle LoadFromFile(string path) => null;
        public static AssetBundle LoadFromMemory(byte[] binary) => null;
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest();
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest();
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => new AssetBundle[0];
        public Object LoadAsset(string name) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
        public Object LoadAsset(string name, Type type) => null;
        public AssetBundleRequest LoadAssetAsync(string name) => new AssetBundleRequest();
        public AssetBundleRequest LoadAssetAsync<T>(string name) => new AssetBundleRequest();
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest();
        public Object[] LoadAllAssets() => new Object[0];
        public Object[] LoadAssetWithSubAssets(string name) => new Object[0];
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object => new T[0];
        public Object[] LoadAssetWithSubAssets(string name, Type type) => new Object[0];
        public T[] LoadAllAssets<T>() where T : Object => new T[0];
        public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest();
        public string[] GetAllAssetNames() => new string[0];
        public string[] GetAllScenePaths() => new string[0];
        public bool Contains(string name) => false;
        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle => null;
    }
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset => null;
        public Object[] allAssets => new Object[0];
    }
    public struct Hash128
    {
        public bool isValid => false;
        /// <summary>
        /// Parse ignores its string and isValid is always false, whereas Unity's Hash128 holds the
        /// parsed value and reports whether it is set.
        /// </summary>
        public static Hash128 Parse(string hashString) => default;
        public override string ToString() => "00000000000000000000000000000000";
    }

    // a request runs in the background until isDone: a file URL is read from disk, an http(s) one goes through HttpClient
    // (a POST when there is data); a failure keeps the error it met, an answer other than 2xx its status line
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<(byte[] bytes, string error, Dictionary<string, string> headers)> request;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            request = Task.Run(() => Fetch(url, postData, headers));
        }

        static async Task<(byte[], string, Dictionary<string, string>)> Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var received = new Dictionary<string, string>();
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile) return (await File.ReadAllBytesAsync(uri.LocalPath), null, received);
                using (var message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri))
                {
                    if (postData != null) message.Content = new ByteArrayContent(postData);
                    foreach (var header in headers ?? new Dictionary<string, string>())
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                            message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    using (var response = await client.SendAsync(message))
                    {
                        foreach (var header in response.Headers.Concat(response.Content.Headers))
                            received[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                        var bytes = await response.Content.ReadAsByteArrayAsync();
                        return (bytes, response.IsSuccessStatusCode ? null : $"{(int)response.StatusCode} {response.ReasonPhrase}", received);
                    }
                }
            }
            catch (Exception e)
            {
                return (new byte[0], e.Message, received);
            }
        }

        /// <summary>
        /// No cache is kept and version, hash and crc are ignored, so each call downloads again,
        /// unlike Unity, which reuses a cached bundle.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc = 0) => new WWW(url);
        public static string EscapeURL(string s) => Uri.EscapeDataString(s);
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s);
        public string url { get; }
        public bool isDone => request.IsCompleted;
        /// <summary>
        /// Progress jumps from 0 to 1 on completion, whereas Unity reports the fraction received so
        /// far.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public string error => isDone ? request.Result.error : null;
        public string text => Encoding.UTF8.GetString(bytes);
        public byte[] bytes => isDone ? request.Result.bytes : new byte[0];
        public int bytesDownloaded => bytes.Length;
        /// <summary>
        /// A new blank 2x2 texture is returned without decoding the bytes, whereas Unity loads the
        /// downloaded image into it.
        /// </summary>
        public Texture2D texture => new Texture2D(2, 2);
        public AssetBundle assetBundle => null;
        // the sound is kept as data: a clip named after the file, from what was read
        public AudioClip audioClip => GetAudioClip();
        public AudioClip GetAudioClip() => isDone && error == null ? AudioClip.Create(Path.GetFileNameWithoutExtension(new Uri(url).LocalPath), 0, 1, 44100, false) : null;
        public AudioClip GetAudioClip(bool threeD) => GetAudioClip();
        public AudioClip GetAudioClip(bool threeD, bool stream) => GetAudioClip();
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) => GetAudioClip();
        public Dictionary<string, string> responseHeaders => isDone ? request.Result.headers : new Dictionary<string, string>();
        public void LoadImageIntoTexture(Texture2D texture) { }
        public override bool keepWaiting => !isDone;
        public void Dispose() { }
    }
    public class WWWForm
    {
        readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
        /// <summary>
        /// A repeated field name replaces the earlier value, whereas Unity's form keeps both.
        /// </summary>
        public void AddField(string fieldName, string value) => fields[fieldName] = value;
        public void AddField(string fieldName, int i) => fields[fieldName] = i.ToString();
        /// <summary>
        /// Binary data becomes a Base64 text field and fileName and mimeType are ignored, whereas
        /// Unity sends such a form as multipart data.
        /// </summary>
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) => fields[fieldName] = Convert.ToBase64String(contents);
    }
    // no network: a ping never answers
    public sealed class Ping
    {
        public Ping(string address) { ip = address; }
        public string ip { get; }
        public bool isDone => false;
        public int time => -1;
        public void DestroyPing() { }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        /// <summary>
        /// Never reports a click, whereas Unity's button returns true on the frame it is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
        public static void Box(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }
    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Only fontSize and alignment are copied, whereas Unity copies every setting of the other
        /// style.
        /// </summary>
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
    public class GUIStyleState
    {
        public Color textColor { get; set; }
        public Texture2D background { get; set; }
    }
    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, Used = 12 }
    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }
        public bool shift { get; set; }
        public bool control { get; set; }
        public bool alt { get; set; }
        public bool command { get; set; }
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;
        public void Use() => type = EventType.Used;
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        /// <summary>
        /// Always the full rect, ignoring the sprite's border and atlas placement, whereas Unity
        /// computes the inner UVs from both.
        /// </summary>
        public static Vector4 GetInnerUV(Sprite sprite) => new Vector4(0, 0, 1, 1);
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return new Vector4(0, 0, 1, 1);
            var r = sprite.textureRect; var t = sprite.texture;
            return new Vector4(r.x / t.width, r.y / t.height, r.xMax / t.width, r.yMax / t.height);
        }
        public static Vector4 GetPadding(Sprite sprite) => Vector4.zero;
        public static Vector2 GetMinSize(Sprite sprite) => new Vector2(sprite.border.x + sprite.border.z, sprite.border.y + sprite.border.w);
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static string logFile { get; set; } = "";
        public static bool enableBinaryLog { get; set; }
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetTotalUnusedReservedMemoryLong() => GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong();
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }
    public static class Assert
    {
        public static bool raiseExceptions { get; set; }
        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(userMessage == null ? message : message + "\n" + userMessage);
        }
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value, string message = null) where T : class { if (value != null && !(value is Object o && o == null)) Fail("Value was not Null", message); }
        public static void IsNotNull<T>(T value, string message = null) where T : class { if (value == null || value is Object o && o == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { if (!Equals(expected, actual)) Fail($"Values are not equal. Expected: {expected} == {actual}", message); }
        public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (Equals(expected, actual)) Fail($"Values are equal. Expected: {expected} != {actual}", message); }
    }
}
