// Stands in for Unity's camera, audio, animation, particle and physics components as plain data (nothing is drawn, heard or simulated).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        public Camera() { cameras.Add(this); }
        static IEnumerable<Camera> Live => cameras.Where(c => c && c.isActiveAndEnabled);
        /// <summary>
        /// With no enabled camera tagged MainCamera this falls back to the first live camera, where
        /// Unity returns null.
        /// </summary>
        public static Camera main => Live.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? Live.FirstOrDefault();
        /// <summary>
        /// current is always main here, while Unity gives the camera being rendered and null
        /// outside rendering.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras => Live.ToArray();
        public static int allCamerasCount => Live.Count();

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public bool useOcclusionCulling { get; set; }
        public bool forceIntoRenderTexture { get; set; }
        public OpaqueSortMode opaqueSortMode { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }
        public Rect pixelRect => new Rect(rect.x * ScreenWidth, rect.y * ScreenHeight, rect.width * ScreenWidth, rect.height * ScreenHeight);
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect { get => aspectSet ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); set => aspectSet = value; }
        float? aspectSet;
        int ScreenWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int ScreenHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public void ResetAspect() => aspectSet = null;
        // runs the image effects on the camera's object (OnRenderImage), each handing its output to the next
        public void Render()
        {
            // No scene is drawn: the first effect gets a new, never-drawn texture as its source,
            // where Unity first renders the camera's view into it.
            var effects = GetComponents<MonoBehaviour>().Where(b => b.isActiveAndEnabled && FrameLoop.FindMethod(b.GetType(), "OnRenderImage", 2) != null).ToArray();
            var source = effects.Length > 0 ? new RenderTexture(pixelWidth, pixelHeight, 24) : null;
            for (var i = 0; i < effects.Length; i++)
            {
                var dest = i == effects.Length - 1 ? targetTexture : new RenderTexture(pixelWidth, pixelHeight, 0);
                try { FrameLoop.FindMethod(effects[i].GetType(), "OnRenderImage", 2).Invoke(effects[i], new object[] { source, dest }); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
                source = dest;
            }
        }
        /// <summary>
        /// Replacement-shader rendering does nothing here, unlike Unity, which renders with or
        /// keeps the given shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { }
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }

        // camera looks along its +z; view space as Unity's: right-handed with -z forward
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        public Matrix4x4 projectionMatrix
        {
            get => projectionSet ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => projectionSet = value;
        }
        Matrix4x4? projectionSet;
        public void ResetProjectionMatrix() => projectionSet = null;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var view = worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            var w = clip.w == 0f ? 1f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(pixelRect.x + p.x * pixelWidth, pixelRect.y + p.y * pixelHeight, p.z);
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3((p.x - pixelRect.x) / pixelWidth, (p.y - pixelRect.y) / pixelHeight, p.z);
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            var ndc = new Vector4(p.x * 2f - 1f, p.y * 2f - 1f, 0f, 1f);
            var near = inv * new Vector4(ndc.x, ndc.y, -1f, 1f);
            var far = inv * new Vector4(ndc.x, ndc.y, 1f, 1f);
            var a = (Vector3)near / near.w; var b = (Vector3)far / far.w;
            var dir = (b - a).normalized;
            // the point at distance p.z in front of the camera, along its view axis
            var along = Vector3.Dot(dir, transform.forward);
            var nearDepth = Vector3.Dot(a - transform.position, transform.forward);
            return a + dir * ((p.z - nearDepth) / (along == 0f ? 1f : along));
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
        public Ray ViewportPointToRay(Vector3 p)
        {
            var a = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            var b = ViewportToWorldPoint(new Vector3(p.x, p.y, farClipPlane));
            return new Ray(a, b - a);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
    }
    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public bool preloadAudioData => true;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        /// <summary>
        /// Loading always reports success and loadState is fixed at Loaded, unlike Unity, where
        /// these follow the clip's actual loading.
        /// </summary>
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    // play state only: a clip plays from Play until its length has passed (or Stop), unless it loops
    public sealed class AudioSource : Behaviour
    {
        float startedAt = float.NegativeInfinity;
        bool paused;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public bool ignoreListenerPause { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public bool bypassEffects { get; set; }
        public float time { get => isPlaying || paused ? Mathf.Min(Time.time - startedAt, clip?.length ?? 0f) : 0f; set => startedAt = Time.time - value; }
        public bool isPlaying => !paused && !float.IsNegativeInfinity(startedAt) && (loop || clip == null || Time.time - startedAt < clip.length || clip.length == 0f && Time.time == startedAt);
        public readonly List<AudioClip> PlayedOneShots = new List<AudioClip>();
        public void Play() { startedAt = Time.time; paused = false; }
        /// <summary>
        /// The delay is ignored and playback starts at once, where Unity waits that many samples.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { startedAt = Time.time + delay; paused = false; }
        /// <summary>
        /// The scheduled time is ignored and playback starts at once, where Unity starts at that
        /// DSP time.
        /// </summary>
        public void PlayScheduled(double time) => Play();
        /// <summary>
        /// Nothing plays: the clip is only appended to PlayedOneShots, a list Unity's AudioSource
        /// does not have.
        /// </summary>
        public void PlayOneShot(AudioClip c) => PlayedOneShots.Add(c);
        public void PlayOneShot(AudioClip c, float volumeScale) => PlayedOneShots.Add(c);
        public void Stop() { startedAt = float.NegativeInfinity; paused = false; }
        public void Pause() { if (isPlaying) paused = true; }
        public void UnPause() => paused = false;
        /// <summary>
        /// Empty here, while Unity plays the clip from a temporary object at the position.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume = 1f) { }
    }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop;
    }
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float norm;
        public int fullPathHash => hash;
        public int shortNameHash => hash;
        public int nameHash => hash;
        public float normalizedTime => norm;
        public float length => 0f;
        public float speed => 1f;
        public bool loop => false;
        public bool IsName(string name) => Animator.StringToHash(name) == hash;
        public bool IsTag(string tag) => false;
    }

    // parameters and state names kept; nothing animates
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> paramValues = new Dictionary<int, object>();
        readonly Dictionary<int, int> states = new Dictionary<int, int>();
        readonly Dictionary<int, float> stateTimes = new Dictionary<int, float>();
        public static int StringToHash(string name) { unchecked { var h = 17; foreach (var c in name) h = h * 31 + c; return h; } }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isInitialized => true;
        public bool hasBoundPlayables => runtimeAnimatorController != null;
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool fireEvents { get; set; } = true;
        public Vector3 rootPosition { get => transform.position; set => transform.position = value; }
        public Quaternion rootRotation { get => transform.rotation; set => transform.rotation = value; }
        public AnimatorControllerParameter[] parameters => paramNames.Select(n => new AnimatorControllerParameter { name = n }).ToArray();
        readonly HashSet<string> paramNames = new HashSet<string>();
        int Name(string name) { paramNames.Add(name); return StringToHash(name); }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            (runtimeAnimatorController?.animationClips ?? new AnimationClip[0]).Where(c => StringToHash(c.name) == GetCurrentAnimatorStateInfo(layerIndex).fullPathHash)
            .Select(c => new AnimatorClipInfo { clip = c, weight = 1f }).ToArray();
        public int layerCount => 1;
        public void SetBool(string name, bool value) => paramValues[Name(name)] = value;
        public void SetBool(int id, bool value) => paramValues[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => paramValues.TryGetValue(id, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => paramValues[Name(name)] = value;
        public void SetInteger(int id, int value) => paramValues[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => paramValues.TryGetValue(id, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => paramValues[Name(name)] = value;
        public void SetFloat(int id, float value) => paramValues[id] = value;
        /// <summary>
        /// Damping is ignored and the value is set at once, where Unity moves towards it over
        /// dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => paramValues.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetTrigger(string name) => paramValues[Name(name)] = true;
        public void SetTrigger(int id) => paramValues[id] = true;
        public void ResetTrigger(string name) => paramValues.Remove(StringToHash(name));
        public void ResetTrigger(int id) => paramValues.Remove(id);
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            states[Math.Max(layer, 0)] = stateNameHash;
            stateTimes[Math.Max(layer, 0)] = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }
        /// <summary>
        /// fixedTime is ignored and the state starts at normalized time 0, where Unity starts it
        /// that many seconds in.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) => Play(stateName, layer, 0f);
        /// <summary>
        /// Cross-fades switch state at once with no transition, so IsInTransition stays false.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateName, layer, normalizedTime);
        public void CrossFade(int stateHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateHash, layer, normalizedTime);
        public void CrossFadeInFixedTime(string stateName, float transitionDuration, int layer = -1, float fixedTime = 0f) => Play(stateName, layer, 0f);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            hash = states.TryGetValue(layerIndex, out var h) ? h : 0,
            norm = stateTimes.TryGetValue(layerIndex, out var t) ? t : 0f
        };
        /// <summary>
        /// GetNextAnimatorStateInfo, IsInTransition and HasState give fixed answers here, while
        /// Unity reports the actual transition and whether the state exists.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
        public bool HasState(int layerIndex, int stateID) => true;
        /// <summary>
        /// Update does nothing here, so no state advances and normalizedTime stays where Play left
        /// it.
        /// </summary>
        public void Update(float deltaTime) { }
        public void Rebind() { paramValues.Clear(); states.Clear(); }
        public void StopPlayback() { }
        public void StartPlayback() { }
        public void SetLayerWeight(int layerIndex, float weight) { }
        public float GetLayerWeight(int layerIndex) => 1f;
        /// <summary>
        /// Always 0 here, where Unity returns -1 for a layer name it does not know.
        /// </summary>
        public int GetLayerIndex(string layerName) => 0;
    }
    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; set; }
        public float weight { get; set; }
    }
    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash => Animator.StringToHash(name ?? "");
    }

    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => clip?.length ?? 0f;
    }
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> clips = new Dictionary<string, AnimationState>();
        string playing;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => playing != null;
        public AnimationState this[string name] => clips.TryGetValue(name, out var s) ? s : null;
        public void AddClip(AnimationClip c, string name) => clips[name] = new AnimationState { name = name, clip = c };
        public void RemoveClip(string name) => clips.Remove(name);
        public int GetClipCount() => clips.Count;
        public bool Play() => Play(clip?.name ?? clips.Keys.FirstOrDefault());
        public bool Play(string animation) { if (animation == null) return false; playing = animation; return true; }
        public bool Play(string animation, PlayMode mode) => Play(animation);
        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);
        /// <summary>
        /// Plays the clip at once instead of queueing it after the current one as Unity does.
        /// </summary>
        public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }
        public bool IsPlaying(string name) => playing == name;
        public void Stop() => playing = null;
        public void Stop(string name) { if (playing == name) playing = null; }
        /// <summary>
        /// Rewind and Sample are empty here, unlike Unity, which resets and applies the clips'
        /// times.
        /// </summary>
        public void Rewind() { }
        public void Sample() { }
        public IEnumerator GetEnumerator() => clips.Values.GetEnumerator();
    }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; constant = max; }
            /// <summary>
            /// In curve modes Unity evaluates the curve at time, while here every mode but Constant
            /// gives the midpoint of constantMin and constantMax, ignoring curve and time.
            /// </summary>
            public float Evaluate(float time) => mode == ParticleSystemCurveMode.Constant ? constant : Mathf.Lerp(constantMin, constantMax, 0.5f);
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; colorMin = colorMax = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public short minCount { get => (short)count.constantMin; set { var c = count; c.constantMin = value; count = c; } }
            public short maxCount { get => (short)count.constantMax; set { var c = count; c.constantMax = value; count = c; } }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public Burst(float time, short count) : this() { this.time = time; this.count = new MinMaxCurve(count, count); }
            public Burst(float time, short minCount, short maxCount) : this() { this.time = time; count = new MinMaxCurve(minCount, maxCount); }
            public Burst(float time, MinMaxCurve count) : this() { this.time = time; this.count = count; }
        }
        internal class Settings
        {
            public float duration = 5f, startDelay, startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation, gravity, simSpeed = 1f, rate = 10f;
            public MinMaxCurve startDelayCurve, startLifetimeCurve = 5f, startSpeedCurve = 5f, startSizeCurve = 1f, rateCurve = 10f;
            public MinMaxGradient startColor = Color.white;
            public bool loop = true, playOnAwake = true, emission = true, shapeEnabled = true, useMeshColors = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public Mesh shapeMesh;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace space;
            public ParticleSystemScalingMode scaling;
            public List<Burst> bursts = new List<Burst>();
        }
        internal Settings settings = new Settings();
        internal override Object CloneObject()
        {
            var p = (ParticleSystem)base.CloneObject();
            var s = (Settings)settings.GetType().GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(settings, null);
            s.bursts = new List<Burst>(settings.bursts);
            p.settings = s;
            return p;
        }

        public struct MainModule
        {
            internal Settings s;
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public MinMaxCurve startDelay { get => s.startDelayCurve; set => s.startDelayCurve = value; }
            public MinMaxCurve startLifetime { get => s.startLifetimeCurve; set => s.startLifetimeCurve = value; }
            public MinMaxCurve startSpeed { get => s.startSpeedCurve; set => s.startSpeedCurve = value; }
            public MinMaxCurve startSize { get => s.startSizeCurve; set => s.startSizeCurve = value; }
            public float startSizeMultiplier { get => s.startSize; set => s.startSize = value; }
            public float startLifetimeMultiplier { get => s.startLifetime; set => s.startLifetime = value; }
            public float startSpeedMultiplier { get => s.startSpeed; set => s.startSpeed = value; }
            /// <summary>
            /// startRotation and gravityModifier keep only the constant, so a two-constant or curve
            /// value comes back as a plain constant.
            /// </summary>
            public MinMaxCurve startRotation { get => s.startRotation; set => s.startRotation = value.constant; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve gravityModifier { get => s.gravity; set => s.gravity = value.constant; }
            public float simulationSpeed { get => s.simSpeed; set => s.simSpeed = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.space; set => s.space = value; }
            public ParticleSystemScalingMode scalingMode { get => s.scaling; set => s.scaling = value; }
        }
        public struct EmissionModule
        {
            internal Settings s;
            public bool enabled { get => s.emission; set => s.emission = value; }
            public MinMaxCurve rateOverTime { get => s.rateCurve; set => s.rateCurve = value; }
            public MinMaxCurve rate { get => s.rateCurve; set => s.rateCurve = value; }
            /// <summary>
            /// Setting this replaces the whole rate curve with a constant, where Unity changes only
            /// its multiplier.
            /// </summary>
            public float rateOverTimeMultiplier { get => s.rateCurve.constant; set => s.rateCurve = value; }
            public int burstCount { get => s.bursts.Count; set { while (s.bursts.Count > value) s.bursts.RemoveAt(s.bursts.Count - 1); while (s.bursts.Count < value) s.bursts.Add(default); } }
            public void SetBursts(Burst[] bursts) { s.bursts.Clear(); s.bursts.AddRange(bursts); }
            public void SetBursts(Burst[] bursts, int size) { s.bursts.Clear(); s.bursts.AddRange(bursts.Take(size)); }
            public int GetBursts(Burst[] bursts) { var n = Math.Min(bursts.Length, s.bursts.Count); s.bursts.CopyTo(0, bursts, 0, n); return n; }
            public void SetBurst(int index, Burst burst) => s.bursts[index] = burst;
            public Burst GetBurst(int index) => s.bursts[index];
        }
        public struct ShapeModule
        {
            internal Settings s;
            public bool enabled { get => s.shapeEnabled; set => s.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public Mesh mesh { get => s.shapeMesh; set => s.shapeMesh = value; }
            public bool useMeshColors { get => s.useMeshColors; set => s.useMeshColors = value; }
            /// <summary>
            /// radius, angle and scale live on this struct copy, not on the system, so a value set
            /// through shape is gone on the next read of shape, unlike Unity, which writes through
            /// to the system.
            /// </summary>
            public float radius { get; set; }
            public float angle { get; set; }
            public Vector3 scale { get; set; }
        }

        bool playing, paused;
        float playStart;
        public MainModule main => new MainModule { s = settings };
        public EmissionModule emission => new EmissionModule { s = settings };
        public ShapeModule shape => new ShapeModule { s = settings };
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing;
        public bool isEmitting => isPlaying && settings.emission;
        public float time { get => playing ? Time.time - playStart : 0f; set => playStart = Time.time - value; }
        public int particleCount => 0;
        public float duration => settings.duration;
        public bool loop { get => settings.loop; set => settings.loop = value; }
        public float startDelay { get => settings.startDelay; set => settings.startDelay = value; }
        public float startLifetime { get => settings.startLifetime; set => settings.startLifetime = value; }
        public float startSpeed { get => settings.startSpeed; set => settings.startSpeed = value; }
        public float startSize { get => settings.startSize; set => settings.startSize = value; }
        public Color startColor { get => settings.startColor.color; set => settings.startColor = value; }
        public int maxParticles { get => settings.maxParticles; set => settings.maxParticles = value; }
        public bool enableEmission { get => settings.emission; set => settings.emission = value; }
        public float emissionRate { get => settings.rateCurve.constant; set => settings.rateCurve = value; }
        public float playbackSpeed { get => settings.simSpeed; set => settings.simSpeed = value; }
        public ParticleSystemSimulationSpace simulationSpace { get => settings.space; set => settings.space = value; }

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) { if (!p.playing) p.playStart = Time.time; p.playing = true; p.paused = false; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Systems(withChildren)) { p.playing = false; p.paused = false; } }
        /// <summary>
        /// stopBehavior is ignored here, and both behaviours just stop the system.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => Stop(withChildren);
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in Systems(withChildren)) if (p.playing) p.paused = true; }
        public void Clear() => Clear(true);
        /// <summary>
        /// No particles are ever made: Clear, Simulate and Emit do nothing, and particleCount is
        /// always 0.
        /// </summary>
        public void Clear(bool withChildren) { }
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { }
        public void Emit(int count) { }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => Systems(withChildren).Any(p => p.playing && (p.settings.loop || p.time < p.settings.duration + p.settings.startLifetime));
    }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, Rectangle = 18 }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public sealed class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public float sortingFudge { get; set; }
    }

    // no physics world: colliders keep their shape, and casts and overlaps test the active colliders' bounds
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// A collider that does not override bounds, such as SphereCollider, CapsuleCollider and
        /// MeshCollider here, counts as a zero-size box at its position for casts and overlaps,
        /// where Unity tests its real shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            var distance = 0f;
            var hit = enabled && gameObject.activeInHierarchy && bounds.IntersectRay(ray, out distance) && distance <= maxDistance;
            hitInfo = hit ? new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = this } : default;
            return hit;
        }
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }
    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }
    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }
    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }
    public class PhysicMaterial : Object { }
    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Moves the transform at once, where Unity applies the move in the next physics step;
        /// velocity and AddForce move nothing here.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
        public void Sleep() { }
        public void WakeUp() { }
    }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
        public Vector2 textureCoord => Vector2.zero;
        public int triangleIndex => -1;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers { get; set; } = true;
        /// <summary>
        /// These overloads always miss, and only Raycast(Ray, out RaycastHit) tests colliders,
        /// while in Unity every overload casts.
        /// </summary>
        public static bool Raycast(Ray ray) => false;
        public static bool Raycast(Ray ray, float maxDistance, int layerMask = DefaultRaycastLayers) => false;
        /// <summary>
        /// Tests every collider's bounds regardless of layers, triggers or queriesHitTriggers,
        /// keeping the nearest hit; the hit's normal is never set and stays zero.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            foreach (var collider in Object.FindObjectsOfType<Collider>())
                if (collider.Raycast(ray, out var hit, Mathf.Infinity) && (hitInfo.collider == null || hit.distance < hitInfo.distance))
                    hitInfo = hit;
            return hitInfo.collider != null;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        { hitInfo = default; return false; }
        /// <summary>
        /// RaycastAll, the NonAlloc queries and SphereCast always report no hits here.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => new RaycastHit[0];
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => 0;
        /// <summary>
        /// layerMask is ignored here and trigger colliders are included.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.bounds.SqrDistance(position) <= radius * radius).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers) => 0;
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        { hitInfo = default; return false; }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }
    }
}
