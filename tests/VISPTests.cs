// VISP (word groups, symbol words, crosswords) played in process from the level choice to the saved result, against the server stand-in; then its level rules.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("server stand-in")]
public class VISPTests
{
    [Fact]
    public void PlayWordGroupsFromLevelChoiceToSavedResult_OneWrongGroupThenUpALevel()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VISP);
        play.Player.LoadScene("VISPSelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VISPDataSaver.instance.current_VISP_Param != null, 60));
        EngineHost.RunFor(1);
        play.Do("click levelSelectButtonsPanel/levelSelectButtonPrefab(Clone)#1");
        play.WaitForScene("VISPTrainingScene");

        VISPTask task = play.Field<VISPTask>("currentTask");
        Assert.Equal(50, task.items.Count);
        for (int i = 0; i < task.items.Count; i++)
        {
            Assert.True(EngineHost.RunUntil(() => VISPDataSaver.instance.currentItemIndex == i && play.Field<bool>("groupWordReady"), 20));
            int group = task.groups.FindIndex(g => g.groupNo == task.items[i].groupNo);
            if (i == 0)
            {
                group = (group + 1) % task.groups.Count;   // the first word into another group
            }
            play.Do("click answersPanel/GroupBtn" + group);
            play.Do("click answersPanel/GroupBtn" + group);   // a second click goes on at once
        }

        // one error of 50 is below the 4 that level 1 allows: level 2; 49 words at 2 points, the
        // wrong one's -1 stopped at 0
        Assert.Equal(1, VISPDataSaver.instance.level);
        Assert.Equal(98, VISPDataSaver.instance.GamePoints);
        EngineHost.RunFor(3);
        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.VISP.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.VISP, 0, (n, list) => sessions = list), () => sessions != null);
        Assert.Equal(98f, Assert.Single(sessions).CorrectPercent, 0);

        // the next start (the data saver reads the patient's data anew) offers the new level
        VISPDataSaver.instance.ForceTrainingSessionRestart();
        play.Player.LoadScene("VISPSelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VISPDataSaver.instance.current_VISP_Param != null, 60));
        EngineHost.RunFor(1);
        Assert.True(VISPDataSaver.instance.levelAvailable[1]);
        Assert.Contains("= \"2\"", play.Player.Command("show levelSelectButtonsPanel"));
    }

    [Fact]
    public void CrosswordWordThatIsNoEnglishWordIsNotKnown_TwoSuchCrosswordsGoALevelDown()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VISP);
        play.Player.LoadScene("VISPSelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VISPDataSaver.instance.current_VISP_Param != null, 60));
        EngineHost.RunFor(1);
        VISPDataSaver.instance.level = 5;   // level 6: crosswords
        play.Player.LoadScene("VISPTrainingScene");
        play.WaitForScene("VISPTrainingScene");
        for (int crossword = 0; crossword < 2; crossword++)
        {
            EngineHost.RunFor(12);   // the instruction closes by itself
            for (int pass = 0; pass < 2; pass++)   // a click on the field already chosen turns to the crossing word: once more for any left empty
                foreach (var word in play.Field<List<List<VISPCrosswordLetterScript>>>("crosswordLetterScripts"))
                    foreach (var field in word)
                        if (field.Letter == ' ')
                        {
                            play.Do("click crosswordPanel/" + field.name);
                            play.Do("key Q");   // QQQ...: no English word
                        }
            play.Do("call OnContinueButtonClicked");
            EngineHost.RunFor(10);
            Assert.Contains("not known", play.Player.Command("show crosswordFeedbackText"));
            play.Do("call OnContinueButtonClicked");
            EngineHost.RunFor(3);
            play.Do("click instructionPanel.instructionEndButton");   // the next crossword
        }
        Assert.Equal(4, VISPDataSaver.instance.level);
    }

    [Fact]
    public void LevelRules_ErrorsBelowUpAboveDownNotBelowTheFirst_CrosswordStreaks()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VISP);
        play.Player.LoadScene("VISPSelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VISPDataSaver.instance.current_VISP_Param != null, 60));
        VISPDataSaver saver = VISPDataSaver.instance;

        HA_LevelChangeKind Finish(int level, int errors)
        {
            saver.level = level;
            HA_VISP_Result result = saver.CreateAndAppendResult();
            result.NumWrongGroupErrors = errors;
            return saver.SwitchDifficulies_SaveResult(result);
        }
        // level 1: up below 4 errors, down above 6
        Assert.Equal(HA_LevelChangeKind.lckStay, Finish(0, 5));
        Assert.Equal(HA_LevelChangeKind.lckMinReached, Finish(0, 7));
        Assert.Equal(HA_LevelChangeKind.lckDiffUp, Finish(0, 3));
        Assert.Equal(1, saver.level);
        Assert.Equal(HA_LevelChangeKind.lckDiffDown, Finish(1, 7));
        Assert.Equal(0, saver.level);

        // crosswords: two good ones in a row up, two bad ones down; a good one ends a bad streak
        saver.NewCrosswordSolution(false);
        saver.NewCrosswordSolution(true);
        saver.NewCrosswordSolution(false);
        Assert.Equal(HA_LevelChangeKind.lckStay, Finish(5, 0));
        saver.NewCrosswordSolution(false);
        Assert.Equal(HA_LevelChangeKind.lckDiffDown, Finish(5, 0));
        saver.NewCrosswordSolution(true);
        saver.NewCrosswordSolution(true);
        Assert.Equal(HA_LevelChangeKind.lckDiffUp, Finish(6, 0));
        saver.NewCrosswordSolution(true);
        saver.NewCrosswordSolution(true);
        Assert.Equal(HA_LevelChangeKind.lckMaxReached, Finish(7, 0));
    }
}
