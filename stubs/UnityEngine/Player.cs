// Stands in for Unity's player services (UnityEngine.Time, Debug, Application, Screen, SystemInfo, PlayerPrefs, Resources).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
        Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
        Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double skipped, lastReal;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity smooths this over recent frames; here it is simply the last frame's deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        /// <summary>
        /// Unity restarts this count when a scene loads; here it always equals time.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        /// <summary>
        /// Unity gives the time of the last fixed step here; this stub returns time.
        /// </summary>
        public static float fixedTime => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        // real time; a frame step longer than the real time passed moves it on by the step
        public static float realtimeSinceStartup => (float)(clock.Elapsed.TotalSeconds + skipped);

        internal static void Advance(float dt)
        {
            var real = clock.Elapsed.TotalSeconds + skipped;
            if (real - lastReal < dt) skipped += dt - (real - lastReal);
            lastReal = clock.Elapsed.TotalSeconds + skipped;
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // maximumDeltaTime is never applied, so a long step goes into deltaTime whole, while
            // Unity caps deltaTime at it.
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; } = true;
        public static bool developerConsoleVisible { get; set; }
        public static ILogger unityLogger { get; } = new Logger();

        /// <summary>
        /// These write straight through Write and ignore unityLogger.logEnabled, which in Unity
        /// also silences Debug.Log; the context object is dropped.
        /// </summary>
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void LogAssertion(object message) => Write(LogType.Assert, message);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// The Draw calls and Break do nothing here, where Unity draws in the scene view and pauses
        /// the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }

        static void Write(LogType type, object message)
        {
            var text = message is Exception e ? e.ToString() : message?.ToString() ?? "Null";
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.Report(text, message is Exception ex ? ex.StackTrace ?? "" : "", type);
        }
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        void Log(LogType logType, object message);
    }
    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public void Log(LogType logType, object message)
        {
            if (!logEnabled) return;
            // Exception and Assert types end up logged as Error here, whereas Unity's Logger keeps
            // the type it is given.
            if (logType == LogType.Log) Debug.Log(message);
            else if (logType == LogType.Warning) Debug.LogWarning(message);
            else Debug.LogError(message);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        /// <summary>
        /// lowMemory is never raised in this stub.
        /// </summary>
        public static event LowMemoryCallback lowMemory;
        public static event Action quitting;
        internal static void Report(string text, string stack, LogType type)
        {
            logMessageReceived?.Invoke(text, stack, type);
            logMessageReceivedThreaded?.Invoke(text, stack, type);
        }

        public static RuntimePlatform platform { get; set; } =
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; } = true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; }
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "";
        public static string identifier { get; set; } = "com.game";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "standin";
        public static string absoluteURL { get; set; } = "";
        public static string dataPath { get; set; } = AppContext.BaseDirectory;
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), productName);
        public static string temporaryCachePath { get; set; } = Path.GetTempPath();
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = Language(CultureInfo.CurrentUICulture);
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly List<string> ExternalCalls = new List<string>();
        public static bool quitRequested { get; private set; }

        /// <summary>
        /// The link is only recorded in OpenedUrls; no browser is opened, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) => OpenedUrls.Add(url);
        // a browser page's script function: there is no page here, the call is kept
        public static void ExternalCall(string functionName, params object[] args) => ExternalCalls.Add(functionName);
        public static void ExternalEval(string script) => ExternalCalls.Add(script);
        // the player ends the run at the end of the frame (FrameLoop.Quit)
        public static void Quit() => quitRequested = true;
        internal static void Quitting() => quitting?.Invoke();
        /// <summary>
        /// The exit code is dropped here, while Unity hands it to the process.
        /// </summary>
        public static void Quit(int exitCode) => Quit();

        /// <summary>
        /// Only these twelve languages are recognised; every other culture, including ones the enum
        /// names such as Dutch, gives English, while Unity reports them.
        /// </summary>
        static SystemLanguage Language(CultureInfo c)
        {
            switch (c.TwoLetterISOLanguageName)
            {
                case "ru": return SystemLanguage.Russian;
                case "de": return SystemLanguage.German;
                case "fr": return SystemLanguage.French;
                case "es": return SystemLanguage.Spanish;
                case "it": return SystemLanguage.Italian;
                case "pt": return SystemLanguage.Portuguese;
                case "uk": return SystemLanguage.Ukrainian;
                case "ja": return SystemLanguage.Japanese;
                case "ko": return SystemLanguage.Korean;
                case "zh": return SystemLanguage.Chinese;
                case "tr": return SystemLanguage.Turkish;
                case "pl": return SystemLanguage.Polish;
                default: return SystemLanguage.English;
            }
        }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        /// <summary>
        /// The safe area is always the whole screen, the refresh rate is fixed at 60, and the
        /// current resolution is the only one listed.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        /// <summary>
        /// The refresh rate argument is ignored.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) => SetResolution(w, h, full);
    }

    public static class SystemInfo
    {
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// Fixed answers: no graphics memory, always a Desktop device, the machine name as unique
        /// identifier, and every format supported.
        /// </summary>
        public static int graphicsMemorySize => 0;
        public static string deviceModel => Environment.MachineName;
        public static string deviceName => Environment.MachineName;
        public static string deviceUniqueIdentifier => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static string graphicsDeviceName => "none";
        public static string graphicsDeviceVendor => "none";
        public static string graphicsDeviceVersion => "none";
        public static int graphicsShaderLevel => 0;
        public static int maxTextureSize => 8192;
        public static bool supportsImageEffects => true;
        public static bool supportsRenderTextures => true;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
        public static bool SupportsTextureFormat(TextureFormat format) => true;
    }

    // kept in a text file in the user's folder, one "type key value" line a key
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    var key = Uri.UnescapeDataString(parts[1]); var v = Uri.UnescapeDataString(parts[2]);
                    values[key] = parts[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                        : parts[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();
        /// <summary>
        /// Save is the only write to disk; Unity also writes the prefs when the application quits,
        /// and this stub does not.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var lines = new List<string>();
            foreach (var pair in Values)
            {
                var type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                var text = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                lines.Add($"{type}\t{Uri.EscapeDataString(pair.Key)}\t{Uri.EscapeDataString(text)}");
            }
            File.WriteAllLines(FilePath, lines);
        }
        // the run's values go with the run: the next start reads what was saved
        internal static void Unload() => values = null;
    }

    // Load answers what something registered under the path, else a text file shipped in the Resources folder beside the
    // program (path.txt, .json or .bytes) as a TextAsset, else null
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static string Folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static void Register(string path, Object asset) => assets[path] = asset;
        public static Object Load(string path)
        {
            if (assets.TryGetValue(path, out var a)) return a;
            foreach (var ext in new[] { ".txt", ".json", ".bytes" })
            {
                var file = Path.Combine(Folder, path + ext);
                if (File.Exists(file)) return assets[path] = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object Load(string path, Type type) => type.IsInstanceOfType(Load(path)) ? Load(path) : null;
        /// <summary>
        /// LoadAll looks only at registered or earlier loaded assets, never at the Resources
        /// folder's files, unlike Unity.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            foreach (var pair in assets)
                if ((pair.Key == path || pair.Key.StartsWith(path.TrimEnd('/') + "/")) && pair.Value is T t) found.Add(t);
            return found.ToArray();
        }
        /// <summary>
        /// The request is complete at once, because Load runs during the call.
        /// </summary>
        public static ResourceRequest LoadAsync(string path) => new ResourceRequest { asset = Load(path) };
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest { asset = Load<T>(path) };
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { asset = Load(path, type) };
        /// <summary>
        /// UnloadAsset does nothing here, and UnloadUnusedAssets frees nothing.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Handheld
    {
        /// <summary>
        /// Vibration and activity indicator calls do nothing here.
        /// </summary>
        public static void Vibrate() { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
        public static void SetActivityIndicatorStyle(int style) { }
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
    }
    public enum AndroidActivityIndicatorStyle { DontShow = -1, Large, Inversed, Small, InversedSmall }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain string, not the system clipboard that Unity reads and writes.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>
        /// Only the built-in layer names are known, so any project layer gives -1 from NameToLayer
        /// and is left out of GetMask.
        /// </summary>
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) => names.IndexOf(layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Count ? names[layer] : "";
        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
