// TIME (anticipation, clock and calendar tasks) played in process from startup to the saved result, its rules and its calendar splitter.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("server stand-in")]
public class TIMETests
{
    /// <summary>
    /// Waits up to 60 for the startup parameters, plus one more engine run, then picks the area by
    /// its button and goes on to the level choice.
    /// </summary>
    private static void StartArea(TrainingPlay play, string areaButton)
    {
        play.Player.LoadScene("TIMEStartupScene");
        Assert.True(EngineHost.RunUntil(() => TIMEDataSaver.instance.current_TIME_Param != null, 60));
        EngineHost.RunFor(1);
        play.Do("click TIMEStartupSceneScript/" + areaButton);
        play.Do("call OnDifficultyButtonClicked");
        play.WaitForScene("TIMESelectLevelScene");
    }

    private static void StartFirstLevel(TrainingPlay play, string areaButton)
    {
        StartArea(play, areaButton);
        play.Do("click TIMESelectLevelSceneScript/levelSelectButtonsPanel/levelSelectButtonPrefab(Clone)");
        play.WaitForScene("TIMETrainingScene");
    }

    private static void Answer(TrainingPlay play, int index)
    {
        // The button number is one-based, so index 0 clicks #1.
        play.Do("click answerButtonsPanel/answerButtonPanelPrefab(Clone)#" + (index + 1));
        // Two engine runs let the answer be scored before callers read points or results.
        EngineHost.RunFor(2);
    }

    [Fact]
    public void ClockTaskAnsweredRightIsSavedAndTheNextStartResumesThere()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.TIME);
        StartFirstLevel(play, "Clock Button");

        TIME_QandA task = play.Field<TIME_QandA>("QandA");
        Assert.Equal(4, task.answers.Count);
        Answer(play, task.correctAnswerIndex);
        // Clock area (difficulty 1), level 0: (1+1)*6 + 0*2 points and a star.
        Assert.Equal(12, TIMEDataSaver.instance.GamePoints);
        Assert.Equal(1, TIMEDataSaver.instance.GetPuzzleLevelStars(1, 0));

        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.TIME.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.TIME, 0, (n, list) => sessions = list), () => sessions != null);
        Assert.Equal(100f, Assert.Single(sessions).CorrectPercent);
        // The session level is the one TIMEConst.SessionLevel builds from area 1 and level 0.
        Assert.Equal(TIMEConst.SessionLevel(1, 0), sessions[0].Level);

        // A new start reads the stars and the area back from the server.
        TIMEDataSaver.instance.ForceTrainingSessionRestart();
        // Difficulty is set to 0, so the wait below only ends once the startup has set it back to
        // 1 from what it read.
        TIMEDataSaver.instance.difficulty = 0;
        play.Player.LoadScene("TIMEStartupScene");
        Assert.True(EngineHost.RunUntil(() => TIMEDataSaver.instance.current_TIME_Param != null && TIMEDataSaver.instance.difficulty == 1, 60));
        Assert.Equal(1, TIMEDataSaver.instance.GetPuzzleLevelStars(1, 0));
    }

    [Fact]
    public void StarsLevelsAndThreeFailuresDown_AtTheBottomTheCountdownGetsLonger()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.TIME);
        play.Player.LoadScene("TIMEStartupScene");
        Assert.True(EngineHost.RunUntil(() => TIMEDataSaver.instance.current_TIME_Param != null, 60));
        TIMEDataSaver saver = TIMEDataSaver.instance;
        // With two stars per level, a level is passed after two right answers.
        saver.UpdateCurrentParam(saver.current_TIME_Param.CloneAndChangeStarsPerLevel(2));
        saver.difficulty = 0;
        saver.level = 0;
        // Creates a result with the given outcome, feeds it to SwitchDifficulies_SaveResult and
        // returns the level change that call decides.
        HA_LevelChangeKind Task(bool correct)
        {
            HA_TIME_Result result = saver.CreateAndAppendResult();
            result.wasCorrect = correct;
            return saver.SwitchDifficulies_SaveResult(result);
        }

        Assert.Equal(HA_LevelChangeKind.lckStarUp, Task(true));
        Assert.Equal(HA_LevelChangeKind.lckLevelUpNum, Task(true));
        // The second right answer filled level 0 with 2 stars and moved on to level 1, which
        // starts without a star.
        Assert.Equal((0, 1, 0), (saver.difficulty, saver.level, saver.GetPuzzleLevelStars(0, 1)));
        Assert.Equal(2, saver.GetPuzzleLevelStars(0, 0));
        Assert.Equal(HA_LevelChangeKind.lckStay, Task(false));
        Assert.Equal(HA_LevelChangeKind.lckStay, Task(false));
        // The first two wrong answers stay on the level; the third drops from level 1 to 0.
        Assert.Equal(HA_LevelChangeKind.lckLevelDown, Task(false));
        Assert.Equal(0, saver.level);

        int countdown = saver.current_TIME_Param.TimeUntilCountdownEnds;
        // With no stars left on the lowest level, three more failures cannot go down and give
        // lckMinReached instead, lengthening the countdown by 1.
        saver.CurrentPuzzleLevelStars = 0;
        Task(false);
        Task(false);
        Assert.Equal(HA_LevelChangeKind.lckMinReached, Task(false));
        Assert.Equal(countdown + 1, saver.current_TIME_Param.TimeUntilCountdownEnds);

        // The last of the three areas' last level gives way to nothing more.
        saver.difficulty = 2;
        // This is the last index of area 2's levels. With 1 star of 2, one right answer passes it,
        // but no level follows.
        saver.level = TIMEConst.NUM_LEVELS[2] - 1;
        saver.CurrentPuzzleLevelStars = 1;
        Assert.Equal(HA_LevelChangeKind.lckMaxReached, Task(true));
    }

    [Fact]
    public void CalendarQuestionIsAnsweredFromTheDrawnMonth()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.TIME);
        StartFirstLevel(play, "Calendar Button");

        TIME_QandA task = play.Field<TIME_QandA>("QandA");
        // Single fails unless the question text matches exactly one easy question of the drawn
        // calendar.
        TimeItCalendar.CalQuestion asked = task.currentCal.easyCalQuestions.Single(q => q.q == task.question);
        // The calendar lists the right answer first; the buttons hold them shuffled.
        Assert.Equal(asked.answers[0], task.answers[task.correctAnswerIndex]);
        // The answers are compared sorted, so the buttons must hold the same answers in any order.
        Assert.Equal(asked.answers.OrderBy(a => a), task.answers.OrderBy(a => a));
        string[] drawn = play.Field<RectTransform>("calendarDrawPanel").GetComponentsInChildren<Text>(true).Select(t => t.text).ToArray();
        Assert.All(task.currentCal.calEntries, e => Assert.Contains(e.entryName, drawn));

        // This picks the next button after the right one, wrapping around, so it is never the
        // right one: with the right answer at 3 of 4, it clicks 0.
        Answer(play, (task.correctAnswerIndex + 1) % task.answers.Count);
        Assert.False(play.Field<HA_TIME_Result>("currentResult").wasCorrect);
        Assert.Equal(0, TIMEDataSaver.instance.GamePoints);
    }

    [Fact]
    public void ClockHandsSetWithTheButtonsAreCheckedAgainstTheTask()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.TIME);
        StartArea(play, "Clock Button");
        // Level 6 is set by hand and the training scene reloaded, skipping the level choice.
        TIMEDataSaver.instance.level = 6;   // set the analog clock
        play.Player.LoadScene("TIMETrainingScene");
        play.WaitForScene("TIMETrainingScene");
        TIME_QandA task = play.Field<TIME_QandA>("QandA");
        Assert.True(task.isTimeEditTask);
        Assert.Equal(task.answers[0], play.Field<Text>("timeToSetText").text);

        AnalogClockScript clock = play.Field<AnalogClockScript>("analogClockScript");
        // The finished button is disabled at the start of the task.
        Assert.False(play.Field<Button>("finishedButton").interactable);
        // Hours step round modulo 12 to the task's hour: from 10 to 2 that is 10, 11, 0, 1, so
        // four AddHours calls.
        for (int h = clock.hour; h != task.hourMinute.Hour; h = (h + 1) % 12)
            play.Do("call analogClockScript.AddHours");
        // Minutes move one call at a time, up or down, until they equal the task's.
        while (clock.minute != task.hourMinute.Minute)
            play.Do(clock.minute < task.hourMinute.Minute ? "call analogClockScript.AddMinutes" : "call analogClockScript.SubMinutes");
        play.Do("click finishedButton");
        EngineHost.RunFor(1);
        Assert.True(play.Field<HA_TIME_Result>("currentResult").wasCorrect);
        Assert.Equal((1 + 1) * 6 + 6 * 2, TIMEDataSaver.instance.GamePoints);

        play.Do("call OnGameContinueButtonClicked");
        EngineHost.RunFor(1);
        task = play.Field<TIME_QandA>("QandA");
        play.Do("call analogClockScript.AddMinutes");   // 10:10, the clock's start plus a minute
        play.Do("click finishedButton");
        EngineHost.RunFor(1);
        // Whether the one added minute hits the new task is left open; the result and the feedback
        // hands must agree with it either way.
        bool right = clock.dateTime == task.hourMinute.dateTime;
        Assert.Equal(right, play.Field<HA_TIME_Result>("currentResult").wasCorrect);
        Assert.Equal(!right, clock.showFeedbackHands);
    }

    [Fact]
    public void TimeCalendarSplitter_DragMovesItAndSizesBothSides_WithinItsLimits()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.TIME);
        StartFirstLevel(play, "Calendar Button");
        // Dragged 160 px to the left in the 1600 px play area: 40 %, the 100 px splitter between the sides.
        play.Do("drag horizontalSplitter -160,0");
        Assert.Equal("40", play.Player.Command("call horizontalSplitter.get_SplitterPosPercent"));
        // 40 % of 1600 is 640. Less half of the 100 px splitter, the right panel is 590 wide, and
        // the left is 1600 − 640 − 50 = 910.
        Assert.Equal((590f, 910f), (play.Field<RectTransform>("playRightPanel").sizeDelta.x, play.Field<RectTransform>("playLeftPanel").sizeDelta.x));
        play.Do("drag horizontalSplitter 1000,0");
        // Dragged far to the right, the splitter stops at its upper limit of 75 %.
        Assert.Equal("75", play.Player.Command("call horizontalSplitter.get_SplitterPosPercent"));
    }
}
