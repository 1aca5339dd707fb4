// VISE (pairs and dots) played in process from startup to the saved result, against the server stand-in.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("server stand-in")]
public class VISETests
{
    [Fact]
    public void PlayImagePairsFromStartupToSavedResult_WrongPairThenRightPairs()
    {
        using var play = StartEasyImagePairs();
        Assert.Equal(100, VISEDataSaver.instance.current_VISE_Param.PercentageImages);

        List<int> pairOf = play.Field<List<int>>("pieceNo");
        Assert.Equal(VISEConst.PUZZLE_GAME_BTN_COUNT[0], pairOf.Count);
        HA_VISE_Result result = play.Field<HA_VISE_Result>("currentResult");
        int first = 0, partner = pairOf.IndexOf(pairOf[0], 1), other = pairOf.FindIndex(p => p != pairOf[0]);
        ClickPair(play, first, other);
        Assert.Equal(1, result.NumWrongChoices);
        EngineHost.RunFor(13);   // the continue button presses itself 10 s after a wrong pair
        ClickPair(play, first, partner);
        play.Do("call OnGameContinueButtonClicked");   // the last pair is left: the puzzle is done
        EngineHost.RunFor(5);

        // 2 pairs and 1 wrong pair: 67 %, no star won or lost. 4 pieces at Easy: 4*2 for the pair
        // and 4*2 for the finished puzzle; the wrong pair's -4 stops at 0 points.
        Assert.Equal(16, VISEDataSaver.instance.GamePoints);
        Assert.Equal(0, VISEDataSaver.instance.GetPuzzleLevelStars(VISEConst.VISE_Difficulty.Easy, 0));
        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.VISE.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.VISE, 0, (n, list) => sessions = list), () => sessions != null);
        Assert.Equal(67f, Assert.Single(sessions).CorrectPercent, 0);
        Assert.Equal(8, sessions[0].Level);   // Easy, level 0
    }

    [Fact]
    public void BasicsLevelWithEightDots_AllDotsLieInTheSearchArea()
    {
        using var play = OpenStartup(canStartAllDifficulties: true);
        play.Do("click VISEStartupSceneScript/Basics Button");
        play.Do("call OnDifficultyButtonClicked");
        play.WaitForScene("VISESelectLevelScene");
        play.Do("click levelSelectButtonsPanel/levelSelectButtonPrefab(Clone)#4");
        play.WaitForScene("VISETrainingScene");

        // 8 dots in 3 rows: 3 columns, the last row holding 2.
        Vector2 area = play.Field<Vector2>("searchAreaSize");
        List<Vector3> dots = play.Field<List<Vector3>>("basicsDotPoss");
        Assert.Equal(8, dots.Count);
        Assert.All(dots, dot => Assert.InRange(dot.y, -area.y / 2, area.y / 2));
    }

    [Fact]
    public void RightPairThenItsFirstPieceClickedAgain_GoesOnWithThePuzzle()
    {
        using var play = StartEasyImagePairs();
        List<int> pairOf = play.Field<List<int>>("pieceNo");
        ClickPair(play, 0, pairOf.IndexOf(pairOf[0], 1));
        play.Do("click VISETrainingSceneScript/searchArea/0");
        EngineHost.RunFor(5);

        // The pair is taken away and the last one finishes the puzzle: 4*2 for the pair and 4*2 for the puzzle.
        Assert.Equal(16, VISEDataSaver.instance.GamePoints);
    }

    /// <summary>The startup scene with picture pairs only, and the training at Easy's first level, its pieces faded in.</summary>
    private static TrainingPlay StartEasyImagePairs()
    {
        var play = OpenStartup(canStartAllDifficulties: false);
        play.Do("set percentageMathSlider 0");
        play.Do("set percentageMoneySlider 0");
        play.Do("set percentageRotationSlider 0");
        play.Do("call OnPercentageSliderChanged 0");
        play.Do("click VISEStartupSceneScript/Easy Button");
        play.Do("call OnDifficultyButtonClicked");
        play.WaitForScene("VISETrainingScene");
        EngineHost.RunFor(3);   // the pieces fade in
        return play;
    }

    /// <summary>The startup scene for the patient, its image pools built.</summary>
    private static TrainingPlay OpenStartup(bool canStartAllDifficulties)
    {
        var play = new TrainingPlay(GlobalConst.HA_TrainModule.VISE);
        play.PatientUser.patient.CanStartAllDifficulties = canStartAllDifficulties;
        play.Player.LoadScene("VISEStartupScene");
        Assert.True(EngineHost.RunUntil(() => VISEDataSaver.instance.current_VISE_Param != null && VISEDataSaver.instance.imagesForCrazyPool != null, 60));
        return play;
    }

    private static void ClickPair(TrainingPlay play, int first, int second)
    {
        play.Do("click VISETrainingSceneScript/searchArea/" + first);
        EngineHost.RunFor(0.5f);
        play.Do("click VISETrainingSceneScript/searchArea/" + second);
        EngineHost.RunFor(0.5f);
    }
}
