/*
 * Builds flat ring or arc meshes in the XZ plane (y = 0) into a caller-supplied Unity Mesh,
 * sweeping from startAngle to endAngle in degrees. Each angular segment becomes its own unshared
 * quad, indexed as two triangles. CreateRing3Layer also splits every segment into three radial
 * bands, so a border part of the texture can be mapped on both rims. Each call replaces the target
 * mesh's data.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BelriNex.Unity.Game.Common
{
public class MeshRing 
{
	public MeshRing()
	{
	}
	
	public static void CreateRing(Mesh targetMesh, float radiusOuter, float radiusInner, float maxSegmentLength, float startAngle = 0.0f, float endAngle=360.0f)
	{
		startAngle *= Mathf.Deg2Rad;
		endAngle *= Mathf.Deg2Rad;
		
		// Segments come to about half of maxSegmentLength along the outer arc, with at least 8: a
		// full circle with radiusOuter 10 and maxSegmentLength 1 gives ceil(2 * 6.283 * 10 / 1) =
		// 126 segments of about 0.5 each.
		int segmentCount = Mathf.Max(8, Mathf.CeilToInt(2f * (endAngle - startAngle) * radiusOuter/maxSegmentLength));
		
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		float dAngle = (endAngle - startAngle) / segmentCount;
		Vector3 tPrevOuter = new Vector3();
		Vector3 tPrevInner = new Vector3();
		int i;
		// Runs segmentCount + 1 times: the first pass only records the start edge, and each later
		// pass adds one quad from the previous edge, for 4 * segmentCount vertices.
		for (i = 0;i <= segmentCount; i++)
		{
			float angle = startAngle + i*dAngle;
			float sin = Mathf.Sin(angle);
			float cos = Mathf.Cos(angle);
			// outer is placed at radiusInner and inner at radiusOuter; with the UVs below, v is 0
			// on radiusInner and 1 on radiusOuter, and u is 0 on the previous edge and 1 on the
			// current one.
			Vector3 outer = new Vector3(cos*radiusInner, 0, sin*radiusInner);
			Vector3 inner = new Vector3(cos*radiusOuter, 0, sin*radiusOuter);
			
			if (i > 0)
			{
				uvs.Add(new Vector2(0, 0));
				uvs.Add(new Vector2(0, 1));
				uvs.Add(new Vector2(1, 0));
				uvs.Add(new Vector2(1, 1));
				
				vertices.Add(tPrevOuter);
				vertices.Add(tPrevInner);
				vertices.Add(outer);
				vertices.Add(inner);
			}
			
			tPrevOuter = outer;
			tPrevInner = inner;
		}
		//triangles
		int[] triangles = new int[vertices.Count / 4 * 6];
		int j = 0, n = 0;
		while (j < triangles.Length)
		{
			// Indices n and n+2 lie on radiusInner (previous, current) and n+1 and n+3 on
			// radiusOuter; this winding faces +Y when endAngle exceeds startAngle.
			triangles[j++] = n;
			triangles[j++] = n+2;
			triangles[j++] = n+1;
			triangles[j++] = n+1;
			triangles[j++] = n+2;
			triangles[j++] = n+3;
			n += 4;
		}
		
		// Clearing first drops old triangle indices that could point past a shorter new vertex
		// array; vertices go in before uv and triangles, which must match them.
		targetMesh.Clear();
		targetMesh.vertices = vertices.ToArray();
		targetMesh.uv = uvs.ToArray();
		targetMesh.triangles = triangles;
	}
	
	//borderVOffset: смещение mapping'а border'а относительно концов (offset, offset), (1-offset, 1-offset)
	public static void CreateRing3Layer(Mesh targetMesh, float radiusOuter, float radiusInner, float borderRadius, float borderVOffset, float maxSegmentLength, float startAngle = 0.0f, float endAngle=360.0f)
	{
		startAngle *= Mathf.Deg2Rad;
		endAngle *= Mathf.Deg2Rad;
		
		int segmentCount = Mathf.Max(8, Mathf.CeilToInt(2f * (endAngle - startAngle) * radiusOuter / maxSegmentLength));
		// Keeps each border band just under half the ring width so the middle band stays positive:
		// outer 10, inner 8, border 1.5 gives 2 / 2.0001 ≈ 0.99995.
		if (radiusOuter - radiusInner < borderRadius * 2f) borderRadius = (radiusOuter - radiusInner) / 2.0001f;
		
		float radiusInnerBorderInner = radiusInner + borderRadius;
		float radiusOuterBorderOuter = radiusOuter - borderRadius;
		
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		float dAngle = (endAngle - startAngle) / segmentCount;
		Vector3 tPrevInner = new Vector3();
		Vector3 tPrevInnerBorderInner = new Vector3();
		Vector3 tPrevOuterBorderOuter = new Vector3();
		Vector3 tPrevOuter = new Vector3();
		int i;
		for (i = 0;i <= segmentCount; i++)
		{
			float angle = startAngle + i*dAngle;
			float sin = Mathf.Sin(angle);
			float cos = Mathf.Cos(angle);
			Vector3 inner = new Vector3(cos*radiusInner, 0, sin*radiusInner);
			Vector3 innerBorderInner = new Vector3(cos*radiusInnerBorderInner, 0, sin*radiusInnerBorderInner);
			Vector3 outerBorderOuter = new Vector3(cos*radiusOuterBorderOuter, 0, sin*radiusOuterBorderOuter);
			Vector3 outer = new Vector3(cos*radiusOuter, 0, sin*radiusOuter);
			
			if (i > 0)
			{
				uvs.Add(new Vector2(0, 0));
				uvs.Add(new Vector2(0, borderVOffset));
				uvs.Add(new Vector2(0, 1f - borderVOffset));
				uvs.Add(new Vector2(0, 1));
				uvs.Add(new Vector2(1, 0));
				uvs.Add(new Vector2(1, borderVOffset));
				uvs.Add(new Vector2(1, 1f - borderVOffset));
				uvs.Add(new Vector2(1, 1));
				
				vertices.Add(tPrevInner);
				vertices.Add(tPrevInnerBorderInner);
				vertices.Add(tPrevOuterBorderOuter);
				vertices.Add(tPrevOuter);
				vertices.Add(inner);
				vertices.Add(innerBorderInner);
				vertices.Add(outerBorderOuter);
				vertices.Add(outer);
			}
			
			tPrevInner = inner;
			tPrevInnerBorderInner = innerBorderInner;
			tPrevOuterBorderOuter = outerBorderOuter;
			tPrevOuter = outer;
		}
		//triangles
		int[] triangles = new int[vertices.Count / 8 * 18];
		int j = 0, n = 0;
		while (j < triangles.Length)
		{
			// k is the band between the k-th and (k+1)-th radius, inner border to outer border;
			// vertex k + 4 is the same radius on the current edge, so a segment takes 3 × 6 = 18
			// indices.
			for (int k = 0; k < 3; k++)
			{
				triangles[j++] = n+k;
				triangles[j++] = n+k+4;
				triangles[j++] = n+k+1;
				triangles[j++] = n+k+1;
				triangles[j++] = n+k+4;
				triangles[j++] = n+k+5;
			}
			n += 8;
		}
		
		targetMesh.Clear();
		targetMesh.vertices = vertices.ToArray();
		targetMesh.uv = uvs.ToArray();
		targetMesh.triangles = triangles;
	}
}
}
