// VIPL (day planning) played in process from the level choice to the saved result, against the server stand-in; then its plan check.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("server stand-in")]
public class VIPLTests
{
    [Fact]
    public void PlayFromLevelChoiceToSavedResult_WrongPlaceRetriedThenFourPlansUpALevel()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VIPL);
        play.Player.LoadScene("VIPLSelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VIPLDataSaver.instance.current_VIPL_Param != null, 60));
        play.Do("set durationSlider 4");
        play.Do("click levelSelectButtonsPanel/levelSelectButtonPrefab(Clone)#1");
        play.WaitForScene("VIPLTrainingScene");
        Assert.Equal(20, VIPLDataSaver.instance.current_VIPL_Param.TrainDuration);

        // a card on a day part its time leaves out, the card of that part on the first card's part
        VIPL_Task first = Card(play, 0).theTask;
        int wrong = Enumerable.Range(0, 4).First(p => !Shares(Place(play, p).timeOX, first.taskTimes[0].timeOX));
        VIPLTaskPanelScript other = Enumerable.Range(0, 4).Select(c => Card(play, c)).First(c => RightPlace(play, c.theTask) == wrong);
        Drag(play, Card(play, 0), wrong);
        Drag(play, other, RightPlace(play, first));
        foreach (VIPLTaskPanelScript card in Enumerable.Range(0, 4).Select(c => Card(play, c)).Where(c => c.theTask != first && c != other))
        {
            Drag(play, card, RightPlace(play, card.theTask));
        }
        Check(play);
        HA_VIPL_Result result = play.Field<HA_VIPL_Result>("currentResult");
        Assert.True(result.NumWrongTimeErrors > 0);
        Assert.True(Enumerable.Range(0, 4).Select(c => Card(play, c)).Single(c => c.theTask == first).IsWrong);
        Assert.Equal("Try again", play.Field<HeadAppButton>("rightContinueButton").Text);

        play.Do("call OnContinueButtonClicked");   // the same plan again: the first card onto its place swaps the two
        Assert.Equal(2, play.Field<HA_VIPL_Result>("currentResult").TrialNo);
        Drag(play, Enumerable.Range(0, 4).Select(c => Card(play, c)).Single(c => c.theTask == first), RightPlace(play, first));
        Check(play);
        Assert.Equal(0, play.Field<HA_VIPL_Result>("currentResult").NumErrors);
        Assert.Equal(0, VIPLDataSaver.instance.finishedLevel[0]);   // a plan right only at its second trial counts nothing

        // four plans right at once: the next level
        for (int plan = 0; plan < 4; plan++)
        {
            play.Do("call OnContinueButtonClicked");
            for (int c = 0; c < 4; c++)
            {
                VIPLTaskPanelScript card = Card(play, c);
                Drag(play, card, RightPlace(play, card.theTask));
            }
            Check(play);
        }
        Assert.Equal(1, VIPLDataSaver.instance.level);
        Assert.Equal("Great, the next level starts.", play.Field<TMPro.TextMeshProUGUI>("feedbackText0").text);
        EngineHost.RunFor(3);

        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.VIPL.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.VIPL, 0, (n, list) => sessions = list), () => sessions != null);
        Assert.Single(sessions);

        // the next start (the data saver reads the patient's data anew) begins at the new level
        VIPLDataSaver.instance.ForceTrainingSessionRestart();
        play.Player.LoadScene("VIPLSelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VIPLDataSaver.instance.current_VIPL_Param != null, 60));
        EngineHost.RunFor(1);
        Assert.Equal(0, VIPLDataSaver.instance.finishedLevel[1]);
        Assert.Contains("= \"2\"", play.Player.Command("show levelSelectButtonsPanel"));

        // the points the session brings are told, and the dialog goes on by itself after 10 s
        play.Do("click levelSelectButtonsPanel/levelSelectButtonPrefab(Clone)#2");
        Assert.Contains("You bring", play.Player.Command("show instructionPanel/instructionText"));
        Assert.True(EngineHost.RunUntil(() => !VIPLDataSaver.instance.showGiftPoints, 20));   // its continue button pressed itself
    }

    [Fact]
    public void PlanCheck_ConnectedTaskBeforeItsPartnerAndTwoTasksOverAnHourAreWrong()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VIPL);
        play.Player.LoadScene("VIPLSelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VIPLDataSaver.instance.current_VIPL_Param != null, 60));
        VIPLDataSaver.instance.level = 8;   // the hour view, two places an hour, connected tasks
        play.Player.LoadScene("VIPLTrainingScene");
        List<VIPLTaskPanelScript> cards = play.Field<List<RectTransform>>("taskPanels").Select(c => c.GetComponent<VIPLTaskPanelScript>()).ToList();
        List<Image> places = play.Field<List<Image>>("destPosImages");
        VIPLTaskPanelScript connected = cards.First(c => c.theTask.taskTimes[0].timekind == VIPLConst.TimeKind.Connected);
        VIPLTaskPanelScript partner = cards.Single(c => c.theTask.taskName == connected.theTask.connectedTaskName);
        Assert.Equal(VIPLConst.ConnectedTaskKind.Before, connected.theTask.connectedTaskKind);   // the partner comes first
        // the other cards on the first places of the day's last hours, away from the pair's
        int last = places.Count;
        foreach (VIPLTaskPanelScript card in cards.Where(c => c != connected && c != partner))
        {
            last -= 2;
            Drag(play, card, last);
        }

        Drag(play, connected, 0);   // in the first hour, before its partner in the second
        Drag(play, partner, 2);
        Check(play);
        Assert.True(play.Field<HA_VIPL_Result>("currentResult").NumWrongConnectionErrors > 0);
        Assert.True(connected.IsWrong);

        play.Do("call OnContinueButtonClicked");
        Drag(play, connected, 4);   // in the third hour: after it
        Check(play);
        Assert.False(connected.IsWrong);

        play.Do("call OnContinueButtonClicked");
        Drag(play, connected, 3);   // in the partner's hour: both over 60 minutes
        Check(play);
        Assert.True(partner.theTask.taskDurations[0] + connected.theTask.taskDurations[0] > 60);
        Assert.True(play.Field<HA_VIPL_Result>("currentResult").NumWrongDurationErrors > 0);
        Assert.True(connected.IsWrong);
    }

    [Fact]
    public void Level13_EveryPlanHoldsAsManyAppointmentsAsCards()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VIPL);
        play.Player.LoadScene("VIPLSelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VIPLDataSaver.instance.current_VIPL_Param != null, 60));
        play.Player.LoadScene("VIPLTrainingScene");
        for (int plan = 0; plan < 150; plan++)
        {
            play.Do("set levelInputField 13");
            play.Do("call OnRestartLevelButtonClicked");
            Assert.Equal(play.Field<List<RectTransform>>("taskPanels").Count, play.Field<VIPL_Tasks>("workTasks").VIPLTasks.Count);
        }
    }

    /// <summary>The plan checked; the patient reads the feedback while its result is saved.</summary>
    private static void Check(TrainingPlay play)
    {
        play.Do("call OnContinueButtonClicked");
        Assert.True(EngineHost.RunUntil(() => !play.Field<HA_VIPL_Result>("currentResult").NeedsSaving(), 30));
    }

    private static bool Shares(string timeOX, string otherTimeOX) => Enumerable.Range(0, 14).Any(h => timeOX[h] == 'X' && otherTimeOX[h] == 'X');

    private static VIPLTaskPanelScript Card(TrainingPlay play, int index) => play.Field<List<RectTransform>>("taskPanels")[index].GetComponent<VIPLTaskPanelScript>();

    private static VIPLPlaceholderHelper Place(TrainingPlay play, int index) => play.Field<List<Image>>("destPosImages")[index].GetComponent<VIPLPlaceholderHelper>();

    /// <summary>The day part (level 0: one place each) that the plan was made with for the task.</summary>
    private static int RightPlace(TrainingPlay play, VIPL_Task task)
    {
        int hour = play.Field<List<int>>("timeSlots").IndexOf(task.taskNo);
        return Enumerable.Range(0, 4).First(p => hour < VIPLConst.START_OF_DAYTIME[p + 1]);
    }

    /// <summary>Drags the card onto the place as the Player does (paths counted among their namesakes).</summary>
    private static void Drag(TrainingPlay play, VIPLTaskPanelScript card, int place)
    {
        Transform panel = card.transform.parent;
        Image target = play.Field<List<Image>>("destPosImages")[place];
        play.Do("drag " + PathOf(panel, card.transform) + " " + PathOf(panel, target.transform));
    }

    private static string PathOf(Transform panel, Transform child)
    {
        int n = 0;
        for (int i = 0; i <= child.GetSiblingIndex(); i++)
        {
            if (panel.GetChild(i).name == child.name) n++;
        }
        return "workingPanel/" + child.name + "#" + n;
    }
}
