/*
 * UI graphic that draws one small textured quad at even spacing along the BezierSpline on the same
 * object. OnPopulateMesh builds a distance table for the curve and steps the parameter t from 0 by
 * a fixed distance until it passes 1. At each step it adds a quad centred on the curve point,
 * mapped to the sprite's region of its texture.
 */
using System;
using WELVALIO.Scripts;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game.Ui {
	
	[RequireComponent(typeof (BezierSpline))]
	public class SplineGraphics : MaskableGraphic {
		/// <summary>
		/// Shared scratch buffer, refilled for each quad before it is passed to the VertexHelper.
		/// </summary>
		private static readonly UIVertex[] TmpVertices = new UIVertex[4];
		private static UIVertex _tmpVertex = UIVertex.simpleVert;

		[SerializeField]
		private Sprite _sprite;

		private float _distance;
		
		public float Distance = 17;
		public float PointWidth = 8;
		public float PointHeight = 8;

		public Sprite Sprite {
			get { return _sprite; }
			set {
				// The graphic is marked dirty only on a real change, so assigning the same sprite
				// does not rebuild.
				if (_sprite != value) {
					_sprite = value;
					SetAllDirty();
				}
			}
		}

		public override Texture mainTexture {
			// Without a sprite, the default white texture is used and the quads show as plain
			// colour.
			get { return _sprite == null ? s_WhiteTexture : _sprite.texture; }
		}

		protected override void OnPopulateMesh(VertexHelper vh) {
			var spline = GetComponent<BezierSpline>();
			if (spline == null) {
				throw new ArgumentException("Need component BezierSpline");
			}
			// Spacing scales with screen width; for example, Distance 17 on a 2800-wide screen
			// gives 17/1400*2800 = 34.
			_distance = Distance / (1400) * Screen.width;
			if (_distance <= 0) {
				throw new ArgumentException("Distance must be > 0");
			}
			Vector3[] points = spline.Points;
			if (points == null || points.Length < 4) {
				throw new ArgumentException("Need bezier points");
			}
			var table = new CurveDistanceTable();
			// Sampled at ten points per control point, so four points give 40 samples.
			table.Init(points.Length * 10, spline.GetPoint);
			
			var uvs = CreateUvs();
			vh.Clear();
			// GetTimeMoveByDist advances t by about _distance along the curve, and the loop ends
			// once t exceeds 1.
			for (float t = 0; t <= 1; t = table.GetTimeMoveByDist(t, _distance)) {
				CreateQuadAt(spline.GetPoint(t), vh, uvs);
			}
		}

		/// <summary>
		/// Corners are ordered top-left, top-right, bottom-right, bottom-left, matching the vertex
		/// order in CreateQuadAt.
		/// </summary>
		private Vector2[] CreateUvs() {
			var uvs = new Vector2[4];
			if (_sprite == null) {
				uvs[0] = new Vector2(0, 1);
				uvs[1] = new Vector2(1, 1);
				uvs[2] = new Vector2(1, 0);
				uvs[3] = new Vector2(0, 0);
			} else {
				var texture = mainTexture;
				Rect rect = _sprite.textureRect;
				int width = texture.width;
				int height = texture.height;
				// Normalizes the sprite's pixel rect by texture size; for example, x from 64 to
				// 128 in a 256-wide atlas gives u from 0.25 to 0.5.
				uvs[0] = new Vector2(rect.xMin/width, rect.yMax/height);
				uvs[1] = new Vector2(rect.xMax/width, rect.yMax/height);
				uvs[2] = new Vector2(rect.xMax/width, rect.yMin/height);
				uvs[3] = new Vector2(rect.xMin/width, rect.yMin/height);
			}
			return uvs;
		}

		private void CreateQuadAt(Vector3 worldPos, VertexHelper vh, Vector2[] uvs) {
			// Spline points are in world space and vertices are local, so the point is converted
			// and z is dropped.
			Vector3 pos = transform.InverseTransformPoint(worldPos);

			var halfW = PointWidth*0.5f;
			var halfH = PointHeight*0.5f;
			_tmpVertex.color = color;
			_tmpVertex.position = new Vector3(pos.x - halfW, pos.y + halfH, 0);
			_tmpVertex.uv0 = uvs[0];
			TmpVertices[0] = _tmpVertex;
			
			_tmpVertex.position = new Vector3(pos.x + halfW, pos.y + halfH, 0);
			_tmpVertex.uv0 = uvs[1];
			TmpVertices[1] = _tmpVertex;
			
			_tmpVertex.position = new Vector3(pos.x + halfW, pos.y - halfH, 0);
			_tmpVertex.uv0 = uvs[2];
			TmpVertices[2] = _tmpVertex;
			
			_tmpVertex.position = new Vector3(pos.x - halfW, pos.y - halfH, 0);
			_tmpVertex.uv0 = uvs[3];
			TmpVertices[3] = _tmpVertex;
			
			vh.AddUIVertexQuad(TmpVertices);
		}

		[ContextMenu("Update")]
		public void Recreate() {
			SetVerticesDirty();
		}
	}
}
