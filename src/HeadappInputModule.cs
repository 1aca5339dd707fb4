/*
 * A keyboard-only input module: each Process call reads this frame's key presses. It either
 * presses the selected button, or steps the selection forward or backward through the active,
 * interactable buttons in the scene that are on neither skip list. Every selection goes through
 * SelectButton, which remembers the first button selected for ReselectInitialButton and reports
 * each selection to ButtonSelectedCallback. KeyboardInUse is set by any handled key and is not
 * cleared by this class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's input module (its old name is EvnorioInputModule): the arrow keys and Tab move the
/// selection through the active buttons, Return or Space presses the selected one.
/// </summary>
public class HeadappInputModule : BaseInputModule
{
    public Action<Button> ButtonSelectedCallback;
    public bool KeyboardInUse;

    /// <summary>
    /// Names are compared exactly with a Button's GameObject name; only the Button list has a
    /// removal method.
    /// </summary>
    private readonly List<string> buttonNamesToSkip = new List<string>();
    private readonly List<Button> buttonsToSkip = new List<Button>();
    private Button initialButton;

    public Button CurrentSelectedButton
    {
        get
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            return selected == null ? null : selected.GetComponent<Button>();
        }
    }

    public void AddButtonNameToSkip(string buttonName)
    {
        buttonNamesToSkip.Add(buttonName);
    }

    public void AddButtonToSkip(Button button)
    {
        buttonsToSkip.Add(button);
    }

    public void RemoveButtonToSkip(Button button)
    {
        buttonsToSkip.Remove(button);
    }

    public void SelectButton(Button button)
    {
        if (button == null)
        {
            return;
        }
        // Only the first non-null selection is kept as the initial button; later selections never
        // replace it.
        if (initialButton == null)
        {
            initialButton = button;
        }
        EventSystem.current.SetSelectedGameObject(button.gameObject);
        ButtonSelectedCallback?.Invoke(button);
    }

    public void SelectButton(GameObject buttonObject)
    {
        SelectButton(buttonObject == null ? null : buttonObject.GetComponent<Button>());
    }

    public void ReselectInitialButton()
    {
        SelectButton(initialButton);
    }

    public override void Process()
    {
        int step = 0;
        // Forward keys are checked first, so a forward and a backward key pressed in the same
        // frame step forward. Return or Space is handled only when no arrow or Tab key went down.
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.Tab))
        {
            step = 1;
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow))
        {
            step = -1;
        }
        else if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space)) && CurrentSelectedButton != null)
        {
            KeyboardInUse = true;
            if (CurrentSelectedButton.IsActive() && CurrentSelectedButton.IsInteractable())
            {
                CurrentSelectedButton.onClick.Invoke();
            }
            return;
        }
        if (step == 0)
        {
            return;
        }

        KeyboardInUse = true;
        List<Button> buttons = new List<Button>();
        // The cycle follows the order that FindObjectsOfType returns, not the buttons' screen
        // positions.
        foreach (Button b in FindObjectsOfType<Button>())
        {
            if (b.IsActive() && b.IsInteractable() && !buttonsToSkip.Contains(b) && !buttonNamesToSkip.Contains(b.name))
            {
                buttons.Add(b);
            }
        }
        if (buttons.Count > 0)
        {
            int index = buttons.IndexOf(CurrentSelectedButton);
            // With 4 buttons, index 3 and step 1 give (3+1+4)%4 = 0, wrapping to the first; index
            // 0 and step -1 give 3. With no listed button selected (index -1), forward gives
            // (-1+1+4)%4 = 0, and backward is counted from 0, giving 3, the last.
            SelectButton(buttons[((index < 0 && step < 0 ? 0 : index) + step + buttons.Count) % buttons.Count]);
        }
    }

    public static float CalculateDistance(Vector2 start, Vector2 end)
    {
        return Vector2.Distance(start, end);
    }

    /// <summary>The angle in degrees from start to end, counter-clockwise from the x axis.</summary>
    public static float CalculateAngle(Vector2 start, Vector2 end)
    {
        // Atan2 gives results from -180 to 180 degrees: from (0,0) to (0,1) gives 90, and from
        // (0,0) to (-1,0) gives 180.
        return Mathf.Atan2(end.y - start.y, end.x - start.x) * Mathf.Rad2Deg;
    }
}
