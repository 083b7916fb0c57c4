/*
 * Builds the usual Image mesh, then gives every vertex a second UV set that maps the mesh's own
 * bounding box onto 0–1, whatever sprite UVs the base image produced.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils.UiGraphics
{
	/// <summary>Simple image that correctly fills uv1(0-1).</summary>
	public class ImageUv1 : Image
	{
		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			base.OnPopulateMesh(toFill);

			// With no vertices there is nothing to measure or remap.
			int count = toFill.currentVertCount;
			if (count > 0)
			{
				//获取矩形的大小
				UIVertex[] verts = new UIVertex[count];
				int i;
				for (i = 0; i < count; ++i)
				{
					toFill.PopulateUIVertex(ref verts[i], i);
				}
				UIVertex vertex = verts[0];
				float xMax, yMax;
				float xMin = xMax = vertex.position.x;
				float yMin = yMax = vertex.position.y;
				for (i = 1; i < count; ++i)
				{
					vertex = verts[i];
					float x = vertex.position.x;
					float y = vertex.position.y;
					if (x < xMin) { xMin = x; }
					else if (x > xMax) { xMax = x; }
					if (y < yMin) { yMin = y; }
					else if (y > yMax) { yMax = y; }
				}

				//设置这个新的UV
				for (i = 0; i < count; ++i)
				{
					vertex = verts[i];
					// InverseLerp returns 0 when min equals max, so a flat mesh gets 0 on that
					// axis; e.g. xMin -50, xMax 50 and x 25 give 0.75.
					vertex.uv1 = new Vector2(Mathf.InverseLerp(xMin, xMax, vertex.position.x),
						Mathf.InverseLerp(yMin, yMax, vertex.position.y));
					toFill.SetUIVertex(vertex, i);
				}
			}
		}
	}
}
