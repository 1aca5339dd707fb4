// ALER (reaction to flying cards) played in process from startup to the saved result, and its judging and level rules.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("server stand-in")]
public class ALERTests
{
    /// <summary>
    /// Reads the scene script's private currentTrainingState and compares the enum by its name, so
    /// callers can pass state names as plain strings.
    /// </summary>
    private static string State(TrainingPlay play) => play.Field<ALERTrainingSceneScript.TrainingState>("currentTrainingState").ToString();

    /// <summary>
    /// Steps the engine until the named state is reached, with a limit of 30 for RunUntil; on
    /// failure the assert message names the state that never came.
    /// </summary>
    private static void WaitFor(TrainingPlay play, string state) =>
        Assert.True(EngineHost.RunUntil(() => State(play) == state, 30), "state " + state);

    [Fact]
    public void RoundWithEarlyLateAndWrongReactionsIsJudgedAndSaved()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.ALER);
        play.Player.LoadScene("ALERStartupScene");
        // The saver's parameters must be loaded before the settings are changed, because the
        // assert after the scene switch reads MaxReactiontime from this object.
        Assert.True(EngineHost.RunUntil(() => ALERDataSaver.instance.current_ALER_Param != null, 60));
        EngineHost.RunFor(1);
        play.Do("set maxReactiontimeToggle false");   // a fixed reaction time, no rehearsal
        play.Do("set maxReactiontimeSlider 40");        // 1000 ms
        play.Do("set numStimSlider 2");                 // 10 cards, 2 of them without the star
        play.Do("click ALERStartupSceneScript/Easy Button");
        play.Do("call OnDifficultyButtonClicked");
        play.WaitForScene("ALERTrainingScene");
        Assert.Equal(1000, ALERDataSaver.instance.current_ALER_Param.MaxReactiontime);

        WaitFor(play, "TS_ShowingTaskInstruction");
        play.Do("call OnGameContinueButtonClicked");
        // Held across the loop: judging a card advances currentStimNo, and that advance is what
        // ends the while loop.
        HA_ALER_Result result = play.Field<HA_ALER_Result>("currentResult");
        Assert.Equal(10, result.stimList.Count);
        Assert.Equal(2, result.stimList.FindAll(s => s.isIrrelevant).Count);
        bool early = false, late = false, wrong = false;
        // Each pass waits until the current card is half visible and then plays one case. The
        // first card with the star is hit early and repeats. The first starless card is hit once
        // fully visible, which counts as a wrong reaction. The next card with the star is left
        // until its reaction time runs out, then hit, which counts as too slow. All other starred
        // cards are hit on time, and the second starless card is left alone.
        while (result.currentStimNo < result.stimList.Count)
        {
            // Taken before the click, so the asserts below still check this card after the result
            // has moved on to the next one.
            ALER_Stim stim = result.CurrentStim;
            WaitFor(play, "TS_Stim_Half_Visible");
            if (!early && !stim.isIrrelevant)
            {
                play.Do("call OnGameContinueButtonClicked");   // before the card is up: the same card again
                early = true;
                Assert.Equal(1, stim.reaction.numReacInterstim);
                // The same card comes back. Its numReacInterstim is now 1, so it skips the late
                // case and is answered on time in the branch after it.
                continue;
            }
            if (stim.isIrrelevant && !wrong)
            {
                WaitFor(play, "TS_Stim_Full_Visible");
                play.Do("call OnGameContinueButtonClicked");
                wrong = true;
                Assert.True(stim.reaction.wasWrong);
            }
            else if (!stim.isIrrelevant && !late && stim.reaction.numReacInterstim == 0)
            {
                WaitFor(play, "TS_End_of_Max_Reactiontime");
                play.Do("call OnGameContinueButtonClicked");
                late = true;
                Assert.True(stim.reaction.wasTooSlow);
            }
            else if (!stim.isIrrelevant)
            {
                WaitFor(play, "TS_Stim_Full_Visible");
                play.Do("call OnGameContinueButtonClicked");
                Assert.False(stim.reaction.wasTooSlow || stim.reaction.wasWrong);
            }
            else
            {
                // No click here: not reacting to a starless card must end the card without an
                // error.
                Assert.True(EngineHost.RunUntil(() => stim.reaction.wasFinished, 30));
                Assert.False(stim.reaction.ErrorReac);
            }
        }
        // 3 of 10 with an error: 70 %, between the thresholds, so the level stays.
        Assert.Equal(70f, result.GetCorrectPercent());
        WaitFor(play, "TS_ShowingEvaluation");
        // A 70 % round keeps the level at 0.
        Assert.Equal(0, ALERDataSaver.instance.level);
        Assert.Equal(10, play.Field<GameObject>("reacTimeBarsPanel").transform.childCount - 1);   // a bar per card and the line

        List<Session_Result_Overview> sessions = null;
        // Run drives the request until the callback has set the list. Floor lets the saved percent
        // carry a fraction above 70.
        TrainingPlay.Run(ObdaRo.ALER.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.ALER, 0, (n, list) => sessions = list), () => sessions != null);
        Assert.Equal(70f, Mathf.Floor(Assert.Single(sessions).CorrectPercent));

        // A pause under the level message: the continue button ends it once, back at the message,
        // and the next continue starts the next round.
        play.Do("call OnPauseButtonClick");
        play.Do("call OnGameContinueButtonClicked");
        Assert.False(play.Field<UnsplashImageLoader>("unsplashImageLoader").pausePanel.activeSelf);
        Assert.Equal("TS_ShowingEvaluation", State(play));
        play.Do("call unsplashImageLoader.OnEndPauseButtonClicked");
        play.Do("call OnGameContinueButtonClicked");
        // A new currentResult object shows that the second continue began a new round.
        Assert.NotSame(result, play.Field<HA_ALER_Result>("currentResult"));
    }

    /// <summary>
    /// Builds a judged round without playing it: it appends a new result to the saver, takes 10
    /// cards at the current level (2 of them without the star) and marks the first numErrors as
    /// missing. That gives 2 errors 80 %, 3 errors 70 %, 6 errors 40 %, 9 errors 10 % and 0 errors
    /// 100 %.
    /// </summary>
    private static HA_ALER_Result Round(ALERDataSaver saver, int numErrors)
    {
        HA_ALER_Result result = saver.CreateAndAppendResult();
        result.stimList = ALERTrainingTasks.BuildStimList(saver.level, 10, 2);
        for (int i = 0; i < numErrors; i++)
            result.stimList[i].reaction.wasMissing = true;
        return result;
    }

    [Fact]
    public void LevelRule_UpAtEightyPercentDownBelowFiftyThenTheDifficulty()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.ALER);
        play.Player.LoadScene("ALERStartupScene");
        Assert.True(EngineHost.RunUntil(() => ALERDataSaver.instance.current_ALER_Param != null, 60));
        ALERDataSaver saver = ALERDataSaver.instance;
        saver.difficulty = 0;
        saver.level = 3;

        // At 80 % the level rises from 3 to 4, and 3 is recorded as the finished level.
        Assert.Equal(HA_LevelChangeKind.lckLevelUpNum, saver.SwitchDifficulies_SaveResult(Round(saver, 2)));
        Assert.Equal((4, 3), (saver.level, saver.CurrentFinishedLevel));
        Assert.Equal(HA_LevelChangeKind.lckStay, saver.SwitchDifficulies_SaveResult(Round(saver, 3)));
        // At 40 % the level drops from 4 to 3.
        Assert.Equal(HA_LevelChangeKind.lckLevelDown, saver.SwitchDifficulies_SaveResult(Round(saver, 6)));
        Assert.Equal((3, 3), (saver.level, saver.CurrentFinishedLevel));   // the finished level is kept

        // At the top level a full round moves up to the next difficulty and begins again at level
        // 0.
        saver.level = ALERConst.NUM_LEVELS - 1;
        Assert.Equal(HA_LevelChangeKind.lckDiffUp, saver.SwitchDifficulies_SaveResult(Round(saver, 0)));
        Assert.Equal((1, 0), (saver.difficulty, saver.level));
        // 10 % at difficulty 1, level 0 steps the difficulty down. The same loss at difficulty 0,
        // level 0 only reports the minimum and leaves both values at 0.
        Assert.Equal(HA_LevelChangeKind.lckDiffDown, saver.SwitchDifficulies_SaveResult(Round(saver, 9)));
        Assert.Equal(HA_LevelChangeKind.lckMinReached, saver.SwitchDifficulies_SaveResult(Round(saver, 9)));
        Assert.Equal((0, 0), (saver.difficulty, saver.level));
    }
}
