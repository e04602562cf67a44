// Stand-in for the Unity engine: inspector and component attributes.
using System;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class DisallowMultipleComponent : Attribute { }
    public sealed class ExecuteInEditMode : Attribute { }
    public abstract class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
    }

    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The menu name is discarded here; Unity's AddComponentMenu keeps it to place the
        /// component in the Add Component menu.
        /// </summary>
        public AddComponentMenu(string menuName) { }
    }
}
