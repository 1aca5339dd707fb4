/*
 * Swaps the system cursor for a custom texture while the pointer is over this object, and restores
 * the default cursor on exit. It does this by registering PointerEnter and PointerExit handlers on
 * the object's EventTrigger in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseOverCursor : MonoBehaviour {
	[SerializeField]
	Texture2D cursorTexture;
	[SerializeField]
	Vector2 cursorHotSpot = new (16f, 16f);

	EventTrigger trigger;
	/// <summary>
	/// Finds the object's EventTrigger on first use, adds one if none exists, and caches it for
	/// later calls.
	/// </summary>
	EventTrigger TheTrigger {
		get {
			if (trigger == null) {
				trigger = gameObject.GetComponent<EventTrigger>();
				if(trigger == null){
					trigger = gameObject.AddComponent<EventTrigger>();
				}
			}
			return trigger;
		}
	}

	void Start () {

		AddEvent (EventTriggerType.PointerEnter, (data) => OnPointerEnter((PointerEventData)data));
		AddEvent (EventTriggerType.PointerExit, (data) => OnPointerExit((PointerEventData)data));
	}

	public void AddEvent (EventTriggerType triggerType, UnityEngine.Events.UnityAction<PointerEventData> triggerAction) {
		EventTrigger.Entry entry = null;
		foreach (var e in TheTrigger.triggers) {
			if (e.eventID == triggerType) {
				entry = e;
				break;
			}
		}
		if (entry == null) {
			entry = new EventTrigger.Entry ();
			entry.eventID = triggerType;
			TheTrigger.triggers.Add (entry);
		}
		// Existing listeners for this event type are cleared, so calling AddEvent again for the
		// same type replaces its handler instead of stacking another one.
		entry.callback.RemoveAllListeners ();
		entry.callback.AddListener ((data) => triggerAction((PointerEventData)data));
	}

	void OnPointerEnter (PointerEventData data) {
		Debug.Log("OnPointerEnter");
		Cursor.SetCursor(cursorTexture, cursorHotSpot, CursorMode.Auto);
	}
	void OnPointerExit (PointerEventData data) {
		Debug.Log("OnPointerExit");
		Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
	}
}
