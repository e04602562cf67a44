/*
 * Holds road-level settings for AI traffic built on a Curvy spline: roadways, lane defaults, a
 * speed limit, and lists of index ranges that mark arcs and speed-limit overrides. IndexRange
 * stores a pair of point indices. SpeedLimitOverride adds a limit to that range, and Arc adds
 * world-space end positions plus a gap measure between arcs. The static CreateDisplacedSpline
 * builds or reuses a spline whose control points are shifted sideways from a base spline by a
 * fixed amount.
 */
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;

public class MGAiRoad : MonoBehaviour
{
    [System.Serializable]
    public class IndexRange
    {
        public int startPointIndex;
        public int endPointIndex;

        public IndexRange(int startIndex, int endIndex)
        {
            startPointIndex = startIndex;
            endPointIndex = endIndex;
        }

        /// <summary>
        /// Returns the midpoint of the two indices on x, with y and z at zero. For example, indices
        /// 4 and 10 give (7, 0, 0). The result lives in index space, not world space.
        /// </summary>
        public Vector3 GetPosition()
        {
            return new Vector3(0.5f * (startPointIndex + endPointIndex), 0f, 0f);
        }
    }

    [System.Serializable]
    public class SpeedLimitOverride : IndexRange
    {
        public float speedLimit;

        public SpeedLimitOverride(float speedLimit, int startIndex, int endIndex) : base(startIndex, endIndex)
        {
            this.speedLimit = speedLimit;
        }
    }

    [System.Serializable]
    public class Arc : IndexRange
    {
        public Vector3 startPointPos;
        public Vector3 endPointPos;

        public Arc(int startIndex, int endIndex, Vector3 startPoint, Vector3 endPoint) : base(startIndex, endIndex)
        {
            startPointPos = startPoint;
            endPointPos = endPoint;
        }

        /// <summary>
        /// Measures from this arc's end point to the other arc's start point, so the order matters:
        /// a.Distance(b) and b.Distance(a) generally differ.
        /// </summary>
        public float Distance(Arc other)
        {
            return Vector3.Distance(endPointPos, other.startPointPos);
        }
    }

    public float roadwaySeparation;

    public CurvySpline mainRoadSpline;

    public List<MGAIRoadway> roadways;

    public int roadwayCount = 1;

    public int defaultLaneCount = 2;

    public float defaultLaneSeparation = 5.2f;

    public float speedLimit = 10f;

    [Tooltip("Jeśli kolejne punkty mesha są bliżej siebie niż ten dystans, algorytm uzna, że punkty te należą do wspólnego łuku")]
    public float thresholdDistance = 120f;

    [Tooltip("Jeśli końce łuków są bliżej do siebie niż ten dystans, to powinny znaleźć się pod jednym limitem prędkości")]
    public float maxDistToMergeArcs = 800f;

    public int minArcPoints = 4;

    public List<SpeedLimitOverride> speedLimitOverrides = new List<SpeedLimitOverride>();

    public List<Arc> arcs = new List<Arc>();

    public bool autoFlip = true;

    public bool isAiEnabled = true;
    public bool isNavigationEnabled = true;

    /// <summary>
    /// Without a target, a new GameObject is created at the base spline's position and given a
    /// CurvySpline. With a target, its points are reused and the count is trimmed or extended to
    /// match the base spline.
    /// </summary>
    public static CurvySpline CreateDisplacedSpline(CurvySpline baseSpline, float displacement, string name, CurvySpline targetSpline = null)
    {
        if (targetSpline == null)
        {
            var go = new GameObject();

            go.transform.position = baseSpline.transform.position;

            targetSpline = go.AddComponent<CurvySpline>();
        }

        targetSpline.name = name;

        // Surplus target points are deleted from the last index backward, so indices still to be
        // deleted stay valid. For example, 7 target points against 5 base points deletes indices 6
        // and then 5.
        if (targetSpline.ControlPointCount > baseSpline.ControlPointCount)
        {
            for (int i = targetSpline.ControlPointCount - 1; i > baseSpline.ControlPointCount - 1; i--)
            {
                targetSpline.Delete(targetSpline[i]);
            }
        }

        for (int i = 0; i < baseSpline.ControlPointCount; i++)
        {
            var cp = baseSpline.ControlPoints[i];
            // The offset direction is the tangent rotated 90 degrees about the spline's rotated up
            // vector at that point, scaled by displacement. The sign of displacement picks the
            // side.
            var position = cp.position + Quaternion.AngleAxis(90, baseSpline.GetRotatedUp(cp.TF)) * baseSpline.GetTangent(cp.TF) * displacement;

            if (i < targetSpline.ControlPointCount)
            {
                targetSpline.ControlPoints[i].position = position;
            }
            else
            {
                var newCP = targetSpline.Add();
                newCP.position = position;
            }

            // Handle settings are copied as-is from the matching base point, after the position
            // has been set or the point added.
            targetSpline.ControlPoints[i].AutoHandles = cp.AutoHandles;
            targetSpline.ControlPoints[i].HandleIn = cp.HandleIn;
            targetSpline.ControlPoints[i].HandleOut = cp.HandleOut;
        }

        targetSpline.CheckTransform = false;

        return targetSpline;
    }
}
