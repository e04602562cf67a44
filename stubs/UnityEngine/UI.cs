// Stand-in for the Unity engine: UnityEngine.UI controls (Button, Toggle/ToggleGroup, Slider, InputField, ScrollRect, layout) holding real state.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour { }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [field: SerializeField] public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group { get { return m_Group; } set { SetToggleGroup(value, true); } }

        // As Unity: a grouped toggle that turns on turns the others off; the group's last toggle that is on cannot be turned off.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                // Unlike Unity's ToggleGroup, there is no allowSwitchOff, so a group always acts
                // as if it were false.
                if (m_Group != null && on && (m_IsOn || !m_Group.AnyTogglesOn()))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && on)
            {
                newGroup.RegisterToggle(this);
                if (m_IsOn) newGroup.NotifyToggleOn(this);
            }
        }

        void OnEnable() { SetToggleGroup(m_Group, false); }

        void OnDisable() { SetToggleGroup(null, false); }
    }

    public class ToggleGroup : UIBehaviour
    {
        // Registered toggles are runtime state: kept outside the component so a clone starts with none.
        static ConditionalWeakTable<ToggleGroup, List<Toggle>> s_Toggles = new ConditionalWeakTable<ToggleGroup, List<Toggle>>();

        List<Toggle> Toggles { get { return s_Toggles.GetValue(this, g => new List<Toggle>()); } }

        internal void RegisterToggle(Toggle toggle) { if (!Toggles.Contains(toggle)) Toggles.Add(toggle); }

        internal void UnregisterToggle(Toggle toggle) { Toggles.Remove(toggle); }

        internal bool AnyTogglesOn() { return Toggles.Exists(t => t != null && t.isOn); }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in Toggles.ToArray()) if (t != toggle && t != null) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;

        [field: SerializeField] public RectTransform fillRect { get; set; }
        [field: SerializeField] public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        // Clamped to [0, 1]; onValueChanged fires when the value changes.
        public virtual float value
        {
            get { return m_Value; }
            set
            {
                // Always clamps to 0..1, unlike Unity, whose range comes from minValue and
                // maxValue.
                float v = Mathf.Clamp01(value);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";

        /// <summary>
        /// Only stores the string; Unity's setter also applies the content type and character limit
        /// and raises onValueChanged.
        /// </summary>
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// A plain stored value here; in Unity, setting it scrolls the content.
        /// </summary>
        [field: SerializeField] public float verticalNormalizedPosition { get; set; }
    }

    public class LayoutElement : UIBehaviour { }

    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [field: SerializeField] public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
