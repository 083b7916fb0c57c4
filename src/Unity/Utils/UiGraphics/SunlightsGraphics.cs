/*
 * Draws a fan of Count light rays around the RectTransform's pivot, each a single triangle running
 * from the pivot out past the rect. OnPopulateMesh recomputes the shared sizes, then
 * CreateOneLight appends three vertices and one triangle per ray. Subclasses turn the fan by
 * overriding AngleOffset and marking vertices dirty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils.UiGraphics
{
	/// <summary>Sunlights back panel.</summary>
	public class SunlightsGraphics : MaskableGraphic
	{
		public Color Color1 = Color.white;
		public Color Color2 = Color.white;
		public Color Color3 = Color.white;
		public int Count = 7;
		public float Size;
		public float StartAngle;

		/// <summary>
		/// Static scratch vertex shared by every instance; each use sets color and position first,
		/// and its other fields keep their simpleVert values.
		/// </summary>
		private static UIVertex _tmpVertex = UIVertex.simpleVert;

		private float _halfSize;
		private float _deltaAngle;
		private float _radius;

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			_halfSize = Size*0.5f;
			// For example, Count 7 gives about 0.898 radians between rays; with Count 0 the loop
			// below adds nothing.
			_deltaAngle = (float) (2*Mathf.PI)/Count;

			Rect r = rectTransform.rect;
			float xR = Mathf.Max(Mathf.Abs(r.xMin), Mathf.Abs(r.xMax));
			float yR = Mathf.Max(Mathf.Abs(r.yMin), Mathf.Abs(r.yMax));
			// Distance from the pivot to the farthest corner, so ray tips lie at or outside the
			// rect; e.g. x -50..50 and y -30..30 give sqrt(3400), about 58.3.
			_radius = Mathf.Sqrt(xR*xR + yR*yR);

			vh.Clear();
			for (int i = 0; i < Count; ++i)
			{
				CreateOneLight(i, vh);
			}
		}

		private void CreateOneLight(int i, VertexHelper vh)
		{
			_tmpVertex.color = Color1;
			_tmpVertex.position = Vector3.zero;
			vh.AddVert(_tmpVertex);

			float angleOffset = AngleOffset;
			float angle = StartAngle + angleOffset + i*_deltaAngle;
			Vector3 c = new Vector3(Mathf.Cos(angle)*_radius, Mathf.Sin(angle)*_radius);
			_tmpVertex.color = Color2;
			// The two tip corners sit halfSize either side of c along its perpendicular, giving a
			// base Size wide; with radius 0, c and its normalized perpendicular are zero and the
			// triangle collapses.
			_tmpVertex.position = c + new Vector3(-c.y, c.x).normalized*_halfSize;
			vh.AddVert(_tmpVertex);

			_tmpVertex.color = Color3;
			_tmpVertex.position = c + new Vector3(c.y, -c.x).normalized*_halfSize;
			vh.AddVert(_tmpVertex);

			// These indices hold only because vh.Clear() ran first and each ray adds exactly three
			// vertices.
			int index = i*3;
			vh.AddTriangle(index, index + 1, index + 2);
		}

		protected virtual float AngleOffset
		{
			get { return 0; }
		}

		/// <summary>
		/// Context menu entry that forces a mesh rebuild after fields are edited.
		/// </summary>
		[ContextMenu("Update")]
		public void Recreate()
		{
			SetVerticesDirty();
		}
	}
}
