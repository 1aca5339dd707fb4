using System;
using System.Collections;
using HAExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base of MEMO's trainings: the scene's panels and buttons, the result of the running
/// training, the points, the fading and speaking of the center panel and the auto-continue.
/// </summary>
public class MEMOAllTrainingScript : MonoBehaviour
{
    [SerializeField]
    protected HeadAppButton continueButton;
    [SerializeField]
    protected Text headlineLabel;
    [SerializeField]
    protected HeadappInputModule headappInputModule;
    [SerializeField]
    protected TMPMessagePanel messagePanel;
    [SerializeField]
    protected CanvasGroup centerPanel;
    [SerializeField]
    protected Text scoreText;
    [SerializeField]
    protected GameObject pointsTextMoverPrefab;

    protected MEMODataSaver DataSaver;
    protected TextParser tp;
    protected HA_MEMO_Result currentResult;
    protected bool stopAutoContinue;

    protected void Start()
    {
        DataSaver = MEMODataSaver.instance;
        tp = TextParser.Instance;
        tp.InitalizeScene("MEMO", true, TextParser.TTSButtonKind.Visible);
        scoreText.text = DataSaver.GamePoints.ToString();
    }

    /// <summary>
    /// Opens a new result for the collection; the task is the scene's (the questions' as the parameters say).
    /// </summary>
    protected void StartTraining(HA_DataID imageContainerID, string imageContainerTitle)
    {
        MEMOConst.ContainerUsageElement taskKind = DataSaver.current_MEMO_Param.TrainingUsage;
        if (this is MEMOFindImageByTitleScript)
        {
            taskKind = MEMOConst.ContainerUsageElement.UsageFindImageByTitle;
        }
        else if (this is MEMOFindTitleByImageScript)
        {
            taskKind = MEMOConst.ContainerUsageElement.UsageFindTitleByImage;
        }
        else if (taskKind != MEMOConst.ContainerUsageElement.UsageAskEasyQuestions)
        {
            taskKind = MEMOConst.ContainerUsageElement.UsageAskAllQuestions;
        }
        currentResult = DataSaver.CreateAndAppendResult(taskKind, imageContainerID, imageContainerTitle);
        currentResult.StartDT = DateTime.Now;
        scoreText.text = DataSaver.GamePoints.ToString();
    }

    protected IEnumerator FadeCenterPanel(bool fadeOut)
    {
        yield return centerPanel.CRCrossFadeAlpha(fadeOut ? 0f : 1f, 0.3f);
    }

    protected void SpeakCenterPanel()
    {
        tp.SpeakTextOfAllChilds(centerPanel.gameObject);
    }

    protected void SetBtnColors(Button btn, Color color)
    {
        ColorBlock colors = btn.colors;
        colors.normalColor = color;
        colors.disabledColor = color;
        Color hlColor = color;
        if (hlColor == Color.white)
        {
            hlColor = GlobalConst.HACOLOR_GOLD;
        }
        hlColor.a = 160 / 255f;
        colors.highlightedColor = hlColor;
        btn.colors = colors;
    }

    /// <summary>
    /// Adds the points to the result (the total never drops below zero) and moves them from the button to the score.
    /// </summary>
    protected void showPointsAnim(int pointsDifference, RectTransform coinStartRT)
    {
        int tmpPoints = currentResult.GamePoints + DataSaver.GamePoints;
        if (tmpPoints + pointsDifference < 0)
        {
            pointsDifference = -tmpPoints;
        }
        currentResult.GamePoints += pointsDifference;
        int totalPoints = currentResult.GamePoints + DataSaver.GamePoints;

        GameObject coinMover = Instantiate(pointsTextMoverPrefab);
        coinMover.transform.SetParent(transform, false);
        PointsTextMover ptm = coinMover.GetComponent<PointsTextMover>();
        StartCoroutine(ptm.showPointsAnim(coinStartRT.localPosition, scoreText.transform.localPosition, pointsDifference, totalPoints, 1.7f, scoreText, true));
    }

    /// <summary>
    /// Continues after the delay unless stopAutoContinue is set meanwhile.
    /// </summary>
    protected IEnumerator DoAutoContinue(float seconds)
    {
        stopAutoContinue = false;
        float endTime = Time.time + seconds;
        while (Time.time < endTime)
        {
            if (stopAutoContinue)
            {
                yield break;
            }
            yield return null;
        }
        if (!stopAutoContinue)
        {
            OnContinueButtonClicked();
        }
    }

    public virtual void OnContinueButtonClicked()
    {
    }
}
