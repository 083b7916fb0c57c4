/*
 * Keeps a width in step with the rendered width of a TextMeshPro text. When the string changes and
 * its rendered width moves by more than half a unit, Container grows or shrinks by the difference
 * between the rendered width and the text transform's width. Without a Container, the text's own
 * width is set instead. A width change with no change in the string is not picked up.
 */
using TMPro;
using UnityEngine;

namespace Unity.Utils
{
    public class FlexTextWithContainer:MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public RectTransform Container;
        
        private float _lastTextWidth;
        private string _lastText = string.Empty;
        
        public void Awake()
        {
            if (Text == null)
                Text = GetComponent<TextMeshProUGUI>();
            
            // Without a text component the behaviour disables itself, so Update never reads a null
            // Text.
            if (Text == null)
            {
                Debug.LogError("[FlexTextWithContainer] Undefined TextMeshProUGUI at " + Utils.FullName(gameObject), gameObject);
                enabled = false;
            }
        }
        
        public void Update()
        {
            if (_lastText == Text.text)
                return;
            _lastText = Text.text;
            var renderedWitdh = Text.renderedWidth;

            if (System.Math.Abs(_lastTextWidth - renderedWitdh) > 0.5f)
            {
                _lastTextWidth = renderedWitdh;
                var textTransform = (RectTransform)Text.transform;
                var delta = renderedWitdh - RectTransformExtensions.GetWidth(textTransform);
                if (Container != null)
                    RectTransformExtensions.SetWidth(Container, RectTransformExtensions.GetWidth(Container) + delta);
                else
                    RectTransformExtensions.SetWidth(textTransform, renderedWitdh);
            }
        }
    }
}
