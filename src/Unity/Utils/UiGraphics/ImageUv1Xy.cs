/*
 * Draws the plain Graphic quad and writes the same uv1 (X, Y) on every vertex, so the whole mesh
 * carries one value picked by the two 0–1 fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils.UiGraphics
{
	/// <summary>Simple image that can modify the UVs.</summary>
	public class ImageUv1Xy : Graphic
	{
		[Range(0, 1)] public float X;
		[Range(0, 1)] public float Y;

		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			base.OnPopulateMesh(toFill);

			UIVertex newVertex = UIVertex.simpleVert;
			for (int i = 0, count = toFill.currentVertCount; i < count; ++i)
			{
				// Copies each vertex out, replaces only uv1 and writes it back; position, color
				// and uv0 stay as the base built them.
				toFill.PopulateUIVertex(ref newVertex, i);
				Vector2 v = newVertex.uv1;
				v.Set(X, Y);
				newVertex.uv1 = v;
				toFill.SetUIVertex(newVertex, i);
			}
		}
	}
}
