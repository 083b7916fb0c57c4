/*
 * Component that gives a mesh one random vertex color between ColorFrom and ColorTo. It remembers
 * the unpainted mesh in SourceMesh, puts it back on the MeshFilter before each repaint and again
 * on disable, and hands the painting to ObjectVertexColors.
 */
using MeshGenerate;
using WELVALIO.Extensions;
using UnityEngine;

namespace MeshGenerate
{
    [AddComponentMenu("Mesh Generators/Random VerexColor")]
    public class RandomVertexColor : MonoBehaviour {
        public bool     SeparateRandoms   = false;
        public bool     MarkNoLogerReadable = false;
        [Space]
        public Mesh     SourceMesh;
        public Color    ColorFrom   = Color.white,
                        ColorTo     = Color.white;

        public bool InstantiateNewMesh = true;
        public bool OptimizeIfCopied   = true;

        #region Logic

        Color GetColor()
        {
            // One shared random t keeps the color on the line between the two ends; black to white
            // with t 0.25 gives grey 0.25. Per-channel draws may pick any point in the box between
            // them.
            if (!SeparateRandoms)
            {
                return Color.Lerp(ColorFrom, ColorTo, Random.value);
            }
            else
            {
                var red   = Mathf.Lerp(ColorFrom.r, ColorTo.r, Random.value);
                var green = Mathf.Lerp(ColorFrom.g, ColorTo.g, Random.value);
                var blue  = Mathf.Lerp(ColorFrom.b, ColorTo.b, Random.value);
                var alpha = Mathf.Lerp(ColorFrom.a, ColorTo.a, Random.value);
                return new Color(red, green, blue, alpha);
            }
        }


        void SetColors(bool instantiate)
        {
            // Restoring SourceMesh first makes each new copy start from the unpainted mesh; with
            // none set, the filter's current mesh becomes the source.
            if (SourceMesh)
            {
                gameObject.GetComponent<MeshFilter>().sharedMesh = SourceMesh;
            }
            else
            {
                SourceMesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
            }

            Color color = GetColor();

            new ObjectVertexColors()
            {
                GameObject             = gameObject,
                Color                  = color,
                InstantiateNewMesh     = instantiate,
                MarkNoLogerReadable    = MarkNoLogerReadable,
                OptimizeIfCopied       = OptimizeIfCopied
            }.Set();
        }

        public void UpdateMeshColors()
        {
            SetColors(InstantiateNewMesh);
        }
        #endregion
        #region MonoBehaviour

        public void Start()
        {
            SetColors(true);
        }
        /// <summary>
        /// Unity calls OnEnable before Start on first activation, so two copies are painted then
        /// and the Start color is the one left on the filter.
        /// </summary>
        public void OnEnable()
        {
            SetColors(true);
        }
        public void OnDisable()
        {
            if (SourceMesh)
            {
                gameObject.GetComponent<MeshFilter>().sharedMesh = SourceMesh;
            }
            // Cleared so the next OnEnable takes the just-restored filter mesh as its source
            // again.
            SourceMesh = null;
        }
        #endregion
    }
}
