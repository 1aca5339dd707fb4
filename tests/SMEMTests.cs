// SMEM (memory cards, standard) played in process from startup to the saved result, against the server stand-in.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("server stand-in")]
public class SMEMTests
{
    [Fact]
    public void PlayFromStartupToSavedResult_MemorizeThenWrongAndRightCard()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.SMEM);
        play.Player.LoadScene("SMEMStartupScene");
        // The startup scene loads both the parameters and the image pool, so the difficulty is
        // chosen only once both are there, waiting up to 60.
        Assert.True(EngineHost.RunUntil(() => SMEMDataSaver.instance.current_SMEM_Param != null && SMEMDataSaver.instance.imgPool != null, 60));
        play.Do("click SMEMStartupSceneScript/Easy Button");
        play.Do("call OnDifficultyButtonClicked");
        play.WaitForScene("SMEMTrainingScene");

        play.Do("call OnGameContinueButtonClicked");   // memorized
        EngineHost.RunFor(3);
        int wanted = play.Field<int>("secondPuzzlePieceNo");
        Assert.Equal(SMEMConst.PUZZLE_GAME_BTN_COUNT[(int)SMEM_GameMode.gmStandard, 0], play.Field<List<UnityEngine.UI.Button>>("pieceButtons").Count);
        // 1 - wanted never equals wanted, so this click is a wrong card: wanted 0 clicks card 1,
        // and wanted 1 clicks card 0.
        play.Do("click SMEMTrainingSceneScript/searchArea/" + (1 - wanted));
        EngineHost.RunFor(5);
        wanted = play.Field<int>("secondPuzzlePieceNo");   // a new card to find
        // The result is taken after the wrong turn and checked after the right one, so both turns
        // count in the same object.
        HA_SMEM_Result result = play.Field<HA_SMEM_Result>("currentResult");
        play.Do("click SMEMTrainingSceneScript/searchArea/" + wanted);
        EngineHost.RunFor(5);

        Assert.Equal(2, result.NumTurns);
        Assert.Equal(1, result.NumWrongTurns);
        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.SMEM_CMEM.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.SMEM, SMEM_GameMode.gmStandard, (n, list) => sessions = list), () => sessions != null);
        // One wrong turn out of two gives the single saved session 50 % correct.
        Assert.Equal(50f, Assert.Single(sessions).CorrectPercent);
    }
}
