// Stands in for TextMeshPro's text components (TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField, TMP_FontAsset);
// its own enums and structs (FontStyles, MaskingTypes, ...) are compiled in from src/TMPro.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
    }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_Asset : ScriptableObject
    {
        public int hashCode;
        public Material material;
    }
    public class TMP_FontAsset : TMP_Asset
    {
        public TMP_FontWeights[] fontWeightTable = new TMP_FontWeights[10];
        public List<TMP_FontAsset> fallbackFontAssets = new List<TMP_FontAsset>();
        // glyphs by character code; a font made here has none until something adds them
        public Dictionary<int, TMP_Glyph> characterDictionary { get; } = new Dictionary<int, TMP_Glyph>();
        public bool HasCharacter(char c) => characterDictionary.ContainsKey(c);
    }
    public class TMP_SpriteAsset : TMP_Asset { }
    public class TMP_Glyph
    {
        public int id;
        public float width, height, xOffset, yOffset, xAdvance;
    }

    public abstract class TMP_Text : MaskableGraphic, ITextElement
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set { if (m_text == value) return; m_text = value ?? ""; SetVerticesDirty(); } }
        public TMP_FontAsset font { get; set; }
        public virtual Material fontSharedMaterial { get; set; }
        public virtual Material fontMaterial { get => fontSharedMaterial; set => fontSharedMaterial = value; }
        public Material sharedMaterial => fontSharedMaterial;
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public FontWeights fontWeight { get; set; } = FontWeights.Normal;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float wordSpacing { get; set; }
        public Vector4 margin { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public int firstVisibleCharacter { get; set; }
        public int pageToDisplay { get; set; } = 1;
        public bool isRightToLeftText { get; set; }
        public bool enableKerning { get; set; } = true;
        public bool extraPadding { get; set; }
        public bool parseCtrlCharacters { get; set; } = true;
        public bool autoSizeTextContainer { get; set; }
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public bool enableVertexGradient { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public bool havePropertiesChanged { get; set; }
        /// <summary>
        /// Always false in this stub, since no text layout is done; TextMesh Pro sets it when the
        /// text does not fit its box.
        /// </summary>
        public bool isTextOverflowing => false;
        // no glyphs here: each character counts as half the font size wide, each line as the font size high
        public float preferredWidth => Lines().Max(l => l.Length) * fontSize * 0.5f;
        public float preferredHeight => Lines().Length * fontSize;
        public float renderedWidth => preferredWidth;
        public float renderedHeight => preferredHeight;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight));
        public Bounds textBounds => bounds;
        string[] Lines() => (m_text ?? "").Split('\n');
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string t) { var old = m_text; m_text = t; var r = GetPreferredValues(); m_text = old; return r; }
        /// <summary>
        /// The width and height are ignored here, so the result is the unwrapped estimate; TextMesh
        /// Pro measures the text laid out within those limits.
        /// </summary>
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues();
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        public void SetText(string format, float arg0) => text = Format(format, arg0);
        public void SetText(string format, float arg0, float arg1) => text = Format(format, arg0, arg1);
        public void SetText(string format, float arg0, float arg1, float arg2) => text = Format(format, arg0, arg1, arg2);
        public void SetText(System.Text.StringBuilder sb) => text = sb.ToString();
        static string Format(string format, params float[] args) => string.Format(format, args.Cast<object>().ToArray());
        /// <summary>
        /// Does nothing in this stub, and neither does the overload below; TextMesh Pro rebuilds
        /// the text mesh at once when this is called.
        /// </summary>
        public virtual void ForceMeshUpdate() { }
        public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false) { }
        public virtual void UpdateMeshPadding() { }
        public virtual void ClearMesh() { }
        protected override void OnPopulateMesh(VertexHelper toFill) => toFill.Clear();
    }

    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        float ILayoutElement.preferredWidth => preferredWidth;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        float ILayoutElement.preferredHeight => preferredHeight;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public Renderer renderer => GetComponent<Renderer>();
    }

    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [SerializeField] protected string m_Text = "";
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public RectTransform textViewport { get; set; }
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public LineType lineType { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool richText { get; set; } = true;
        public bool shouldHideMobileInput { get; set; }
        public bool multiLine => lineType != LineType.SingleLine;
        public int caretPosition { get; set; }
        public int stringPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public bool isFocused { get; private set; }
        public TMP_FontAsset fontAsset { get; set; }
        public float pointSize { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }
        public string text { get => m_Text; set => SetText(value, true); }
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
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField(bool clearSelection = false) { if (!isFocused) return; isFocused = false; onEndEdit.Invoke(m_Text); }
        /// <summary>
        /// The shift flag is ignored here and in MoveTextStart, so only the caret moves; in
        /// TextMesh Pro a true shift keeps the selection anchor and selects up to the end.
        /// </summary>
        public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
        public void MoveTextStart(bool shift) => caretPosition = 0;
        /// <summary>
        /// Empty in this stub; TextMesh Pro refreshes the shown label from the current text.
        /// </summary>
        public void ForceLabelUpdate() { }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); onSelect.Invoke(m_Text); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); onDeselect.Invoke(m_Text); }
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
        public virtual void OnSubmit(BaseEventData eventData) { onSubmit.Invoke(m_Text); DeactivateInputField(); }
    }
}
