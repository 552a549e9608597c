/*
 * Rebuilds a vegetation mask's node list by sampling the spline at evenly spaced t values.
 */
using AwesomeTechnologies;
using UnityEngine;

namespace SplineArtist
{
    public class SplineVegetationMask : SplineExtension
    {
        public VegetationMask mask;

        [Range(1, 10)]
        public float pointDistance = 2;

        private Vector3 curPos;
        private Vector3 prevPos;

        public override void UpdateExtension()
        {
            base.UpdateExtension();

            if (!mask)
                return;

            mask.ClearNodes();

            //Use between 2..N points along the span of the track
            int numPoints = Mathf.CeilToInt(spline.length / pointDistance);
            // A 9-unit spline with pointDistance 2 gives ceil(4.5) = 5 samples, at t = 0, 0.25,
            // 0.5, 0.75 and 1. The minimum of 2 keeps numPoints - 1 above zero.
            numPoints = Mathf.Max(2, numPoints);

            for (int i = 0; i < numPoints; i++)
            {
                 var point = spline.GetPoint((float)i / (numPoints - 1), spline.equalize, false, false);
                mask.AddNodeToEnd(point.position);
            }

            mask.UpdateVegetationMask();
        }
    }
}
