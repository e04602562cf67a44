// Stand-in for Vectrosity: a VectorLine keeps the caller's point list and its settings; drawing is a no-op.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous }

    public enum Joins { Fill }

    public class VectorLine
    {
        public string name;
        public List<Vector3> points3;
        public float lineWidth;
        public bool active = true;
        public int endPointsUpdate;
        public LineType lineType;
        public Joins joins;
        public int layer;
        public Texture texture;
        public float textureScale = 1f;

        public VectorLine(string name, List<Vector3> points, float width)
        {
            this.name = name;
            points3 = points;
            lineWidth = width;
        }

        public static void SetCamera3D(Camera camera)
        {
        }

        public void SetWidth(float width)
        {
            lineWidth = width;
        }

        /// <summary>
        /// Draws nothing in this stub; in Vectrosity, Draw3D renders the line in 3D space.
        /// </summary>
        public void Draw3D()
        {
        }
    }
}
