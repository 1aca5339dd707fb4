using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Presses the button on its object Duration seconds after it was enabled, unless it is disabled
/// before. The radial fill and the stop button are drawn by the scene; they only hold settings here.
/// </summary>
public class AutoContinueButton : MonoBehaviour
{
    public bool fillRadial;
    public bool withStopButton = true;
    public int stopBtnSize = 50;
    public bool stopAtLeftBorder = true;
    public float Duration = 20f;

    private float pressAt;

    private void OnEnable()
    {
        pressAt = Time.time + Duration;
    }

    public void RestartAutoContinue(float duration)
    {
        Duration = duration;
        enabled = true;
        pressAt = Time.time + Duration;
    }

    private void Update()
    {
        if (Time.time < pressAt)
        {
            return;
        }
        enabled = false;
        Button button = GetComponent<Button>();
        if (button != null && button.IsActive() && button.IsInteractable())
        {
            button.onClick.Invoke();
        }
    }
}
