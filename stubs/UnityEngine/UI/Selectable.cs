// Stands in for the Unity engine's UI: Selectable, the base of the controls, and its ColorBlock.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [System.Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    selectedColor = new Color32(245, 245, 245, 255),
                    disabledColor = new Color32(200, 200, 200, 128)
                };
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        /// <summary>
        /// Unity's setter also clears the EventSystem selection when this selected control becomes
        /// non-interactable; this one only stores the flag.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public Graphic targetGraphic
        {
            // Unity's getter just returns the field; this one falls back to a Graphic on the same
            // GameObject.
            get { if (m_TargetGraphic == null) TryGetComponent(out m_TargetGraphic); return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        // Where the scene's button would have had an Image, looking it up makes one (as GetComponent does).
        public Image image
        {
            get { if (targetGraphic == null) m_TargetGraphic = GetComponent<Image>(); return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        // As in the engine: a CanvasGroup above that is not interactable makes the control not interactable.
        public virtual bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.AllowAbove(transform, group => group.interactable);
        }

        public virtual void Select()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting) return;
            eventSystem.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Any pointer button selects here; Unity reacts only to the left button.
            if (IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }
}
