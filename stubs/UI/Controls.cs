// Engine stand-in: UnityEngine.UI controls (Graphic, Text, Image, Selectable, Button, Toggle, ToggleGroup, Slider,
// InputField) and UnityEngine's CanvasGroup. No drawing: state and events only.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Math.Max(0f, Math.Min(1f, value)); }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        float m_Fill = 1f;
        public float fillAmount { get => m_Fill; set => m_Fill = Math.Max(0f, Math.Min(1f, value)); }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        /// <summary>What a tap needs: active, enabled and interactable.</summary>
        public bool IsReachable() => isActiveAndEnabled && interactable;

        /// <summary>No event system here: selection has no visible effect.</summary>
        public virtual void Select() { }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool m_IsOn;
        ToggleGroup m_Group;

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                // Unlike Unity, which applies the group rules only when the toggle is active and
                // its group is active and enabled, this stub applies them in every state. This
                // includes keeping the last toggle on, and turning the others off.
                if (m_IsOn == value) return;
                // In a group that may not be switched off, the last toggle on stays on.
                if (!value && m_Group != null && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
                m_IsOn = value;
                if (value && m_Group != null) m_Group.TurnOffOthers(this);
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public ToggleGroup group
        {
            get => m_Group;
            set { m_Group = value; if (value != null) value.Register(this); }
        }

        protected virtual void OnEnable() { if (m_Group != null) m_Group.Register(this); }
    }

    /// <summary>Keeps at most one of its toggles on.</summary>
    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        List<Toggle> toggles = new List<Toggle>();

        internal void Register(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }

        IEnumerable<Toggle> Members(Toggle except)
        {
            foreach (var t in toggles.ToArray())
                if (t != null && t != except && t.group == this) yield return t;
        }

        internal bool AnyOtherOn(Toggle except) { foreach (var t in Members(except)) if (t.isOn) return true; return false; }

        internal void TurnOffOthers(Toggle on) { foreach (var t in Members(on)) t.isOn = false; }
    }

    public class Slider : Selectable
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float m_Min, m_Max = 1f, m_Value;
        bool m_Whole;

        public float minValue { get => m_Min; set { m_Min = value; Set(m_Value); } }
        public float maxValue { get => m_Max; set { m_Max = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_Whole; set { m_Whole = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        void Set(float v)
        {
            v = Math.Max(Math.Min(m_Min, m_Max), Math.Min(Math.Max(m_Min, m_Max), v));
            if (m_Whole) v = (float)Math.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
