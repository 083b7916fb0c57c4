// Stands in for Unity's UI (UnityEngine.UI and the Canvas types): widgets keep their state and raise their events; layout runs
// when LayoutRebuilder is asked; graphics fill their vertices into the CanvasRenderer's mesh on Rebuild; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public static event Action willRenderCanvases;
        /// <summary>
        /// Only raises willRenderCanvases, so nothing is rebuilt unless a subscriber calls Rebuild
        /// or LayoutRebuilder itself; in Unity this event drives the queued canvas updates.
        /// </summary>
        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { var c = this; foreach (var p in GetComponentsInParent<Canvas>(true)) c = p; return c; } }
        /// <summary>
        /// Always the whole screen here; in Unity a canvas rendered through a camera reports that
        /// camera's pixel rectangle.
        /// </summary>
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        /// <summary>
        /// Just the sorting order here; in Unity this is the canvas's place in the actual draw
        /// order.
        /// </summary>
        public int renderOrder => sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        public Mesh Mesh { get; private set; }
        Color color = Color.white;
        float alpha = 1f;
        public bool cull { get; set; }
        /// <summary>
        /// Always false here; Unity reports whether the renderer moved since the last canvas
        /// update.
        /// </summary>
        public bool hasMoved => false;
        public int materialCount { get; set; } = 1;
        public void SetMesh(Mesh mesh) => Mesh = mesh;
        public void Clear() => Mesh = null;
        public void SetColor(Color c) => color = c;
        public Color GetColor() => color;
        public void SetAlpha(float a) => alpha = a;
        public float GetAlpha() => alpha;
        /// <summary>
        /// Materials and textures passed here are dropped, and rect clipping below is not applied,
        /// so nothing rendered ever uses them; Unity stores and renders with them.
        /// </summary>
        public void SetMaterial(Material material, int index) { }
        public void SetMaterial(Material material, Texture texture) { }
        public void SetTexture(Texture texture) { }
        public void EnableRectClipping(Rect rect) { }
        public void DisableRectClipping() { }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // Without a camera, the screen point is taken as the world point with z 0, and this
            // always succeeds whatever the rect's rotation or depth; Unity casts along the forward
            // axis onto the rect's plane.
            worldPoint = screenPoint;
            if (cam == null) return true;
            var ray = cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out var enter)) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4];
            var rt = child as RectTransform;
            if (rt == null) return new Bounds(Vector3.zero, Vector3.zero);
            rt.GetWorldCorners(corners);
            var b = new Bounds(root.InverseTransformPoint(corners[0]), Vector3.zero);
            foreach (var c in corners) b.Encapsulate(root.InverseTransformPoint(c));
            return b;
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
        /// <summary>
        /// Points here and rects below are returned unchanged; in Unity they are snapped to pixels
        /// when the canvas is pixel perfect.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;
        /// <summary>
        /// Does nothing here; Unity mirrors the pivot, anchors and position on the axis, and those
        /// of the children when recursive is set.
        /// </summary>
        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive) { }
    }

    public enum TextAlignment { Left, Center, Right }
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public float offsetZ { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public bool richText { get; set; } = true;
        public Color color { get; set; } = Color.white;
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 14;
        public Material material { get; set; }
        public bool dynamic => true;
        /// <summary>
        /// No font is loaded from the system, so the result only carries the name and size, and the
        /// list of installed fonts below is always empty.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
        public static string[] GetOSInstalledFontNames() => new string[0];
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }
    public interface IMeshModifier { void ModifyMesh(Mesh mesh); void ModifyMesh(VertexHelper verts); }
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMaskable { void RecalculateMasking(); }
    public interface IClippable { GameObject gameObject { get; } void RecalculateClipping(); RectTransform rectTransform { get; } void Cull(Rect clipRect, bool validRect); void SetClipRect(Rect value, bool validRect); }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1), color = new Color32(255, 255, 255, 255) };
    }

    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();
        public VertexHelper() { }
        /// <summary>
        /// Only positions, colors, the first uv set and triangles are read, so uv1, normals and
        /// tangents come from simpleVert; Unity copies those from the mesh too.
        /// </summary>
        public VertexHelper(Mesh m)
        {
            var p = m.vertices; var c = m.colors; var uv = m.uv;
            for (var i = 0; i < p.Length; i++)
            {
                var v = UIVertex.simpleVert;
                v.position = p[i];
                if (i < c.Length) v.color = c[i];
                if (i < uv.Length) v.uv0 = uv[i];
                verts.Add(v);
            }
            indices.AddRange(m.triangles);
        }
        public int currentVertCount => verts.Count;
        public int currentIndexCount => indices.Count;
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void Dispose() => Clear();
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => verts[i] = vertex;
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent) =>
            verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => AddVert(position, color, uv0, Vector2.zero, Vector3.back, new Vector4(1, 0, 0, -1));
        public void AddVert(UIVertex v) => verts.Add(v);
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            var start = currentVertCount;
            for (var i = 0; i < 4; i++) AddVert(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }
        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices) { this.verts.AddRange(verts); this.indices.AddRange(indices); }
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            var start = currentVertCount;
            this.verts.AddRange(verts);
            for (var i = 0; i < verts.Count; i++) indices.Add(start + i);
        }
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var i in indices) stream.Add(verts[i]);
        }
        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            mesh.vertices = verts.Select(v => v.position).ToArray();
            mesh.colors32 = verts.Select(v => v.color).ToArray();
            mesh.uv = verts.Select(v => v.uv0).ToArray();
            mesh.uv2 = verts.Select(v => v.uv1).ToArray();
            mesh.normals = verts.Select(v => v.normal).ToArray();
            mesh.tangents = verts.Select(v => v.tangent).ToArray();
            mesh.triangles = indices.ToArray();
            mesh.RecalculateBounds();
        }
    }

    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        protected static Material s_DefaultUI;
        protected static Texture2D s_WhiteTexture = Texture2D.whiteTexture;
        public static Material defaultGraphicMaterial => s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default")));
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material ?? defaultMaterial; set { m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering
        {
            get
            {
                var m = material;
                foreach (var mod in GetComponents<IMaterialModifier>()) m = mod.GetModifiedMaterial(m);
                return m;
            }
        }
        public virtual Texture mainTexture => s_WhiteTexture;
        public RectTransform rectTransform => transform as RectTransform ?? (RectTransform)gameObject.AddComponent<RectTransform>();
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        /// <summary>
        /// Always -1 here; Unity gives the graphic's draw depth in its canvas once it has been
        /// drawn.
        /// </summary>
        public int depth => -1;
        public bool useLegacyMeshGeneration { get; protected set; }
        protected bool m_VerticesDirty = true, m_MaterialDirty = true;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        /// <summary>
        /// Only sets the flag and queues nothing, so the mesh is rebuilt only when something calls
        /// Rebuild(PreRender). The dirty callbacks below are never stored or raised either, unlike
        /// Unity, which registers the graphic with the canvas update loop.
        /// </summary>
        public virtual void SetVerticesDirty() => m_VerticesDirty = true;
        public virtual void SetMaterialDirty() => m_MaterialDirty = true;
        public virtual void SetNativeSize() { }
        public virtual void Rebuild(CanvasUpdate update)
        {
            // Unity also returns early when the canvas renderer is culled; here cull is not
            // checked.
            if (update != CanvasUpdate.PreRender) return;
            if (m_VerticesDirty) UpdateGeometry();
            if (m_MaterialDirty) UpdateMaterial();
            m_VerticesDirty = m_MaterialDirty = false;
        }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        protected virtual void UpdateMaterial() => canvasRenderer.SetMaterial(materialForRendering, 0);
        protected virtual void UpdateGeometry()
        {
            var vh = new VertexHelper();
            if (rectTransform.rect.width >= 0 && rectTransform.rect.height >= 0) OnPopulateMesh(vh);
            foreach (var m in GetComponents<IMeshModifier>()) if (!(m is Behaviour b) || b.isActiveAndEnabled) m.ModifyMesh(vh);
            var mesh = new Mesh();
            vh.FillMesh(mesh);
            canvasRenderer.SetMesh(mesh);
        }
        protected virtual void OnPopulateMesh(Mesh m)
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            vh.FillMesh(m);
        }
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
        /// <summary>
        /// No pixel snapping here: the plain rect is used even on a pixel-perfect canvas.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform.rect;
        public Vector2 PixelAdjustPoint(Vector2 point) => point;
        /// <summary>
        /// Ignores the point and camera and checks only that the graphic is active. Unity also
        /// consults raycast filters on the object and its parents, such as an Image's alpha
        /// threshold, a Mask or a CanvasGroup that does not block raycasts.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled;
        /// <summary>
        /// The color is set at once, with duration and the time-scale flag ignored. With useAlpha
        /// false the alpha is still replaced, and the overload below ignores useRGB too; Unity
        /// tweens the color and leaves those channels alone.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => canvasRenderer.SetColor(targetColor);
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) => canvasRenderer.SetColor(targetColor);
        /// <summary>
        /// Sets the alpha at once instead of fading it over duration.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
        public void RegisterDirtyVerticesCallback(UnityAction action) { }
        public void UnregisterDirtyVerticesCallback(UnityAction action) { }
        protected override void OnEnable() => SetAllDirty();
        protected override void OnRectTransformDimensionsChange() => SetVerticesDirty();
    }

    public abstract class MaskableGraphic : Graphic, IMaskable, IMaterialModifier, IClippable
    {
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }
        [SerializeField] bool m_Maskable = true;
        public CullStateChangedEvent onCullStateChanged = new CullStateChangedEvent();
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
        public bool isMaskingGraphic { get; set; }
        /// <summary>
        /// Returns the material unchanged, so no stencil masking is ever applied; the clipping and
        /// culling hooks below do nothing, so onCullStateChanged is never raised.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
        public virtual void RecalculateMasking() { }
        public virtual void RecalculateClipping() { }
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual void SetClipRect(Rect value, bool validRect) { }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        [SerializeField] Sprite m_Sprite;
        Sprite m_OverrideSprite;
        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite ?? m_Sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        /// <summary>
        /// Type, preserveAspect and the fill settings don't shape the mesh here: Image draws
        /// Graphic's plain quad with uv 0..1 over its rect, whatever the sprite.
        /// </summary>
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        float m_FillAmount = 1f;
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public float eventAlphaThreshold { get => alphaHitTestMinimumThreshold; set => alphaHitTestMinimumThreshold = value; }
        public bool useSpriteMesh { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public bool hasBorder => overrideSprite != null && overrideSprite.border.sqrMagnitude > 0f;
        /// <summary>
        /// Uses a fixed 100 as the reference, where Unity divides by the canvas's
        /// referencePixelsPerUnit. Example: a sprite at 200 pixels per unit gives 2, so a
        /// 64-pixel-wide sprite reports a preferred width of 32.
        /// </summary>
        public float pixelsPerUnit => overrideSprite == null ? 1f : overrideSprite.pixelsPerUnit / 100f;
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : base.mainTexture;
        public override void SetNativeSize()
        {
            if (overrideSprite == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = overrideSprite.rect.size / pixelsPerUnit;
        }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        /// <summary>
        /// Always the sprite's size; for sliced and tiled images Unity uses the size of the
        /// sprite's borders here.
        /// </summary>
        public virtual float preferredWidth => overrideSprite == null ? 0f : overrideSprite.rect.size.x / pixelsPerUnit;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => overrideSprite == null ? 0f : overrideSprite.rect.size.y / pixelsPerUnit;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetMaterialDirty(); } }
        /// <summary>
        /// Only marks vertices dirty; the quad built by Graphic keeps uv 0..1, so the region of the
        /// texture shown never changes.
        /// </summary>
        public Rect uvRect { get => m_UVRect; set { m_UVRect = value; SetVerticesDirty(); } }
        public override Texture mainTexture => m_Texture ?? base.mainTexture;
        public override void SetNativeSize()
        {
            if (m_Texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
        }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get => m_Text; set { if (m_Text == (value ?? "")) return; m_Text = value ?? ""; SetVerticesDirty(); } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool alignByGeometry { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public float pixelsPerUnit => 1f;
        public override Texture mainTexture => font?.material?.mainTexture ?? base.mainTexture;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        // no glyphs here: each character counts as half the font size wide, each line as the font size high
        public virtual float preferredWidth => (m_Text ?? "").Split('\n').Max(l => l.Length) * fontSize * 0.5f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        /// <summary>
        /// Line spacing scales the height estimate: three lines at font size 14 with lineSpacing
        /// 1.5 give 63.
        /// </summary>
        public virtual float preferredHeight => (m_Text ?? "").Split('\n').Length * fontSize * lineSpacing;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        /// <summary>
        /// No vertices are made, so the text draws nothing, and best fit and wrapping are never
        /// applied.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill) => toFill.Clear();
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger { get; set; } = "Normal";
        public string highlightedTrigger { get; set; } = "Highlighted";
        public string pressedTrigger { get; set; } = "Pressed";
        public string selectedTrigger { get; set; } = "Selected";
        public string disabledTrigger { get; set; } = "Disabled";
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IMoveHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }
        static readonly List<Selectable> selectables = new List<Selectable>();
        /// <summary>
        /// Only interactable selectables are returned here; Unity's list holds every enabled
        /// selectable, interactable or not.
        /// </summary>
        public static List<Selectable> allSelectablesArray => selectables.Where(s => s && s.IsInteractable()).ToList();
        public static List<Selectable> allSelectables => allSelectablesArray;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public bool interactable { get => m_Interactable; set { if (m_Interactable == value) return; m_Interactable = value; OnSetProperty(); } }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public Animator animator => GetComponent<Animator>();
        protected SelectionState currentSelectionState { get; private set; }
        bool pointerDown, pointerInside, hasSelection;
        protected bool IsPressed() => IsActive() && pointerDown && pointerInside;
        protected bool IsHighlighted() => IsActive() && pointerInside && !pointerDown;

        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            foreach (var g in GetComponentsInParent<CanvasGroup>())
            {
                if (!g.enabled) continue;
                if (!g.interactable) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }
        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable() { selectables.Add(this); OnSetProperty(); }
        protected override void OnDisable() { selectables.Remove(this); pointerDown = pointerInside = hasSelection = false; }
        void OnSetProperty()
        {
            currentSelectionState = !IsInteractable() ? SelectionState.Disabled : IsPressed() ? SelectionState.Pressed
                : hasSelection ? SelectionState.Selected : IsHighlighted() ? SelectionState.Highlighted : SelectionState.Normal;
            DoStateTransition(currentSelectionState, false);
        }
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Only ColorTint is carried out; SpriteSwap and Animation change nothing here, unlike
            // Unity, which swaps the sprite or sets the animator trigger.
            if (transition != Transition.ColorTint || m_TargetGraphic == null) return;
            var c = state == SelectionState.Disabled ? colors.disabledColor : state == SelectionState.Pressed ? colors.pressedColor
                : state == SelectionState.Highlighted ? colors.highlightedColor : state == SelectionState.Selected ? colors.selectedColor : colors.normalColor;
            m_TargetGraphic.CrossFadeColor(c * colors.colorMultiplier, instant ? 0f : colors.fadeDuration, true, true);
        }
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
        /// <summary>
        /// Only the explicit targets are returned, whatever the navigation mode; Unity returns them
        /// only in Explicit mode and otherwise searches for the nearest selectable in that
        /// direction.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() => navigation.selectOnLeft;
        public virtual Selectable FindSelectableOnRight() => navigation.selectOnRight;
        public virtual Selectable FindSelectableOnUp() => navigation.selectOnUp;
        public virtual Selectable FindSelectableOnDown() => navigation.selectOnDown;
        /// <summary>
        /// Moving with arrows or a gamepad selects nothing here; Unity moves the selection to the
        /// neighbour found above.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData) { }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            pointerDown = true;
            OnSetProperty();
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            pointerDown = false;
            OnSetProperty();
        }
        public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; OnSetProperty(); }
        public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; OnSetProperty(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; OnSetProperty(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; OnSetProperty(); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
        /// <summary>
        /// Invokes at once, without the brief pressed-colour flash Unity shows on submit.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        public ToggleGroup group
        {
            get => m_Group;
            set { m_Group?.UnregisterToggle(this); m_Group = value; if (value != null && IsActive()) value.RegisterToggle(this); if (value != null && m_IsOn && IsActive()) value.NotifyToggleOn(this); }
        }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        void Set(bool value, bool send)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, send);
                }
            }
            // The graphic's alpha changes at once and toggleTransition is ignored; with Fade,
            // Unity fades it over a short time.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
            if (send) onValueChanged.Invoke(m_IsOn);
        }
        protected override void OnEnable() { base.OnEnable(); if (m_Group != null) m_Group.RegisterToggle(this); }
        protected override void OnDisable() { m_Group?.UnregisterToggle(this); base.OnDisable(); }
        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }
        public void NotifyToggleOn(Toggle toggle) => NotifyToggleOn(toggle, true);
        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            // A toggle that was never registered is accepted here; Unity throws an
            // ArgumentException for it.
            foreach (var t in toggles.ToArray())
                if (t != toggle)
                {
                    if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
                }
        }
        public void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);
        public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn);
        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();
        public void SetAllTogglesOff() => SetAllTogglesOff(true);
        public void SetAllTogglesOff(bool sendCallback)
        {
            var old = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var t in toggles.ToArray()) if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            m_AllowSwitchOff = old;
        }
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        /// <summary>
        /// fillRect and handleRect are never moved, only the number changes, whereas Unity also
        /// updates the fill and handle. Example: with min 0, max 10 and wholeNumbers on, an input
        /// of 3.6 stores 4 and raises onValueChanged(4) once; setting 4 again raises nothing.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback)
        {
            var v = Mathf.Clamp(input, minValue, maxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
        /// <summary>
        /// Dragging doesn't change the value here; Unity sets it from the pointer's place along the
        /// slider.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        float m_Value, m_Size = 0.2f;
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public int numberOfSteps { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public float value
        {
            get { var v = m_Value; if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1); return v; }
            set => Set(value, true);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool send)
        {
            var v = Mathf.Clamp01(input);
            if (m_Value == v) return;
            m_Value = v;
            if (send) onValueChanged.Invoke(value);
        }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        /// <summary>
        /// Dragging doesn't change the value, and neither size nor value ever repositions
        /// handleRect here, unlike Unity.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ICanvasElement, ILayoutElement, ILayoutGroup
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public float horizontalScrollbarSpacing { get; set; }
        public float verticalScrollbarSpacing { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 velocity { get; set; }
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        bool dragging;
        Vector2 pointerStart, contentStart;

        // the content's place within the view, 0..1 on each axis (0 = left / bottom)
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }
        float GetNormalizedPosition(int axis)
        {
            if (m_Content == null) return 0f;
            var view = viewRect.rect; var c = ContentBoundsInView();
            var hidden = c.size[axis] - view.size[axis];
            // Content bounds are taken as they are, whereas Unity first grows them to at least the
            // view's size. Example on the vertical axis: the view spans 0..100 and the content is
            // 400 tall with its bottom at -300. Then hidden is 300 and the result is (0 + 300) /
            // 300 = 1, the top.
            if (hidden <= 0f) return view.min[axis] > c.min[axis] ? 1f : 0f;
            return (view.min[axis] - c.min[axis]) / hidden;
        }
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            var view = viewRect.rect; var c = ContentBoundsInView();
            var hidden = c.size[axis] - view.size[axis];
            var target = view.min[axis] - value * hidden;
            var p = m_Content.localPosition;
            var offset = target - c.min[axis];
            if (Mathf.Abs(offset) > 0.01f)
            {
                p[axis] += offset;
                m_Content.localPosition = p;
                velocity = new Vector2(axis == 0 ? 0f : velocity.x, axis == 1 ? 0f : velocity.y);
                // Raised at once here; Unity raises onValueChanged from LateUpdate once it sees
                // the content has moved, and also updates the scrollbars, which this stub never
                // touches.
                onValueChanged.Invoke(normalizedPosition);
            }
        }
        Bounds ContentBoundsInView() => RectTransformUtility.CalculateRelativeRectTransformBounds(viewRect, m_Content);
        public virtual void StopMovement() => velocity = Vector2.zero;
        public virtual void OnScroll(PointerEventData data)
        {
            if (m_Content == null) return;
            // Unlike Unity, a mainly horizontal wheel is not turned into vertical scrolling when
            // only vertical is on, and nothing clamps in Clamped mode. movementType, elasticity,
            // inertia and decelerationRate take no part in any movement here.
            var d = data.scrollDelta; d.y *= -1f;
            if (!vertical) d.y = 0f;
            if (!horizontal) d.x = 0f;
            m_Content.anchoredPosition += d * scrollSensitivity;
            onValueChanged.Invoke(normalizedPosition);
        }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocity = Vector2.zero;
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            pointerStart = eventData.position; contentStart = m_Content.anchoredPosition; dragging = true;
        }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) dragging = false; }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || m_Content == null) return;
            // The raw screen-pixel delta is added, so on a scaled canvas or one seen through a
            // camera the content moves by screen pixels, not by local units as in Unity; nothing
            // keeps it within the view either.
            var d = eventData.position - pointerStart;
            var p = contentStart + d;
            if (!horizontal) p.x = m_Content.anchoredPosition.x;
            if (!vertical) p.y = m_Content.anchoredPosition.y;
            m_Content.anchoredPosition = p;
            onValueChanged.Invoke(normalizedPosition);
        }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => -1f;
        public virtual float preferredWidth => -1f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => -1f;
        public virtual float preferredHeight => -1f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => -1;
        /// <summary>
        /// No scrollbar is placed or hidden here, so the visibility modes and scrollbar spacings
        /// have no effect.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        protected void SetContentAnchoredPosition(Vector2 position) { if (m_Content != null) m_Content.anchoredPosition = position; }
    }

    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICanvasElement, ILayoutElement
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] protected string m_Text = "";
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public LineType lineType { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool shouldHideMobileInput { get; set; }
        public char asteriskChar { get; set; } = '*';
        public Color caretColor { get; set; }
        public Color selectionColor { get; set; }
        public int caretPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public bool multiLine => lineType != LineType.SingleLine;
        public bool isFocused { get; private set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnChangeEvent onValueChange { get => onValueChanged; set => onValueChanged = value; }
        public OnValidateInput onValidateInput { get; set; }
        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        void SetText(string value, bool send)
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = value;
            if (send) onValueChanged.Invoke(value);
        }
        /// <summary>
        /// Focus is set at once; Unity activates the field on its next update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() { if (!isFocused) return; isFocused = false; onEndEdit.Invoke(m_Text); }
        /// <summary>
        /// Shift is ignored here and in MoveTextStart; in Unity a true shift extends the selection
        /// instead of moving both of its ends.
        /// </summary>
        public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
        public void MoveTextStart(bool shift) => caretPosition = 0;
        public void ForceLabelUpdate() { }
        /// <summary>
        /// No key events are read here, so typing never edits the text. contentType,
        /// characterValidation, lineType and onValidateInput are never applied, and the text
        /// changes only through text or SetTextWithoutNotify.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
        public virtual void OnSubmit(BaseEventData eventData) { onSubmit.Invoke(m_Text); DeactivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => textComponent == null ? 0f : textComponent.preferredWidth;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => textComponent == null ? 0f : textComponent.preferredHeight;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 1;
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        int m_Value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);
        void Set(int v, bool send)
        {
            v = Mathf.Clamp(v, 0, Mathf.Max(0, options.Count - 1));
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (send) onValueChanged.Invoke(v);
        }
        /// <summary>
        /// Only the caption text is set and captionImage is left alone; with no options the caption
        /// keeps its old text, while Unity sets the image and clears the caption.
        /// </summary>
        public void RefreshShownValue() { if (captionText != null && m_Value < options.Count) captionText.text = options[m_Value].text; }
        public void AddOptions(List<OptionData> o) { options.AddRange(o); RefreshShownValue(); }
        public void AddOptions(List<string> o) { options.AddRange(o.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void AddOptions(List<Sprite> o) { options.AddRange(o.Select(s => new OptionData(s))); RefreshShownValue(); }
        /// <summary>
        /// The caption is not refreshed, so it keeps showing the last option's text; Unity
        /// refreshes it here.
        /// </summary>
        public void ClearOptions() { options.Clear(); m_Value = 0; }
        /// <summary>
        /// No list is built or shown, and clicks, submit and cancel do nothing, so the value
        /// changes only through value, SetValueWithoutNotify or the option calls.
        /// </summary>
        public void Show() { }
        public void Hide() { }
        public virtual void OnPointerClick(PointerEventData eventData) { }
        public virtual void OnSubmit(BaseEventData eventData) { }
        public virtual void OnCancel(BaseEventData eventData) { }
    }

    [Serializable]
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public Rect Add(Rect rect) => new Rect(rect.x - left, rect.y - bottom, rect.width + horizontal, rect.height + vertical);
        public Rect Remove(Rect rect) => new Rect(rect.x + left, rect.y + bottom, rect.width - horizontal, rect.height - vertical);
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        Vector2 totalMin, totalPreferred, totalFlexible;
        public RectOffset padding { get => m_Padding; set => SetProperty(ref m_Padding, value); }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => SetProperty(ref m_ChildAlignment, value); }
        protected RectTransform rectTransform => (RectTransform)transform;
        protected List<RectTransform> rectChildren => m_RectChildren;

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            foreach (Transform t in transform)
            {
                if (!(t is RectTransform rt) || !rt.gameObject.activeInHierarchy) continue;
                if (rt.GetComponents<ILayoutIgnorer>().Any(i => i.ignoreLayout)) continue;
                m_RectChildren.Add(rt);
            }
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;
        protected float GetTotalMinSize(int axis) => totalMin[axis];
        protected float GetTotalPreferredSize(int axis) => totalPreferred[axis];
        protected float GetTotalFlexibleSize(int axis) => totalFlexible[axis];
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            this.totalMin[axis] = totalMin; this.totalPreferred[axis] = totalPreferred; this.totalFlexible[axis] = totalFlexible;
        }
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            var required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            var available = rectTransform.rect.size[axis];
            var surplus = available - required;
            var alignment = GetAlignmentOnAxis(axis);
            return (axis == 0 ? padding.left : padding.top) + surplus * alignment;
        }
        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) => SetChildAlongAxisWithScale(rect, axis, pos, 1f);
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float scaleFactor)
        {
            if (rect == null) return;
            rect.anchorMin = Vector2.up; rect.anchorMax = Vector2.up;
            var p = rect.anchoredPosition;
            p[axis] = axis == 0 ? pos + rect.sizeDelta[axis] * rect.pivot[axis] * scaleFactor : -pos - rect.sizeDelta[axis] * (1f - rect.pivot[axis]) * scaleFactor;
            rect.anchoredPosition = p;
        }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) => SetChildAlongAxisWithScale(rect, axis, pos, size, 1f);
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float size, float scaleFactor)
        {
            if (rect == null) return;
            rect.anchorMin = Vector2.up; rect.anchorMax = Vector2.up;
            var s = rect.sizeDelta; s[axis] = size; rect.sizeDelta = s;
            var p = rect.anchoredPosition;
            p[axis] = axis == 0 ? pos + size * rect.pivot[axis] * scaleFactor : -pos - size * (1f - rect.pivot[axis]) * scaleFactor;
            rect.anchoredPosition = p;
        }
        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (currentValue == null && newValue == null || currentValue != null && currentValue.Equals(newValue)) return;
            currentValue = newValue;
            SetDirty();
        }
        protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        protected bool isRootLayoutGroup => transform.parent == null || transform.parent.GetComponent<ILayoutGroup>() == null;
        protected override void OnEnable() => SetDirty();
        protected override void OnDisable() => LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        protected override void OnRectTransformDimensionsChange() { if (isRootLayoutGroup) SetDirty(); }
        protected virtual void OnTransformChildrenChanged() => SetDirty();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        public float spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        /// <summary>
        /// Child scale takes no part in sizing or placement here, even when childScaleWidth or
        /// childScaleHeight is set; Unity multiplies each child's sizes by its local scale then.
        /// </summary>
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public bool reverseArrangement { get; set; }

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            var control = axis == 0 ? childControlWidth : childControlHeight;
            var expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0f;
            var alongOther = isVertical ^ (axis == 1);
            for (var i = 0; i < rectChildren.Count; i++)
            {
                var child = rectChildren[i];
                float min, preferred, flexible;
                if (control) { min = LayoutUtility.GetMinSize(child, axis); preferred = LayoutUtility.GetPreferredSize(child, axis); flexible = LayoutUtility.GetFlexibleSize(child, axis); }
                else { min = preferred = child.sizeDelta[axis]; flexible = 0f; }
                if (expand) flexible = Mathf.Max(flexible, 1f);
                if (alongOther)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing; totalPreferred += preferred + spacing; totalFlexible += flexible;
                }
            }
            if (!alongOther && rectChildren.Count > 0) { totalMin -= spacing; totalPreferred -= spacing; }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var size = rectTransform.rect.size[axis];
            var control = axis == 0 ? childControlWidth : childControlHeight;
            var expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            var alignment = GetAlignmentOnAxis(axis);
            var alongOther = isVertical ^ (axis == 1);
            if (alongOther)
            {
                var inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
                foreach (var child in rectChildren)
                {
                    float min, preferred, flexible;
                    if (control) { min = LayoutUtility.GetMinSize(child, axis); preferred = LayoutUtility.GetPreferredSize(child, axis); flexible = LayoutUtility.GetFlexibleSize(child, axis); }
                    else { min = preferred = child.sizeDelta[axis]; flexible = 0f; }
                    if (expand) flexible = Mathf.Max(flexible, 1f);
                    var requiredSpace = Mathf.Clamp(inner, min, flexible > 0 ? size : preferred);
                    var startOffset = GetStartOffset(axis, requiredSpace);
                    if (control) SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                    else SetChildAlongAxis(child, axis, startOffset + (requiredSpace - child.sizeDelta[axis]) * alignment);
                }
                return;
            }
            var pos = (float)(axis == 0 ? padding.left : padding.top);
            var itemFlexibleMultiplier = 0f;
            var surplus = size - GetTotalPreferredSize(axis);
            if (surplus > 0)
            {
                if (GetTotalFlexibleSize(axis) == 0) pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                else itemFlexibleMultiplier = surplus / GetTotalFlexibleSize(axis);
            }
            var minMaxLerp = GetTotalMinSize(axis) != GetTotalPreferredSize(axis)
                ? Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis))) : 0f;
            var children = reverseArrangement ? Enumerable.Reverse(rectChildren).ToList() : rectChildren;
            foreach (var child in children)
            {
                float min, preferred, flexible;
                if (control) { min = LayoutUtility.GetMinSize(child, axis); preferred = LayoutUtility.GetPreferredSize(child, axis); flexible = LayoutUtility.GetFlexibleSize(child, axis); }
                else { min = preferred = child.sizeDelta[axis]; flexible = 0f; }
                if (expand) flexible = Mathf.Max(flexible, 1f);
                var childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
                if (control) SetChildAlongAxis(child, axis, pos, childSize);
                else SetChildAlongAxis(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignment);
                pos += childSize + spacing;
            }
        }
    }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get => m_CellSize; set => SetProperty(ref m_CellSize, value); }
        public Vector2 spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
        int Columns()
        {
            if (constraint == Constraint.FixedColumnCount) return Mathf.Max(1, constraintCount);
            if (constraint == Constraint.FixedRowCount) return Mathf.Max(1, Mathf.CeilToInt(rectChildren.Count / (float)Mathf.Max(1, constraintCount)));
            var width = rectTransform.rect.width - padding.horizontal + spacing.x;
            return Mathf.Max(1, Mathf.FloorToInt(width / (cellSize.x + spacing.x) + 0.001f));
        }
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            // Min and preferred width are the same here. In Unity a Flexible grid's min is one
            // column, and FixedRowCount gives the child count divided by the rows, not the square
            // root used here.
            var cols = constraint == Constraint.FixedColumnCount ? Mathf.Max(1, constraintCount) : Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count)));
            var w = padding.horizontal + (cellSize.x + spacing.x) * cols - spacing.x;
            SetLayoutInputForAxis(w, w, -1, 0);
        }
        public override void CalculateLayoutInputVertical()
        {
            // Under FixedRowCount, rows come from the column count, not from constraintCount. Five
            // children with constraintCount 4 give two columns and three rows here, where Unity
            // uses four.
            var rows = Mathf.CeilToInt(rectChildren.Count / (float)Columns());
            var h = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            SetLayoutInputForAxis(h, h, -1, 1);
        }
        public override void SetLayoutHorizontal() => SetCells(0);
        public override void SetLayoutVertical() => SetCells(1);
        void SetCells(int axis)
        {
            var cols = Columns();
            var rows = Mathf.CeilToInt(rectChildren.Count / (float)cols);
            // Unity limits the columns used for placement to the child count, while empty columns
            // still count here. Example: width 500, cells 100, no padding or spacing and two
            // children give five columns, so centred children are placed as if the grid were five
            // cells wide.
            var used = new Vector2(cols * cellSize.x + (cols - 1) * spacing.x, rows * cellSize.y + (rows - 1) * spacing.y);
            var start = new Vector2(GetStartOffset(0, used.x), GetStartOffset(1, used.y));
            for (var i = 0; i < rectChildren.Count; i++)
            {
                int x = i % cols, y = i / cols;
                if (startAxis == Axis.Vertical) { x = i / Mathf.Max(1, rows); y = i % Mathf.Max(1, rows); }
                if (startCorner == Corner.UpperRight || startCorner == Corner.LowerRight) x = cols - 1 - x;
                if (startCorner == Corner.LowerLeft || startCorner == Corner.LowerRight) y = rows - 1 - y;
                var pos = axis == 0 ? start.x + (cellSize.x + spacing.x) * x : start.y + (cellSize.y + spacing.y) * y;
                SetChildAlongAxis(rectChildren[i], axis, pos, cellSize[axis]);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] bool m_IgnoreLayout;
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
        public virtual int layoutPriority { get; set; } = 1;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public static class LayoutUtility
    {
        static float Get(RectTransform rect, Func<ILayoutElement, float> prop, float fallback)
        {
            if (rect == null) return 0f;
            var best = fallback; var priority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                var v = prop(e);
                if (v < 0f) continue;
                if (e.layoutPriority > priority) { priority = e.layoutPriority; best = v; }
                else if (e.layoutPriority == priority && v > best) best = v;
            }
            return best;
        }
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
        public static float GetMinWidth(RectTransform rect) => Get(rect, e => e.minWidth, 0f);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), Get(rect, e => e.preferredWidth, 0f));
        public static float GetFlexibleWidth(RectTransform rect) => Get(rect, e => e.flexibleWidth, 0f);
        public static float GetMinHeight(RectTransform rect) => Get(rect, e => e.minHeight, 0f);
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), Get(rect, e => e.preferredHeight, 0f));
        public static float GetFlexibleHeight(RectTransform rect) => Get(rect, e => e.flexibleHeight, 0f);
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) => Get(rect, property, defaultValue);
    }

    // runs the layout of a tree at once: sizes bottom up, then placement top down
    public class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing in this stub, so SetDirty, enabling or resizing never schedules layout, and
        /// groups are laid out only through ForceRebuildLayoutImmediate. Unity queues a rebuild for
        /// the next canvas update.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
            Place(layoutRoot, c => c.SetLayoutHorizontal());
            Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
            Place(layoutRoot, c => c.SetLayoutVertical());
        }
        static void Calculate(RectTransform rect, Action<ILayoutElement> action)
        {
            foreach (Transform child in rect) if (child is RectTransform rc && rc.gameObject.activeInHierarchy) Calculate(rc, action);
            foreach (var e in rect.GetComponents<ILayoutElement>()) if (!(e is Behaviour b) || b.isActiveAndEnabled) action(e);
        }
        static void Place(RectTransform rect, Action<ILayoutController> action)
        {
            var controllers = rect.GetComponents<ILayoutController>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (var c in controllers.OfType<ILayoutSelfController>()) action(c);
            foreach (var c in controllers.Where(c => !(c is ILayoutSelfController))) action(c);
            foreach (Transform child in rect) if (child is RectTransform rc && rc.gameObject.activeInHierarchy) Place(rc, action);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, IMaterialModifier
    {
        [SerializeField] bool m_ShowMaskGraphic = true;
        public bool showMaskGraphic { get => m_ShowMaskGraphic; set => m_ShowMaskGraphic = value; }
        public RectTransform rectTransform => (RectTransform)transform;
        public Graphic graphic => GetComponent<Graphic>();
        public virtual bool MaskEnabled() => IsActive() && graphic != null;
        /// <summary>
        /// Always true here; Unity accepts only points inside the mask's rect.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => true;
        /// <summary>
        /// No stencil material is made, so children are never clipped and showMaskGraphic has no
        /// effect.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public Graphic graphic => GetComponent<Graphic>();
        public virtual void ModifyMesh(Mesh mesh)
        {
            using (var vh = new VertexHelper(mesh)) { ModifyMesh(vh); vh.FillMesh(mesh); }
        }
        public abstract void ModifyMesh(VertexHelper vh);
        protected override void OnEnable() => graphic?.SetVerticesDirty();
        protected override void OnDisable() => graphic?.SetVerticesDirty();
    }
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] bool m_UseGraphicAlpha = true;
        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; graphic?.SetVerticesDirty(); } }
        public Vector2 effectDistance { get => m_EffectDistance; set { m_EffectDistance = value; graphic?.SetVerticesDirty(); } }
        public bool useGraphicAlpha { get => m_UseGraphicAlpha; set { m_UseGraphicAlpha = value; graphic?.SetVerticesDirty(); } }
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (var i = start; i < end; i++)
            {
                var v = verts[i];
                verts.Add(v);
                var p = v.position; p.x += x; p.y += y; v.position = p;
                var c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                verts[i] = v;
            }
        }
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var output = new List<UIVertex>();
            vh.GetUIVertexStream(output);
            ApplyShadow(output, effectColor, 0, output.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; }
        /// <summary>
        /// Returns the canvas's worldCamera whatever its render mode. Unity returns null for
        /// overlay canvases and for camera canvases with no camera, and falls back to the main
        /// camera for world-space ones.
        /// </summary>
        public override Camera eventCamera => GetComponent<Canvas>()?.worldCamera;
        // hits the active raycast-target graphics under the canvas whose rectangle holds the point, topmost first
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Graphic.Raycast, CanvasGroup blocksRaycasts, ignoreReversedGraphics and
            // blockingObjects are all ignored here, and the order comes from reversed hierarchy
            // order, not from draw depth.
            var hits = GetComponentsInChildren<Graphic>()
                .Where(g => g.raycastTarget && g.isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, eventCamera))
                .Reverse();
            // depth is just 0, 1, 2 in that order, not Unity's canvas draw depth.
            var depth = 0;
            foreach (var g in hits) resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, depth = depth++, screenPosition = eventData.position });
        }
    }
}
