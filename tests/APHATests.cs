// APHA (language exercises) played in process from startup to the saved result, against the server stand-in.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("server stand-in")]
public class APHATests
{
    /// <summary>Clicks an answer of the shown multiple choice that is (or is not) one of the right words.</summary>
    static void ClickAnswer(TrainingPlay play, bool right, params string[] rightWords)
    {
        for (int i = 0; ; i++)
        {
            string shown = play.Player.Command("show playArea/AnswerButton" + i + "/ButtonText");
            if (System.Array.Exists(rightWords, w => shown.Contains("\"" + w + "\"")) == right)
            {
                play.Do("click playArea/AnswerButton" + i);
                return;
            }
        }
    }

    /// <summary>
    /// The move ("DX,DY") from drag source DragImageFROM onto the K-th place from the top left where a
    /// drop target or drag source lies (one lying on another is one place), as the layout is shuffled.
    /// </summary>
    static string MoveOntoPlace(TrainingPlay play, string from, int k)
    {
        Transform area = play.Field<GameObject>("playArea").transform;
        Vector3 Center(Transform t) { Vector3[] c = new Vector3[4]; ((RectTransform)t).GetWorldCorners(c); return (c[0] + c[2]) / 2f; }
        var places = new List<Vector3>();
        foreach (Transform t in area)
            if ((t.name.StartsWith("DropTarget") || t.name.StartsWith("DragImage")) && !places.Exists(p => (p - Center(t)).magnitude < 1f))
                places.Add(Center(t));
        Vector3 move = places.OrderBy(p => -Mathf.Round(p.y)).ThenBy(p => p.x).ElementAt(k) - Center(area.Find("DragImage" + from));
        return move.x.ToString(CultureInfo.InvariantCulture) + "," + move.y.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>The module's training scene at the group's exercise, the patient's data read first.</summary>
    static void StartExercise(TrainingPlay play, int group, int exercise)
    {
        play.Player.LoadScene("APHAStartupScene");
        Assert.True(EngineHost.RunUntil(() => APHADataSaver.instance.current_APHA_Param != null, 60));
        EngineHost.RunFor(3);
        APHADataSaver.instance.currentGroup = group;
        APHADataSaver.instance.currentExercise = exercise;
        play.Player.LoadScene("APHATrainingScene");
        play.WaitForScene("APHATrainingScene");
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
            ClickAnswer(play, false, "dog", "horse");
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

    /// <summary>
    /// One task of an exercise class, answered right or wrong: module, group and exercise index,
    /// then the right words of a multiple choice, or the drags and clicks of a right answer and of a
    /// wrong one ("FROM TO|CLICKED|...": drag source DragImageFROM onto drop target DropTargetTO;
    /// "FROM @K": onto the K-th place of MoveOntoPlace).
    /// </summary>
    [Theory]
    [InlineData(GlobalConst.HA_TrainModule.APH0, 0, 1, "house;green", null, null)]
    [InlineData(GlobalConst.HA_TrainModule.APH3, 0, 1, "a knife;in water", null, null)]
    [InlineData(GlobalConst.HA_TrainModule.APH3, 1, 0, "a cup;a bed", null, null)]
    [InlineData(GlobalConst.HA_TrainModule.APH3, 2, 0, "hammer;spoon", null, null)]
    [InlineData(GlobalConst.HA_TrainModule.APH2, 3, 0, null, "_0_0 _0_0|_0_1 _0_1|_0_2 _0_2", "_0_0 _0_1|_0_1 _0_0|_0_2 _0_2")]
    [InlineData(GlobalConst.HA_TrainModule.APH0, 2, 0, null, "0 0|1 1|2 2", "0 1|1 0|2 2")]
    [InlineData(GlobalConst.HA_TrainModule.APH1, 3, 0, null,   // "The sun shines. Is it warm?": marks into gaps, a click raises a letter
        ". 0;16|? 0;30|ClickLettert|ClickLetteri#2", ". 0;3|. 0;8|? 0;16")]   // more wrong letters than places to mend
    [InlineData(GlobalConst.HA_TrainModule.APH2, 1, 0, null, "com 0|pu 1|ter 2", "ter 0|pu 1|com 2")]   // computer
    [InlineData(GlobalConst.HA_TrainModule.APH2, 2, 0, null, "a a|p p|p p#2|l l|e e", "e a|p p|p p#2|l l|a e")]   // apple
    [InlineData(GlobalConst.HA_TrainModule.APH2, 2, 3, null,   // red, tan, pink, blue
        "r r|e e|d d|t t|a a|n n|p p|i i|n n#2|k k|b b|l l|u u|e e#2", "d r|e e|r d|n t|a a|t n|p p|i i|n n#2|k k|b b|l l|u u|e e#2")]
    [InlineData(GlobalConst.HA_TrainModule.APH0, 4, 1, null,   // the missing letters of zebra, rabbit, sheep, goat, horse, camel, mouse, tiger
        "z zebra|a zebra#2|r rabbit|a rabbit#2|b rabbit#3|s sheep|e sheep#2|a goat|t goat#2|r horse|s horse#2|a camel|m camel#2|s mouse|e mouse#2|t tiger|r tiger#2",
        "a zebra|z zebra#2|b rabbit|a rabbit#2|r rabbit#3|s sheep|e sheep#2|a goat|t goat#2|r horse|s horse#2|a camel|m camel#2|s mouse|e mouse#2|t tiger|r tiger#2")]
    [InlineData(GlobalConst.HA_TrainModule.APH0, 3, 0, null,   // each animal onto its sound
        "0 0|1 1|2 2|3 3|4 4|5 5|6 6|7 7|8 8", "0 1|1 0|2 2|3 3|4 4|5 5|6 6|7 7|8 8")]
    [InlineData(GlobalConst.HA_TrainModule.APH0, 4, 0, null,   // fruit, animals, tools, clothes: each word into its group's column (places G, G+4, ... G+16)
        "0 @0|0 @4|0 @8|0 @12|0 @16|1 @1|1 @5|1 @9|1 @13|1 @17|2 @2|2 @6|2 @10|2 @14|2 @18|3 @3|3 @7|3 @11|3 @15|3 @19",
        "1 @0|0 @4|0 @8|0 @12|0 @16|0 @1|1 @5|1 @9|1 @13|1 @17|2 @2|2 @6|2 @10|2 @14|2 @18|3 @3|3 @7|3 @11|3 @15|3 @19")]
    [InlineData(GlobalConst.HA_TrainModule.APH2, 5, 0, null,   // "How does Tom make tea?": line 0 onto the drop line (after line 1: Finished wants two drops), the rest swapped into place
        "1 @0|0 @0|1 @1|2 @2|3 @3|4 @4|5 @5", "0 @0|1 @0")]
    public void ExerciseClass_RightAnswerScoresFull_WrongOneLess(GlobalConst.HA_TrainModule module, int group, int exercise, string rightWords, string rightDrags, string wrongDrags)
    {
        float[] percent = new float[2];
        for (int pass = 0; pass < 2; pass++)
        {
            using var play = new TrainingPlay(module);
            StartExercise(play, group, exercise);
            if (rightWords != null)
            {
                ClickAnswer(play, pass == 0, rightWords.Split(';'));
            }
            else
            {
                foreach (string drag in (pass == 0 ? rightDrags : wrongDrags).Split('|'))
                    play.Do(drag.Contains(" @") ? "drag playArea/DragImage" + drag.Split(' ')[0] + " " + MoveOntoPlace(play, drag.Split(' ')[0], int.Parse(drag.Split('@')[1]))
                        : drag.Contains(' ') ? "drag playArea/DragImage" + drag.Replace(" ", " playArea/DropTarget") : "click playArea/" + drag);
                play.Do("click playArea/FinishedButton");
            }
            EngineHost.RunFor(1);
            Assert.Equal(1, play.Field<HA_APHA_Result>("currentResult").numTasks);   // the task was answered
            percent[pass] = play.Field<HA_APHA_Result>("currentResult").CorrectPercent;
        }
        Assert.Equal(100f, percent[0]);
        Assert.True(percent[1] >= 0f && percent[1] < 100f, "wrong answer " + percent[1]);
    }

    /// <summary>Sequences 16 builds a sentence: its words dragged into their order score full, the first two swapped less.</summary>
    [Fact]
    public void SentenceBuilding_WordsInTheirOrderScoreFull_TwoSwappedLess()
    {
        float[] percent = new float[2];
        for (int pass = 0; pass < 2; pass++)
        {
            using var play = new TrainingPlay(GlobalConst.HA_TrainModule.APH2);
            StartExercise(play, 3, 2);
            string shown = play.Player.Command("show playArea");   // the drop targets in their row's order
            string[] words = shown.Contains("DragImagebirds") ? new[] { "birds", "sing", "in", "spring" } : new[] { "we", "drink", "hot", "tea" };
            if (pass == 1)
                (words[0], words[1]) = (words[1], words[0]);
            var targets = System.Text.RegularExpressions.Regex.Matches(shown, @"playArea/(DropTarget\d+)\n");
            for (int k = 0; k < words.Length; k++)
                play.Do("drag playArea/DragImage" + words[k] + " playArea/" + targets[k].Groups[1].Value);
            play.Do("click playArea/FinishedButton");
            EngineHost.RunFor(1);
            percent[pass] = play.Field<HA_APHA_Result>("currentResult").CorrectPercent;
        }
        Assert.Equal(100f, percent[0]);
        Assert.Equal(50f, percent[1]);
    }

    [Fact]
    public void LevelSteps_ThreeLostStarsGoBackAnExerciseGroupOrStop_FullStarsAtTheModulesEndGoToTheNextModule()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.APH0);
        play.Player.LoadScene("APHAStartupScene");
        Assert.True(EngineHost.RunUntil(() => APHADataSaver.instance.current_APHA_Param != null, 60));
        APHADataSaver saver = APHADataSaver.instance;
        APHADataSaver.APHA_LevelChangeKind Step(int group, int exercise, int stars)
        {
            saver.currentGroup = group;
            saver.currentExercise = exercise;
            HA_APHA_Result result = saver.CreateAndAppendResult();
            result.numTasks = 1;
            _ = saver.CurrentStarsCount;   // stars count per exercise: read first, a new exercise starts at 0
            saver.CurrentStarsCount = stars;
            return saver.SwitchDifficulies_SaveResult(result);
        }
        Assert.Equal(APHADataSaver.APHA_LevelChangeKind.lckStay, Step(0, 1, -2));
        Assert.Equal(APHADataSaver.APHA_LevelChangeKind.lckLevelDown, Step(0, 1, -3));
        Assert.Equal((0, 0), (saver.currentGroup, saver.currentExercise));
        Assert.Equal(APHADataSaver.APHA_LevelChangeKind.lckDiffDown, Step(1, 0, -3));
        Assert.Equal(APHADataSaver.APHA_LevelChangeKind.lckMinReached, Step(0, 0, -3));
        Assert.Equal(0, saver.CurrentStarsCount);   // as at the top: the next loss does not report the lowest level again
        Assert.Equal(APHADataSaver.APHA_LevelChangeKind.lckLevelUpNum, Step(0, 0, saver.current_APHA_Param.NumTasksPerExercise));
        Assert.Equal(APHADataSaver.APHA_LevelChangeKind.lckDiffUp, Step(0, 1, saver.current_APHA_Param.NumTasksPerExercise));
        Assert.Equal(APHADataSaver.APHA_LevelChangeKind.lckModuleUp, Step(4, 1, saver.current_APHA_Param.NumTasksPerExercise));
        Assert.Equal((GlobalConst.HA_TrainModule.APH1, 0, 0), (saver.currentModule, saver.currentGroup, saver.currentExercise));
    }
}
