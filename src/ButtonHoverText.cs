using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows a hint text beside its button while the pointer is over the button.
/// </summary>
public class ButtonHoverText : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string hoverText;
    public string hintTextPos = "bottom";

    private GameObject hint;

    /// <summary>Where the hint goes beside the button, as the text pool's hint marker names it (e.g. "top").</summary>
    public void SetHintTextPos(string position)
    {
        hintTextPos = position.Trim();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (string.IsNullOrEmpty(hoverText))
        {
            return;
        }
        if (hint == null)
        {
            hint = new GameObject("Hover Text");
            hint.transform.SetParent(transform, false);
            hint.AddComponent<TextMeshProUGUI>();
        }
        hint.GetComponent<TextMeshProUGUI>().text = hoverText;
        hint.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (hint != null)
        {
            hint.SetActive(false);
        }
    }
}
