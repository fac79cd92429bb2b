// Stand-in for Dreamteck Splines: a spline of points evaluated by linear interpolation, and the SplineUser that reads it.
using UnityEngine;

namespace Dreamteck.Splines
{
    public struct SplinePoint
    {
        public Vector3 position;
        public SplinePoint(Vector3 position) { this.position = position; }
    }

    public class SplineComputer : MonoBehaviour
    {
        [SerializeField] SplinePoint[] points = new SplinePoint[0];

        public void SetPoints(SplinePoint[] points) { this.points = points ?? new SplinePoint[0]; }

        public Vector3 EvaluatePosition(double percent)
        {
            if (points.Length == 0) return transform.position;
            if (points.Length == 1) return points[0].position;
            // Neighbouring points are joined by straight lines here, whereas Dreamteck Splines
            // evaluates a curve of the computer's spline type through them.
            float p = Mathf.Clamp01((float)percent) * (points.Length - 1);
            int i = Mathf.Min((int)p, points.Length - 2);
            return Vector3.Lerp(points[i].position, points[i + 1].position, p - i);
        }
    }

    public class SplineUser : MonoBehaviour
    {
        public SplineComputer spline;

        public Vector3 EvaluatePosition(double percent)
        {
            return spline != null ? spline.EvaluatePosition(percent) : transform.position;
        }
    }
}
