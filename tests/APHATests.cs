// APHA (language exercises) played in process from startup to the saved result, against the server stand-in.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("server stand-in")]
public class APHATests
{
    /// <summary>Clicks an answer of the shown multiple choice that is not one of the right words.</summary>
    static void ClickWrongAnswer(TrainingPlay play, params string[] rightWords)
    {
        for (int i = 0; ; i++)
        {
            string shown = play.Player.Command("show playArea/AnswerButton" + i + "/ButtonText");
            if (!System.Array.Exists(rightWords, w => shown.Contains("\"" + w + "\"")))
            {
                play.Do("click playArea/AnswerButton" + i);
                return;
            }
        }
    }

    [Fact]
    public void PlayFromStartupToSavedResult_ThreeWrongAnswersStepDownAndTheNextStartResumes()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.APH0);
        play.Player.LoadScene("APHAStartupScene");
        Assert.True(EngineHost.RunUntil(() => APHADataSaver.instance.current_APHA_Param != null, 60));
        EngineHost.RunFor(3);   // the group buttons are made when the patient's sessions are read
        play.Do("click groupButtonsPanel/Panel0/Group0");
        play.WaitForScene("APHASelectLevelScene");
        play.Do("click buttonList/aPHALevelButtonPanel(Clone)#1/aPHALevelButton");
        play.WaitForScene("APHATrainingScene");

        for (int task = 0; task < 3; task++)
        {
            ClickWrongAnswer(play, "dog", "horse");
            EngineHost.RunFor(1);
            play.Do("call OnGameContinueButtonClicked");
            EngineHost.RunFor(2);
        }
        Assert.Contains("Go on, you will get better.", play.Field<Text>("messageText").text);

        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.APHA.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.APH0, (n, list) => sessions = list), () => sessions != null);
        Assert.Equal(0f, Assert.Single(sessions).CorrectPercent);

        play.Player.LoadScene("APHAStartupScene");
        EngineHost.RunFor(3);
        Assert.Contains("Continue where you stopped", play.Player.Command("show groupButtonsPanel"));
    }
}
