/*
 * Piecewise-linear copy of a Curvy spline's control points. Each point stores its distance along
 * the source spline and an evenly spaced tf, so lookups need no further Curvy queries. The
 * interpolation, tangent and conversion methods all scan for the first point whose tf or distance
 * reaches the query, then blend linearly with the point before it. GetProjectionLaneDistance finds
 * the nearest control point and narrows down the along-lane distance of a position by repeated
 * halving.
 */
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;

[System.Serializable]
public class MGLinearSpline
{
    [System.Serializable]
    public class ControlPoint
    {
        public Vector3 position;
        /// <summary>
        /// Arc distance from the start of the source spline, so Length is the last point's value.
        /// </summary>
        public float distance;
        public float tf;

        public ControlPoint(Vector3 pos, float dist, float tf)
        {
            position = pos;
            distance = dist;
            this.tf = tf;
        }
    }

    float mLength;
    public List<ControlPoint> mControlPoints;

    public MGLinearSpline(CurvySpline baseSpline)
    {
        mControlPoints = new List<ControlPoint>();

        if (baseSpline == null || baseSpline.Length == 0)
            return;

        for (int i = 0; i < baseSpline.ControlPoints.Count; i++)
        {
            try
            {
                // The tf comes from the index, not the distance. Five points get 0, 0.25, 0.5,
                // 0.75 and 1 even when the segments differ in length.
                var tf = (float)i / (baseSpline.ControlPoints.Count - 1);
                var dist = baseSpline.TFToDistance(baseSpline.ControlPoints[i].TF);
                mControlPoints.Add(new ControlPoint(baseSpline.ControlPoints[i].position, dist, tf));
            }
            catch (System.Exception)
            {
                Debug.Log("Curvy Spline Error.");
            }
        }
    }

    public float Length
    {
        get
        {
            return mControlPoints.Count > 0 ? mControlPoints[mControlPoints.Count - 1].distance : 0;
        }
    }

    /// <summary>
    /// Example: points at tf 0, 0.5 and 1 with x 0, 10 and 30. For tf 0.75 the match is i = 2,
    /// giving 10 + 20 * 0.25 / 0.5 = 20. Queries at or below the first tf return the first point.
    /// </summary>
    public Vector3 Interpolate(float tf)
    {
        if (mControlPoints.Count == 0)
            return Vector3.zero;

        if (tf >= 1f)
            return mControlPoints[mControlPoints.Count - 1].position;

        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].tf >= tf)
            {
                if (i == 0)
                    return mControlPoints[0].position;

                var closest = mControlPoints[i - 1];
                var furthest = mControlPoints[i];

                return closest.position + (furthest.position - closest.position) * (tf - closest.tf) / (furthest.tf - closest.tf);
            }
        }

        return mControlPoints[mControlPoints.Count - 1].position;
    }

    public Vector3 InterpolateByDistance(float dist)
    {
        if (mControlPoints.Count == 0)
            return Vector3.zero;

        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].distance >= dist)
            {
                if (i == 0)
                    return mControlPoints[0].position;

                var closest = mControlPoints[i - 1];
                var furthest = mControlPoints[i];

                return closest.position + (furthest.position - closest.position) * (dist - closest.distance) / (furthest.distance - closest.distance);
            }
        }

        // Distances beyond Length return the last point.
        return mControlPoints[mControlPoints.Count - 1].position;
    }

    /// <summary>
    /// Returns the direction of the segment holding tf, constant along that segment. It returns
    /// zero only when tf exceeds every point's tf.
    /// </summary>
    public Vector3 GetTangent(float tf)
    {
        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].tf >= tf)
            {
                if (i == 0)
                    return (mControlPoints[1].position - mControlPoints[0].position).normalized;

                var closest = mControlPoints[i - 1];
                var furthest = mControlPoints[i];

                return (furthest.position - closest.position).normalized;
            }
        }

        return Vector3.zero;
    }

    public Vector3 GetTangentByDistance(float dist)
    {
        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].distance >= dist)
            {
                if (i == 0)
                    return (mControlPoints[1].position - mControlPoints[0].position).normalized;

                var closest = mControlPoints[i - 1];
                var furthest = mControlPoints[i];

                return (furthest.position - closest.position).normalized;
            }
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Inverse of TFToDistance within a segment. Results are clamped to 0 at or before the start
    /// and to 1 past the end.
    /// </summary>
    public float DistanceToTF(float dist)
    {
        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].distance >= dist)
            {
                if (i == 0)
                    return 0f;

                var closest = mControlPoints[i - 1];
                var furthest = mControlPoints[i];

                return closest.tf + (furthest.tf - closest.tf) * (dist - closest.distance) / (furthest.distance - closest.distance);
            }
        }

        return 1f;
    }

    public float TFToDistance(float tf)
    {
        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].tf >= tf)
            {
                if (i == 0)
                    return 0;

                var closest = mControlPoints[i - 1];
                var furthest = mControlPoints[i];

                return closest.distance + (furthest.distance - closest.distance) * (tf - closest.tf) / (furthest.tf - closest.tf);
            }
        }

        return Length;
    }

    /// <summary>
    /// Considers control points only, not points between them. An empty spline yields
    /// float.MaxValue in every component.
    /// </summary>
    public Vector3 GetClosestPoint(Vector3 pos)
    {
        if (mControlPoints.Count == 0)
            return Vector3.one * float.MaxValue;

        var closestPoint = mControlPoints[0].position;
        var dist = Vector3.Distance(pos, closestPoint);

        for (int i = 1; i < mControlPoints.Count; i++)
        {
            var tempDist = Vector3.Distance(mControlPoints[i].position, pos);

            if (tempDist < dist)
            {
                dist = tempDist;
                closestPoint = mControlPoints[i].position;
            }
        }

        return closestPoint;
    }

    /// <summary>
    /// Distance from pos to the spline point halfway between the two along-lane distances.
    /// </summary>
    float GetDistanceFromSegment(Vector3 pos, float segmentStart, float segmentEnd)
    {
        var segmentCenterDistance = 0.5f * (segmentStart + segmentEnd);
        var segmentCenter = InterpolateByDistance(segmentCenterDistance);

        return Vector3.Distance(pos, segmentCenter);
    }

    public float GetProjectionLaneDistance(Vector3 projectedPos, float accuracy = 10f)
    {
        if (mControlPoints.Count == 0)
            return 0;

        int closestPointIndex = 0;
        float dist = Vector3.Distance(projectedPos, mControlPoints[0].position);

        for (int i = 1; i < mControlPoints.Count; i++)
        {
            var tempDist = Vector3.Distance(mControlPoints[i].position, projectedPos);

            if (tempDist < dist)
            {
                dist = tempDist;
                closestPointIndex = i;
            }
        }


        // The search range runs from the control point before the nearest one to the control point
        // after it, or stops at the nearest point at either end.
        float startingSegmentLimit;

        if (closestPointIndex > 0)
            startingSegmentLimit = mControlPoints[closestPointIndex - 1].distance;
        else
            startingSegmentLimit = mControlPoints[closestPointIndex].distance;


        float endingSegmentLimit;

        if (closestPointIndex < mControlPoints.Count - 1)
            endingSegmentLimit = mControlPoints[closestPointIndex + 1].distance;
        else
            endingSegmentLimit = mControlPoints[closestPointIndex].distance;


        float segmentDifference = 1000f;
        float prevPointSw = startingSegmentLimit;

        const int maxCount = 40;

        var dist1 = startingSegmentLimit;
        var dist3 = endingSegmentLimit;
        var dist2 = 0.5f * (dist3 + dist1);

        // Each pass keeps the half whose midpoint is nearer to projectedPos. It stops once the
        // midpoint moves by no more than accuracy, or after 40 passes. Example: range 100..300
        // with the left half nearer each time gives midpoints 150, 125, 112.5 and then 106.25, a
        // move of 6.25 that is at most 10.
        for (int i = 0; segmentDifference > accuracy && i < maxCount; i++)
        {
            var segmentDist = GetDistanceFromSegment(projectedPos, dist1, dist2);
            var nextSegmentDist = GetDistanceFromSegment(projectedPos, dist2, dist3);

            if (segmentDist < nextSegmentDist)
            {
                dist3 = dist2;
                dist2 = 0.5f * (dist1 + dist3);
                segmentDifference = Mathf.Abs(prevPointSw - dist2);
                prevPointSw = dist2;
            }
            else
            {
                dist1 = dist2;
                dist2 = 0.5f * (dist1 + dist3);
                segmentDifference = Mathf.Abs(prevPointSw - dist2);
                prevPointSw = dist2;
            }
        }

        // The last midpoint, expressed as a distance along the lane.
        return prevPointSw;
    }
}
