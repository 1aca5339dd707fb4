// Stands in for the Unity engine's UI: ExecuteEvents, which sends an event to the handlers on an object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        /// <summary>
        /// Unity also has enter, exit, up, submit, cancel and move functions; this stub lacks them.
        /// </summary>
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (handler, data) => handler.OnPointerClick((PointerEventData)data);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (handler, data) => handler.OnPointerDown((PointerEventData)data);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (handler, data) => handler.OnBeginDrag((PointerEventData)data);
        public static EventFunction<IDragHandler> dragHandler { get; } = (handler, data) => handler.OnDrag((PointerEventData)data);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (handler, data) => handler.OnEndDrag((PointerEventData)data);
        public static EventFunction<IDropHandler> dropHandler { get; } = (handler, data) => handler.OnDrop((PointerEventData)data);
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (handler, data) => handler.OnScroll((PointerEventData)data);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (handler, data) => handler.OnSelect(data);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (handler, data) => handler.OnDeselect(data);

        // As in the engine, only active and enabled components receive the event; true when one did.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            List<T> handlers = new List<T>();
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                    handlers.Add(handler);
            }
            // A handler's exception stops the loop and reaches the caller here; Unity catches and
            // logs each and goes on.
            foreach (T handler in handlers)
                functor(handler, eventData);
            return handlers.Count > 0;
        }
    }
}
