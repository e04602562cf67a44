// Stand-in for the Curvy spline package (FluffyUnderware.Curvy): control points are the child transforms, in sibling order.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    // The curve is read as a linear polyline through the control points; TF is uniform per segment, distances in world units.
    public class CurvySpline : MonoBehaviour
    {
        public bool CheckTransform { get; set; }

        public List<CurvySplineSegment> ControlPoints
        {
            get
            {
                var list = new List<CurvySplineSegment>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    var cp = transform.GetChild(i).GetComponent<CurvySplineSegment>();
                    if (cp != null)
                        list.Add(cp);
                }
                return list;
            }
        }

        public int ControlPointCount { get { return ControlPoints.Count; } }

        public CurvySplineSegment this[int idx] { get { return ControlPoints[idx]; } }

        public CurvySplineSegment Add()
        {
            var cps = ControlPoints;
            var go = new GameObject("CP" + cps.Count.ToString("D4"));
            go.transform.position = cps.Count > 0 ? cps[cps.Count - 1].position : transform.position;
            go.transform.SetParent(transform);
            return go.AddComponent<CurvySplineSegment>();
        }

        public void Delete(CurvySplineSegment cp)
        {
            DestroyImmediate(cp.gameObject);
        }

        public float Length
        {
            get
            {
                var cps = ControlPoints;
                float length = 0f;
                for (int i = 1; i < cps.Count; i++)
                    length += (cps[i].position - cps[i - 1].position).magnitude;
                return length;
            }
        }

        void Locate(float tf, int count, out int s, out float f)
        {
            float x = Mathf.Clamp01(tf) * (count - 1);
            float r = MathF.Round(x);
            if (MathF.Abs(x - r) < 1e-4f)
                x = r;
            s = Math.Min((int)x, count - 2);
            f = x - s;
        }

        public Vector3 Interpolate(float tf)
        {
            var cps = ControlPoints;
            if (cps.Count < 2)
                return cps.Count == 0 ? Vector3.zero : transform.InverseTransformPoint(cps[0].position);
            Locate(tf, cps.Count, out int s, out float f);
            return transform.InverseTransformPoint(cps[s].position + (cps[s + 1].position - cps[s].position) * f);
        }

        public float TFToDistance(float tf)
        {
            var cps = ControlPoints;
            if (cps.Count < 2)
                return 0f;
            Locate(tf, cps.Count, out int s, out float f);
            float d = 0f;
            for (int i = 0; i < s; i++)
                d += (cps[i + 1].position - cps[i].position).magnitude;
            return d + f * (cps[s + 1].position - cps[s].position).magnitude;
        }

        public float DistanceToTF(float distance)
        {
            var cps = ControlPoints;
            if (cps.Count < 2)
                return 0f;
            float d = 0f;
            for (int i = 0; i < cps.Count - 1; i++)
            {
                float seg = (cps[i + 1].position - cps[i].position).magnitude;
                if (distance <= d + seg)
                    return (i + (seg > 0f ? Mathf.Clamp01((distance - d) / seg) : 0f)) / (cps.Count - 1);
                d += seg;
            }
            return 1f;
        }

        public Vector3 InterpolateByDistance(float distance)
        {
            return Interpolate(DistanceToTF(distance));
        }

        Vector3 LocalDirection(List<CurvySplineSegment> cps, int s)
        {
            return (transform.InverseTransformPoint(cps[s + 1].position) - transform.InverseTransformPoint(cps[s].position)).normalized;
        }

        public Vector3 GetTangent(float tf)
        {
            var cps = ControlPoints;
            if (cps.Count < 2)
                return Vector3.zero;
            Locate(tf, cps.Count, out int s, out float f);
            if (f == 0f && s > 0)
                return (LocalDirection(cps, s - 1) + LocalDirection(cps, s)).normalized;
            return LocalDirection(cps, s);
        }

        public Vector3 GetRotatedUp(float tf)
        {
            // Always world up in this stub, whereas Curvy returns the spline's up vector at tf,
            // turned by its orientation.
            return Vector3.up;
        }
    }

    public class CurvySplineSegment : MonoBehaviour
    {
        /// <summary>
        /// The handle fields are stored but never read here, since the curve is a polyline; in
        /// Curvy they shape Bezier segments.
        /// </summary>
        public bool AutoHandles = true;
        public Vector3 HandleIn;
        public Vector3 HandleOut;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public float TF
        {
            get
            {
                var spline = transform.parent == null ? null : transform.parent.GetComponent<CurvySpline>();
                if (spline == null)
                    return 0f;
                var cps = spline.ControlPoints;
                return cps.Count < 2 ? 0f : (float)cps.IndexOf(this) / (cps.Count - 1);
            }
        }
    }
}
