// Stands in for the Unity engine's UI: EventSystem, which holds the selection and drives the input module.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        static bool s_CurrentMadeOnDemand;
        GameObject m_CurrentSelected;

        // Every UI scene holds an EventSystem; where none was made, one is made on first use.
        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                {
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                    s_CurrentMadeOnDemand = true;
                }
                return s_Current;
            }
            set { s_Current = value; s_CurrentMadeOnDemand = false; }
        }

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            if (selected != m_CurrentSelected)
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            alreadySelecting = false;
        }

        // The pointer hits every active raycast target whose rect holds its position, the top-most
        // (the one drawn last, later in the hierarchy) first.
        public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Vector2 p = eventDataCurrentPosition.position;
            Vector3[] corners = new Vector3[4];
            foreach (GameObject root in EngineHost.RootObjects)
            {
                foreach (GameObject go in root.Tree())
                {
                    Graphic graphic;
                    if (!go.activeInHierarchy || !go.TryGetComponent(out graphic) || !graphic.enabled || !graphic.raycastTarget || !CanvasGroup.AllowAbove(go.transform, group => group.blocksRaycasts)) continue;
                    ((RectTransform)go.transform).GetWorldCorners(corners);
                    if (p.x >= corners[0].x && p.x <= corners[2].x && p.y >= corners[0].y && p.y <= corners[2].y)
                        raycastResults.Insert(0, new RaycastResult { gameObject = go });
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // One that the scene holds takes over from one made on demand.
            if (s_Current == null || s_CurrentMadeOnDemand) current = this;
        }

        protected override void OnDisable()
        {
            if (s_Current == this) s_Current = null;
            base.OnDisable();
        }

        // As in the engine: the input modules on this object are ticked and the first that wants to runs.
        protected virtual void Update()
        {
            if (s_Current != this) return;
            BaseInputModule active = null;
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
            {
                if (!module.isActiveAndEnabled) continue;
                module.UpdateModule();
                if (active == null && module.ShouldActivateModule()) active = module;
            }
            if (active != null) active.Process();
        }
    }
}
