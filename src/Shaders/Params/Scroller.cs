/*
 * Serializable texture scroller: each Scroll call moves a TextureTransform's offset by speed times
 * SpeedScale times tiling times Time.deltaTime and returns the transform as a Vector4.
 */
using UnityEngine;

namespace Shaders.Params
{
	[System.Serializable]
	public class Scroller
	{
		public TextureTransform Transform = new TextureTransform( 1, 1, 0, 0 );
		public Vector2 ScrollSpeeds = new Vector2( 1, 1 );
		public float SpeedScale = 1;

		public static Vector2 GetOffset( Vector2 scrollSpeeds, Vector2 tiling, Vector2 prevOffset, float timePos)
		{
			Vector2 offset = prevOffset;
			// Positive speeds move the offset in the negative direction.
			offset -= Vector2.Scale( scrollSpeeds, tiling ) * timePos;
			// Subtracts the nearest integer so the offset stays near zero however long scrolling
			// runs; for example, -1.3 becomes -0.3.
			offset -= new Vector2(Mathf.Round( offset.x ), Mathf.Round(offset.y));
			return offset;
		}

		public static Vector2 GetOffset( Vector2 scrollSpeeds, TextureTransform prevTransform, float timePos)
		{
			return GetOffset( scrollSpeeds, prevTransform.Tiling, prevTransform.Offset, timePos);
		}

		public Vector4 Scroll()
		{
			Transform.Offset = GetOffset( ScrollSpeeds * SpeedScale, Transform, Time.deltaTime );
			return Transform.TransformVector;
		}
	}
}
