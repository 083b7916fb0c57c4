/*
 * Line-render component whose line is just the two Inspector points StartPosition and EndPosition,
 * by default the origin and one unit up on Y, and which always asks for one-segment generation.
 */
using WELVALIO.Scripts;
using UnityEngine;
using MeshGenerate;

namespace MeshGenerate.LineRender
{
    [AddComponentMenu("Mesh Generators/LineRender Single-Segment")]
    public class SingleSegmentLineRender : BaseMono
    { 
        [Space(10)]
        public Vector3 StartPosition = new Vector3(0f, 0f, 0f);
        public Vector3 EndPosition = new Vector3(0f, 1f, 0f);


        public override Vector3[] LinePoints()
        {
            return new Vector3[] { StartPosition, EndPosition };
        }

        public override MeshGenerator.GenerationModes GenerationMode()
        {
            return MeshGenerator.GenerationModes.ForceOneSegment;
        }
    }
}
