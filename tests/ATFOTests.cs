// ATFO (find the same one) played in process from startup to the saved result, against the server stand-in.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("server stand-in")]
public class ATFOTests
{
    [Fact]
    public void PlayFromStartupToSavedResult_WrongPickThenRightPick()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.ATFO);
        StartEasy(play);

        int correct = play.Field<int>("correctIndex");
        List<UnityEngine.UI.Button> tiles = play.Field<List<UnityEngine.UI.Button>>("pieceButtons");
        Assert.Equal(ATFOConst.PUZZLE_GAME_BTN_COUNT[0], tiles.Count);
        play.Do("click ATFOTrainingSceneScript/searchArea/" + (correct + 1) % tiles.Count);
        Assert.Equal(1, play.Field<HA_ATFO_Result>("currentResult").NumWrongChoices);

        play.Do("call OnGameContinueButtonClicked");
        EngineHost.RunFor(3);
        Assert.Equal(correct, play.Field<int>("correctIndex"));   // the same puzzle again
        play.Do("click ATFOTrainingSceneScript/searchArea/" + correct);
        EngineHost.RunFor(3);
        // 4 tiles at Easy give 4*2 points; the wrong pick took half of that, down to 0 at most.
        Assert.Equal(8, ATFODataSaver.instance.GamePoints);
        Assert.Equal(0, ATFODataSaver.instance.GetPuzzleLevelStars(0, 0));   // 50 % correct: no star won, none lost

        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.ATFO.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.ATFO, 0, (n, list) => sessions = list), () => sessions != null);
        Assert.Equal(50f, Assert.Single(sessions).CorrectPercent);
    }

    [Fact]
    public void ImageImageMode_TheEasyLevelGetsItsPictures()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.ATFO);
        StartEasy(play, "click ATFOStartupSceneScript/ImageImage Toggle");
        Assert.Equal(ATFO_AphasiaMode.amImageImage, ATFODataSaver.instance.current_ATFO_Param.AphasiaMode);
        Assert.DoesNotContain("no more pictures", play.Player.Command("show messagePanel"));

        play.Do("click ATFOTrainingSceneScript/searchArea/" + play.Field<int>("correctIndex"));
        EngineHost.RunFor(3);
        Assert.Equal(8, ATFODataSaver.instance.GamePoints);
    }

    /// <summary>The startup scene, the settings commands given, and the easy level's training.</summary>
    private static void StartEasy(TrainingPlay play, params string[] settings)
    {
        play.Player.LoadScene("ATFOStartupScene");
        Assert.True(EngineHost.RunUntil(() => ATFODataSaver.instance.current_ATFO_Param != null && ATFODataSaver.instance.imgPool != null, 60));
        foreach (string setting in settings)
            play.Do(setting);
        play.Do("click ATFOStartupSceneScript/Easy Button");
        play.Do("call OnDifficultyButtonClicked");
        play.WaitForScene("ATFOTrainingScene");
    }
}
