// The star, level, difficulty and time-limit rules of VISE, ATFO and SMEM, and their empty image pool path.
using System;
using System.Collections;
using System.Collections.Generic;
using ObdaRo;
using UnityEngine;
using Xunit;

/// <summary>
/// Sharing this collection with the other test classes keeps xUnit from running them in parallel,
/// which matters because every test here writes to the same data saver singletons.
/// </summary>
[Collection("server stand-in")]
public class TrainingRulesTests
{
    /// <summary>An image pool that holds no picture for any request.</summary>
    private class EmptyPool : ImgPool_SMEM_CMEM_ATFO_VISE
    {
        /// <summary>
        /// No request asks for a download, whatever the count, difficulty or language.
        /// </summary>
        public bool DownloadNeededForGetImageTiles(int numTilesToGet, int difficultyIdx, ImageLabelStatus labelStatus, string patLanguage) => false;
        public IEnumerator GetImageTiles(int numTilesToGet, int numTilesToPreload, int difficultyIdx, ImageLabelStatus labelStatus, string patLanguage, Action<List<ImgTile>> successCallback, Action tooFewImagesCallback)
        {
            // Every request ends in the too-few-images path before the first yield, so the
            // callback runs on the coroutine's first step and the success callback is never
            // called.
            tooFewImagesCallback();
            yield break;
        }
    }

    /// <summary>
    /// Appends one answered result and lets the saver judge it. With basicsDots at 0, the wrong
    /// choices are counted one by one in math play mode. Otherwise they go only to the Basics
    /// count, and the math count stays 0.
    /// </summary>
    private static HA_LevelChangeKind ViseResult(VISEDataSaver saver, int numWrong, int basicsDots = 0)
    {
        HA_VISE_Result result = saver.CreateAndAppendResult(null);
        result.UserDidMakeChoice = true;
        result.BasicsNumDots = basicsDots;
        result.BasicsNumWrongChoicesNormal = basicsDots > 0 ? numWrong : 0;
        for (int i = 0; i < numWrong && basicsDots == 0; i++)
            result.IncNumWrongChoices(VISEConst.VISE_Playmode.VPMath);
        // Only the level change kind is checked; the float the saver gives back is dropped.
        return saver.SwitchDifficulies_SaveResult(result, out float _);
    }

    /// <summary>
    /// Places the saver directly at a difficulty, level and star count, so each rule can be tried
    /// without playing up to it.
    /// </summary>
    private static void ViseAt(VISEDataSaver saver, VISEConst.VISE_Difficulty difficulty, int level, int stars)
    {
        saver.difficulty = difficulty;
        saver.level = level;
        saver.CurrentPuzzleLevelStars = stars;
    }

    [Fact]
    public void Vise_StarUpFromEightyPercent_LevelAndDifficultyUpAtFullStars_DownBelowHalf_BasicsTwoStars()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VISE);
        VISEDataSaver saver = VISEDataSaver.instance;
        // Two stars per level keep the walk short: one star, then the second opens the next level.
        saver.UpdateCurrentParam(new HA_VISE_Param(play.PatientUser.patient).CloneAndChangeStarsPerLevel(2));
        ViseAt(saver, VISEConst.VISE_Difficulty.Easy, 0, 0);

        Assert.Equal(HA_LevelChangeKind.lckStarUp, ViseResult(saver, 0));        // 2 pairs, none wrong: 100 %
        // This result is created after the first star is won and before the level-up, so the star
        // count it holds is 1.
        HA_VISE_Result firstResult = saver.CreateAndAppendResult(null);
        Assert.Equal(HA_LevelChangeKind.lckStay, ViseResult(saver, 1));          // 67 %
        Assert.Equal(HA_LevelChangeKind.lckLevelUpNum, ViseResult(saver, 0));    // the second star of 2
        Assert.Equal(0, saver.GetPuzzleLevelStars(VISEConst.VISE_Difficulty.Easy, 1));   // level 2 opened
        Assert.Equal(1, firstResult.CurrentPuzzleLevelStarCount);                // a queued result keeps its stars
        Assert.Equal(HA_LevelChangeKind.lckLevelDown, ViseResult(saver, 4));     // 3 pairs, 4 wrong: 43 %
        Assert.Equal(0, saver.level);

        // At level 7 with one of two stars, the next star finishes Easy's last level, so the
        // difficulty rises instead and the level starts again at 0.
        ViseAt(saver, VISEConst.VISE_Difficulty.Easy, 7, 1);
        Assert.Equal(HA_LevelChangeKind.lckDiffUp, ViseResult(saver, 0));
        Assert.Equal((VISEConst.VISE_Difficulty.Medium, 0), (saver.difficulty, saver.level));
        // Crazy at its last level has no higher difficulty left.
        ViseAt(saver, VISEConst.VISE_Difficulty.Crazy, 7, 1);
        Assert.Equal(HA_LevelChangeKind.lckMaxReached, ViseResult(saver, 0));
        // Below half at Easy's first level drops to Basics rather than a level down.
        ViseAt(saver, VISEConst.VISE_Difficulty.Easy, 0, 0);
        Assert.Equal(HA_LevelChangeKind.lckDiffDown, ViseResult(saver, 3));      // 2 pairs, 3 wrong: 40 %
        Assert.Equal(VISEConst.VISE_Difficulty.Basics, saver.difficulty);

        // At five stars per level, the level-up two results later shows that Basics keeps its own
        // star count.
        saver.UpdateCurrentParam(saver.current_VISE_Param.CloneAndChangeStarsPerLevel(5));
        Assert.Equal(HA_LevelChangeKind.lckStarUp, ViseResult(saver, 0, 4));     // 4 dots, none wrong
        Assert.Equal(HA_LevelChangeKind.lckLevelUpNum, ViseResult(saver, 1, 4)); // Basics needs 2 stars; 4 of 5 right is 80 %
    }

    /// <summary>The image set of a puzzle, as the pool hands it on.</summary>
    private class ImgSet : IImgSet
    {
        public int GetDifficultyIdx() => 0;
        public string GetId() => "img0";
        public IEnumerator setImgDifficulty(int newDiffiIdx, HA_User user, Action doneCallback) { yield break; }
        public IEnumerator markImgAsCritical(string comment) { yield break; }
        public IEnumerator doNotUseAsAPHAImageForWord(string APHAWord, HA_User langInfo, int tileIdx, Action requestFinished) { yield break; }
    }

    /// <summary>
    /// Each pick gets a new image set, and only its find time varies between calls.
    /// </summary>
    private static HA_LevelChangeKind AtfoPick(ATFODataSaver saver, int findtimeMS)
    {
        HA_ATFO_Result result = saver.CreateAndAppendResult(new ImgSet());
        result.UserDidMakeChoice = true;
        result.FindtimeMS = findtimeMS;
        return saver.SwitchDifficulies_SaveResult(result, out float _, out int _);
    }

    [Fact]
    public void Atfo_FullStarsSetTheTimeLimitTo95PercentOfTheMedianFindTime_SlowerDropsIt_FasterGoesUp()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.ATFO);
        ATFODataSaver saver = ATFODataSaver.instance;
        // With the time limit on, the star that fills a level first sets the limit instead of
        // raising the level.
        saver.UpdateCurrentParam(new HA_ATFO_Param(play.PatientUser.patient).CloneAndChangeStarsPerLevel(2).CloneAndChangeWithTimelimit(true));
        saver.difficulty = 0;
        saver.level = 0;

        Assert.Equal(HA_LevelChangeKind.lckStarUp, AtfoPick(saver, 2000));
        // This would be the second of two stars; instead the limit is set from the find times so
        // far, 2000 and 1000 ms.
        Assert.Equal(HA_LevelChangeKind.lckTimelimitEnabled, AtfoPick(saver, 1000));
        Assert.Equal(1425, saver.timeLimit);                                      // 95 % of the median 1500 ms
        // Two picks slower than 1425 ms: the second reports the limit missed and clears it to -1.
        AtfoPick(saver, 2000);
        Assert.Equal(HA_LevelChangeKind.lckTimelimitMissed, AtfoPick(saver, 2000));
        Assert.Equal(-1, saver.timeLimit);
        // Two fast picks fill the stars again, and the limit is set anew from the find times.
        AtfoPick(saver, 1000);
        Assert.Equal(HA_LevelChangeKind.lckTimelimitEnabled, AtfoPick(saver, 1000));
        // Picks of 900 ms lie under the new limit, so filling the stars now raises the level.
        AtfoPick(saver, 900);
        Assert.Equal(HA_LevelChangeKind.lckLevelUpNum, AtfoPick(saver, 900));     // within 950 ms
        Assert.Equal(1, saver.level);
    }

    [Fact]
    public void Smem_ImageImageGoesOnToHard_WordsStopAtMedium()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.SMEM);
        SMEMDataSaver saver = SMEMDataSaver.instance;
        foreach (var (mode, expected) in new[] { (SMEM_AphasiaMode.amImageImage, HA_LevelChangeKind.lckDiffUp), (SMEM_AphasiaMode.amWordWord, HA_LevelChangeKind.lckMaxReached) })
        {
            saver.UpdateCurrentParam(new HA_SMEM_Param(play.PatientUser.patient, SMEM_GameMode.gmStandard).CloneAndChangeStarsPerLevel(2).CloneAndChangeAphasiaMode(mode));
            // Difficulty 1, level 7 and one star short: the star ends the last level of that
            // difficulty. Image-image mode then moves up a difficulty, while word-word mode has
            // none above it.
            saver.difficulty = 1;
            saver.level = 7;
            saver.CurrentPuzzleLevelStars = 1;
            HA_SMEM_Result result = saver.CreateAndAppendResult(new ImgSet());
            result.NumTurns = 1;
            Assert.Equal(expected, saver.SwitchDifficulies_SaveResult(result, out float _));
        }
    }

    [Fact]
    public void EmptyPool_TheTrainingEndsWithItsMessage_ViseAndAtfo()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VISE);
        // The chained assignment gives all three VISE pools the same empty pool.
        VISEDataSaver.instance.imagesToMatchPool = VISEDataSaver.instance.imagesToRotatePool = VISEDataSaver.instance.imagesForCrazyPool = new EmptyPool();
        play.Player.LoadScene("VISEStartupScene");
        Assert.True(EngineHost.RunUntil(() => VISEDataSaver.instance.current_VISE_Param != null, 60));
        EngineHost.RunFor(2);   // the scene sets its sliders from the param once the rest is read
        foreach (string slider in new[] { "Math", "Money", "Rotation" })
            play.Do("set percentage" + slider + "Slider 0");
        play.Do("call OnPercentageSliderChanged 0");
        play.Do("click VISEStartupSceneScript/Easy Button");
        play.Do("call OnDifficultyButtonClicked");
        play.WaitForScene("VISETrainingScene");
        Assert.Contains("no more pictures", play.Player.Command("show messageText"));
        play.Do("call OnGameContinueButtonClicked");
        play.WaitForScene("ModuleChoiceScene");

        // ATFO's startup scene is loaded for the module set here, and its single pool is swapped
        // for the empty one.
        UserDataSaver.instance.currentTrainModule = GlobalConst.HA_TrainModule.ATFO;
        ATFODataSaver.instance.imgPool = new EmptyPool();
        play.Player.LoadScene("ATFOStartupScene");
        Assert.True(EngineHost.RunUntil(() => ATFODataSaver.instance.current_ATFO_Param != null, 60));
        play.Do("click ATFOStartupSceneScript/Easy Button");
        play.Do("call OnDifficultyButtonClicked");
        play.WaitForScene("ATFOTrainingScene");
        Assert.Contains("no more pictures", play.Player.Command("show messagePanel"));
        play.Do("call OnGameContinueButtonClicked");
        play.WaitForScene("ModuleChoiceScene");
    }

    [Fact]
    public void Vise_ThePlaysResultsGoToOneSession_TheNextStartResumesItsLevelAndStars()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VISE);
        VISEDataSaver saver = VISEDataSaver.instance;
        saver.UpdateCurrentParam(new HA_VISE_Param(play.PatientUser.patient).CloneAndChangeStarsPerLevel(2));
        ViseAt(saver, VISEConst.VISE_Difficulty.Easy, 0, 0);
        HA_VISE_Result third = null;
        // With two stars per level, the three results give one star, then level 2, then that
        // level's first star.
        for (int i = 0; i < 3; i++)   // a star, level 2, its first star: saved while the passes before still run
        {
            third = saver.CreateAndAppendResult(null);
            third.UserDidMakeChoice = true;
            saver.SwitchDifficulies_SaveResult(third, out float _);
        }
        Assert.True(EngineHost.RunUntil(() => !third.NeedsSaving(), 60));
        List<Session_Result_Overview> sessions = null;
        // The overview is fetched through the session callback; Run is given a check that stops it
        // once the list has arrived.
        TrainingPlay.Run(VISE.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.VISE, 0, (n, list) => sessions = list), () => sessions != null);
        Assert.Equal(9, Assert.Single(sessions).Level);   // one session, ending at Easy level 2

        // After the restart the saver is moved to Basics level 0 on purpose. The asserts below
        // then show that the startup scene puts back Easy level 2 and its one star from the saved
        // session, rather than keeping the position set here.
        saver.ForceTrainingSessionRestart();
        ViseAt(saver, VISEConst.VISE_Difficulty.Basics, 0, 0);
        play.Player.LoadScene("VISEStartupScene");
        Assert.True(EngineHost.RunUntil(() => saver.current_VISE_Param != null, 60));
        EngineHost.RunFor(1);
        Assert.Equal((VISEConst.VISE_Difficulty.Easy, 1), (saver.difficulty, saver.level));
        Assert.Equal(1, saver.GetPuzzleLevelStars(VISEConst.VISE_Difficulty.Easy, 1));
        // The stars per level chosen before the restart come back with the param.
        Assert.Equal(2, saver.current_VISE_Param.StarsPerLevel);
    }
}
