/*
 * Line-render component that samples PointsNum evenly spaced points along a BezierSpline on the
 * same GameObject and always asks for continuous generation.
 */
using WELVALIO.Scripts;
using UnityEngine;
using MeshGenerate;

namespace MeshGenerate.LineRender
{
    [AddComponentMenu("Mesh Generators/LineRender Multi-Segment")]
    public class MultiSegmentLineRender : BaseMono
    {
        [Header("We take points from BezierSpline script")]
        public int PointsNum;

        public override Vector3[] LinePoints()
        {
            BezierSpline spline =  gameObject.GetComponent<BezierSpline>();
            Vector3[] points = new Vector3[PointsNum];

            for (int i = 0; i < PointsNum; i++)
            {
                // Ratios run from 0 to 1 inclusive, so both spline ends are sampled; with
                // PointsNum 5 they are 0, 0.25, 0.5, 0.75 and 1.
                float ratio = (float)i / (PointsNum - 1);
                points[i] = spline.GetPoint(ratio);
            }

            return points;
        }

        public override MeshGenerator.GenerationModes GenerationMode()
        {
            return MeshGenerator.GenerationModes.ForceContinious;
        }
    }
}
