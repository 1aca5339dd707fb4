/*
 * Moves UI focus on Tab from the selected object to a configured next selectable, or to the
 * previous one while either Shift key is held. A static frame stamp lets only one instance act per
 * Tab press, so focus moves a single step even when the newly selected object's script runs later
 * in the same frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TabToNextSelectable : MonoBehaviour {

	[SerializeField]
	Selectable previousSelectable;

	[SerializeField]
	Selectable nextSelectable;

	// Frame in which Tab last moved focus, shared by all instances.
	static int lastTabFrame = -1;

	// Update is called once per frame
	void Update () {
		if (EventSystem.current.currentSelectedGameObject == this.gameObject)
		if (Input.GetKeyDown(KeyCode.Tab) && lastTabFrame != Time.frameCount){
			lastTabFrame = Time.frameCount;
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
				if (previousSelectable != null){
					// Input fields are activated rather than only selected, so they take keyboard
					// input at once.
					if (previousSelectable is InputField) (previousSelectable as InputField).ActivateInputField();
					else previousSelectable.Select();
				}
			}else {
				if (nextSelectable != null){
					if (nextSelectable is InputField) (nextSelectable as InputField).ActivateInputField();
					else nextSelectable.Select();
				}
			}
		}
	}
}
