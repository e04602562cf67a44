// Stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, Image, RawImage, Text) and the UI mesh types (no drawing).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// Only stores; Unity's setter also marks the vertices dirty.
        /// </summary>
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        // Null when the object was built with a plain Transform (UI objects get a RectTransform).
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>
        /// Does nothing here; Unity marks the graphic's mesh for rebuild, which then runs its
        /// IMeshModifier components.
        /// </summary>
        public virtual void SetVerticesDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [field: SerializeField] public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        [field: SerializeField] public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(Mesh mesh);
        void ModifyMesh(VertexHelper verts);
    }

    public class VertexHelper : IDisposable
    {
        List<UIVertex> m_Verts = new List<UIVertex>();

        public int currentVertCount { get { return m_Verts.Count; } }
        public void AddVert(UIVertex v) { m_Verts.Add(v); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Verts[i] = vertex; }
        public void Dispose() { m_Verts.Clear(); }
    }
}
