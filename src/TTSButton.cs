using UnityEngine.UI;

/// <summary>
/// An invisible button over a text: clicking it speaks textToSpeak. Its child stop button ends the
/// speech and is shown only while the text is spoken.
/// </summary>
public class TTSButton : Button
{
    public string textToSpeak;
    public string scenenameComponentname;
    public Button stopSpeechButton;
    public float alphaDest = 1f;

    public void EnableStopSpeechButton()
    {
        if (stopSpeechButton != null)
        {
            stopSpeechButton.gameObject.SetActive(true);
        }
    }

    public void DisableStopSpeechButton()
    {
        if (stopSpeechButton != null)
        {
            stopSpeechButton.gameObject.SetActive(false);
        }
    }
}
