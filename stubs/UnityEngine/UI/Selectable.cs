// Stand-in for Unity's UnityEngine.UI Selectable, Button, Toggle, ToggleGroup, Slider and InputField: real click, value and group rules, no drawing.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [field: SerializeField] public bool interactable { get; set; } = true;
        public virtual bool IsInteractable() => interactable && CanvasGroup.Allows(transform, g => g.interactable);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [field: SerializeField] public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Any pointer button clicks this stub; Unity's Button returns at once unless the click
        /// came from the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn = true;
        [SerializeField] ToggleGroup m_Group;

        public bool isOn { get => m_IsOn; set => Set(value); }

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                if (m_Group != null) m_Group.Unregister(this);
                m_Group = value;
                if (m_Group != null && IsActive())
                {
                    m_Group.Register(this);
                    if (m_IsOn) m_Group.NotifyToggleOn(this);
                }
            }
        }

        void Set(bool value)
        {
            if (m_IsOn == value) return;
            // Switching off the last toggle of a group that forbids it returns here with no
            // callback. Unity sets the toggle back on and still invokes onValueChanged with true.
            bool grouped = m_Group != null && m_Group.isActiveAndEnabled && IsActive();
            // A group that may not be switched off keeps its last toggle on.
            if (!value && grouped && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
            m_IsOn = value;
            if (value && grouped) m_Group.NotifyToggleOn(this);
            onValueChanged.Invoke(m_IsOn);
        }

        internal void SwitchOffByGroup()
        {
            if (!m_IsOn) return;
            m_IsOn = false;
            onValueChanged.Invoke(false);
        }

        /// <summary>
        /// Any pointer button flips the toggle here, whereas Unity reacts only to the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        /// <summary>
        /// Enabling only registers the toggle here. Unity's Toggle also tells its group when it is
        /// on, which switches the others off.
        /// </summary>
        protected override void OnEnable() { if (m_Group != null) m_Group.Register(this); }
        protected override void OnDisable() { if (m_Group != null) m_Group.Unregister(this); }
    }

    public class ToggleGroup : UIBehaviour
    {
        [field: SerializeField] public bool allowSwitchOff { get; set; }
        [NonSerialized] List<Toggle> m_Toggles;
        List<Toggle> toggles => m_Toggles ??= new List<Toggle>();

        internal void Register(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
        internal void Unregister(Toggle t) => toggles.Remove(t);
        internal bool AnyOtherOn(Toggle t) => toggles.Exists(x => x != t && x.isOn);
        /// <summary>
        /// This stub accepts a toggle that is not registered in the group. Unity's ToggleGroup
        /// throws an ArgumentException for it.
        /// </summary>
        internal void NotifyToggleOn(Toggle on) { foreach (var t in toggles.ToArray()) if (t != on) t.SwitchOffByGroup(); }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [field: SerializeField] public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }

        void Set(float v)
        {
            v = Mathf.Clamp(v, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [field: SerializeField] public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        [field: SerializeField] public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        [field: SerializeField] public ContentType contentType { get; set; }
        [field: SerializeField] public int characterLimit { get; set; }
        [SerializeField] string m_Text = "";

        // Setting text validates it for the content type, cuts it to the limit and sends onValueChanged
        // when it changed; the host ends editing by invoking onEndEdit with the text.
        public string text
        {
            get => m_Text;
            set
            {
                string v = Validate(value ?? "");
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == m_Text) return;
                m_Text = v;
                onValueChanged.Invoke(v);
            }
        }

        string Validate(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                char prev = sb.Length > 0 ? sb[sb.Length - 1] : '\0';
                switch (contentType)
                {
                    case ContentType.IntegerNumber: case ContentType.Pin:
                        if (char.IsAsciiDigit(c) || (c == '-' && sb.Length == 0)) sb.Append(c);
                        break;
                    case ContentType.DecimalNumber:
                        if (char.IsAsciiDigit(c) || (c == '-' && sb.Length == 0) || (c == '.' && sb.ToString().IndexOf('.') < 0)) sb.Append(c);
                        break;
                    case ContentType.Alphanumeric:
                        if (char.IsAsciiLetterOrDigit(c)) sb.Append(c);
                        break;
                    case ContentType.Name:
                        // Letters, one space or apostrophe between words, each word capitalised.
                        if (char.IsLetter(c)) sb.Append(prev == '\0' || prev == ' ' ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
                        else if ((c == ' ' || c == '\'') && char.IsLetter(prev)) sb.Append(c);
                        break;
                    // Email addresses pass unfiltered here, unlike Unity, which keeps only the
                    // characters an address may hold.
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
