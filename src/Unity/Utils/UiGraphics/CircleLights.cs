/*
 * Draws PartsAmount groups of square sprite quads on a circle of Radius around the local origin.
 * Group starts are spaced evenly, 360/PartsAmount degrees apart. Within a group, each quad sits
 * AngleDistanceBetweenElements degrees further counter-clockwise and is ScaleStep times smaller
 * than the one before. Every quad uses the graphic's colour and the sprite's outer UV rect.
 * Recreate, also offered on the context menu, marks the vertices dirty so the mesh is rebuilt.
 */
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace Unity.Utils.UiGraphics
{
    public class CircleLights : MaskableGraphic
    {
        public float Radius;

        public int PartsAmount = 4;

        public int ParticlesInOnePart = 5;

        public float AngleDistanceBetweenElements = 5f;

        public float ParticleSize = 25.6f;

        public float ScaleStep = 0.84f;

        public Sprite sprite;

        private readonly UIVertex[] _quad = new UIVertex[4];

        private Vector4 _uv;

        private bool _inited;

        public override Texture mainTexture
        {
            get
            {
                return sprite == null ? null : sprite.texture;
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            if (!_inited)
            {
                // The UV rect is read on the first mesh build only, and a missing sprite gives
                // all-zero UVs.
                _uv = sprite == null ? Vector4.zero : DataUtility.GetOuterUV(sprite);
                _inited = true;
            }

            // Example: PartsAmount 4 starts the groups at 0, 90, 180 and 270 degrees.
            float startDegrees = 360f / PartsAmount;

            for (int i = 0; i < PartsAmount; i++)
            {
                CreateOnePart(i * startDegrees, vh);
            }
        }

        private void CreateOnePart(float startDegrees, VertexHelper vh)
        {
            float a = startDegrees * Mathf.Deg2Rad;
            float a2 = AngleDistanceBetweenElements * Mathf.Deg2Rad;
            // h is half the quad side. With the defaults, the five quads have half-sizes of about
            // 12.8, 10.75, 9.03, 7.59 and 6.37 at 0, 5, 10, 15 and 20 degrees past the group
            // start.
            float h = ParticleSize * 0.5f;
            for (int i = 0; i < ParticlesInOnePart; i++)
            {
                var pv = new Vector2
                {
                    x = Radius * Mathf.Cos(a),
                    y = Radius * Mathf.Sin(a)
                };

                // Corners go bottom-left, top-left, top-right, bottom-right, each paired with the
                // matching min/max corner of the UV rect. One array is reused for every quad.
                UIVertex uiv = this._quad[0];
                uiv.color = this.color;
                uiv.position = new Vector3(pv.x - h, pv.y - h);
                uiv.uv0 = new Vector2(_uv.x, _uv.y);
                this._quad[0] = uiv;
                uiv = this._quad[1];
                uiv.color = this.color;
                uiv.position = new Vector3(pv.x - h, pv.y + h);
                uiv.uv0 = new Vector2(_uv.x, _uv.w);
                this._quad[1] = uiv;
                uiv = this._quad[2];
                uiv.color = this.color;
                uiv.position = new Vector3(pv.x + h, pv.y + h);
                uiv.uv0 = new Vector2(_uv.z, _uv.w);
                this._quad[2] = uiv;
                uiv = this._quad[3];
                uiv.color = this.color;
                uiv.position = new Vector3(pv.x + h, pv.y - h);
                uiv.uv0 = new Vector2(_uv.z, _uv.y);
                this._quad[3] = uiv;

                vh.AddUIVertexQuad(_quad);

                a += a2;
                h *= ScaleStep;
            }
        }

        [ContextMenu("Update")]
        public void Recreate()
        {
            this.SetVerticesDirty();
        }
    }
}
