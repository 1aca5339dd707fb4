using System;
using UnityEngine;

/// <summary>
/// The pause screen of a training: shows the pause panel until the end-pause button is clicked,
/// then runs the training's callback. The pictures are blank placeholders.
/// </summary>
public class UnsplashImageLoader : MonoBehaviour
{
    public GameObject pausePanel;

    private Action onPauseFinished;

    public DateTime TrainingEndTime { get; private set; }

    public void ShowPauseImages(DateTime trainingEndTime, Action onPauseFinished)
    {
        TrainingEndTime = trainingEndTime;
        this.onPauseFinished = onPauseFinished;
        (pausePanel != null ? pausePanel : gameObject).SetActive(true);
    }

    public void OnEndPauseButtonClicked()
    {
        (pausePanel != null ? pausePanel : gameObject).SetActive(false);
        Action finished = onPauseFinished;
        onPauseFinished = null;
        finished?.Invoke();
    }
}
