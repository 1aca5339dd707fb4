using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Provides a tab control for the EventSystems NavigationSystem.
/// </summary>
public class UiNavigation : MonoBehaviour
{
    ////Your Defined Navigation Path For Ui Controls
    [Tooltip("The path to take when user is tabbing through ui components.")]
    public Selectable[] NavigationPath;

    //Private Vars
    bool shiftKeyIsDown;
    EventSystem _currentSystem;

    /// <summary>
    /// This takes the provided selectable and selects it.
    /// </summary>
    void TabNextComponent(Selectable selectable)
    {
        if(selectable == null)
        {
            return;
        }
        var ipf = selectable.GetComponent<InputField>();
        if (ipf != null)
        {
            // A simulated click puts an input field into edit mode so typing works right after
            // tabbing.
            ipf.OnPointerClick(new PointerEventData(_currentSystem)); 
        }
        _currentSystem.SetSelectedGameObject(selectable.gameObject, new BaseEventData(_currentSystem));
    }

    void Awake()
    {
        _currentSystem = GetComponent<EventSystem>();
    }

    /// <summary>
    /// Used for capturing the Shift Key Down events.
    /// </summary>
    void Update ()
    {
        if (Input.GetKeyDown (KeyCode.RightShift) || Input.GetKeyDown(KeyCode.LeftShift))
            shiftKeyIsDown = true;

        if (Input.GetKeyUp (KeyCode.RightShift) || Input.GetKeyUp(KeyCode.LeftShift))
            shiftKeyIsDown = false;

        Selectable next = null;

        // With nothing in the path selected, Tab falls back to the first entry.
        if (Input.GetKeyDown (KeyCode.Tab)) {
            //Loop my Defined Navigation Path to find what is active.
            if (_currentSystem.currentSelectedGameObject != null) {
                for (int i = 0; i < NavigationPath.Length; i++) {
                    if (_currentSystem.currentSelectedGameObject == NavigationPath [i].gameObject) {
                        next = FindNextActice (i);
                        break;
                    }
                }
            }

            // Also covers a selected object that is not in the path.
            if (next == null && NavigationPath != null && NavigationPath.Length > 0) {
                next = NavigationPath [0];
            }
                
            TabNextComponent (next);
        }
    }

    /// <summary>
    /// Steps forward, or backward while shift is held, wrapping at both ends, skipping inactive
    /// entries.
    /// </summary>
    Selectable FindNextActice(int startIndex)
    {
        Selectable indexFound = null;

        //Loop while we have not found the next active Ui Component
        while (indexFound == null)
        {
            //If using shift key reverse direction
            if (shiftKeyIsDown)
            {
                indexFound = startIndex == 0 ? NavigationPath[NavigationPath.Length - 1] : NavigationPath[startIndex - 1];
                startIndex--;

                if (startIndex < 0)
                {
                    startIndex = NavigationPath.Length - 1;
                }
            }
            else
            {
                indexFound = startIndex == NavigationPath.Length - 1 ? NavigationPath[0] : NavigationPath[startIndex + 1];
                startIndex++;

                if (startIndex > NavigationPath.Length - 1)
                {
                    startIndex = 0;
                }
            }

            //If we find a active game object then break and return that.
            if (!indexFound.gameObject.activeInHierarchy)
            {
                indexFound = null;
            }
        }

        return indexFound;
    }
}
