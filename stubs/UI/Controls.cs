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
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        float m_Fill = 1f;
        public float fillAmount { get => m_Fill; set => m_Fill = Math.Max(0f, Math.Min(1f, value)); }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        /// <summary>interactable, and no enclosing CanvasGroup turns interaction off.</summary>
        public virtual bool IsInteractable() => interactable && GroupsAllow(g => g.interactable);

        /// <summary>What a tap needs: active, enabled, interactable, and no enclosing CanvasGroup blocks raycasts.</summary>
        public bool IsReachable() => isActiveAndEnabled && IsInteractable() && GroupsAllow(g => g.blocksRaycasts);

        bool GroupsAllow(Func<CanvasGroup, bool> test)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                if (!test(g)) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }

        /// <summary>No event system here: selection has no visible effect.</summary>
        public virtual void Select() { }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();

        /// <summary>A tap: raises onClick when the button is reachable; returns whether it did.</summary>
        public bool Click()
        {
            if (!IsReachable()) return false;
            onClick.Invoke();
            return true;
        }
    }

    public class Toggle : Selectable
    {
        public Graphic graphic;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool m_IsOn;
        ToggleGroup m_Group;

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public ToggleGroup group
        {
            get => m_Group;
            set { m_Group = value; if (value != null) value.Register(this); }
        }

        protected virtual void OnEnable() { if (m_Group != null) m_Group.Register(this); }

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            // In a group that may not be switched off, the last toggle on stays on.
            if (!value && m_Group != null && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
            m_IsOn = value;
            if (value && m_Group != null) m_Group.TurnOffOthers(this, notify);
            if (notify) onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>A tap: flips isOn when reachable; returns whether it did.</summary>
        public bool Click()
        {
            if (!IsReachable()) return false;
            isOn = !isOn;
            return true;
        }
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

        internal void TurnOffOthers(Toggle on, bool notify)
        {
            foreach (var t in Members(on))
                if (t.isOn) { if (notify) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }
    }

    public class Slider : Selectable
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float m_Min, m_Max = 1f, m_Value;
        bool m_Whole;

        public float minValue { get => m_Min; set { m_Min = value; Set(m_Value, true); } }
        public float maxValue { get => m_Max; set { m_Max = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_Whole; set { m_Whole = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }

        public float normalizedValue
        {
            get => m_Max == m_Min ? 0f : (m_Value - m_Min) / (m_Max - m_Min);
            set => this.value = m_Min + (m_Max - m_Min) * Math.Max(0f, Math.Min(1f, value));
        }

        void Set(float v, bool notify)
        {
            v = Math.Max(Math.Min(m_Min, m_Max), Math.Min(Math.Max(m_Min, m_Max), v));
            if (m_Whole) v = (float)Math.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
        string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (value == m_Text) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>Typing: replaces the text when reachable, then ends the edit; returns whether it did.</summary>
        public bool Type(string value)
        {
            if (!IsReachable()) return false;
            text = value;
            onEndEdit.Invoke(m_Text);
            return true;
        }
    }
}
