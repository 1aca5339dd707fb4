// Stands in for the Unity engine's UI: what its text inputs (InputField, TMPro's TMP_InputField) share; typed text is set through text.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // TText is the type of the label, TMade the one made for it when the scene holds none.
    public abstract class TextInputField<TText, TMade> : Selectable, IPointerClickHandler where TText : Graphic where TMade : TText
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] TText m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool m_AllowInput;

        public string text { get { return m_Text; } set { SetText(value); } }

        public TText textComponent
        {
            get { if (m_TextComponent == null && (m_TextComponent = SceneParts.Make<TMade>(this, "Text")) != null) UpdateLabel(); return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; UpdateLabel(); } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text); } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public bool isFocused { get { return m_AllowInput; } }

        /// <summary>
        /// Only null and the character limit are handled; Unity also drops characters that its
        /// content type's validation rejects and strips line breaks in single-line fields.
        /// </summary>
        void SetText(string value)
        {
            value = value ?? "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            UpdateLabel();
            m_OnValueChanged.Invoke(m_Text);
        }

        // The label shows the text (masked for passwords and PINs); the placeholder shows while it is empty.
        void UpdateLabel()
        {
            bool masked = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin;
            if (m_TextComponent != null) ShowOnLabel(m_TextComponent, masked ? new string('*', m_Text.Length) : m_Text);
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        protected abstract void ShowOnLabel(TText label, string shown);

        public void ActivateInputField()
        {
            // Focus is immediate here; Unity also needs a label with a font and activates on a
            // later frame.
            if (IsActive() && IsInteractable()) m_AllowInput = true;
        }

        // Leaving the field ends the edit, as in the engine.
        public void DeactivateInputField()
        {
            // Unlike Unity, onEndEdit fires here even without a label or when the field is not
            // interactable.
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }
    }
}
