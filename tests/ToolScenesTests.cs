// The strategy scene paged through and back and left by End, the colour test's HSL sliders, the word-list tool, the text analysis against the syllable sites' stand-in and the zoom on the screening result, played in process.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("server stand-in")]
public class ToolScenesTests
{
    [Fact]
    public void StrategyScene_PagesForwardShowTheirButtonsBackStepsToThePartStartAndEndLeaves()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.LERN);
        play.Do("load ModuleChoiceScene");
        // End, at the bottom of the test, must lead back to ModuleChoiceScene, which is loaded
        // first.
        play.Do("load StrategyScene");
        play.WaitForScene("StrategyScene");
        GameObject[] pages = play.Field<GameObject[]>("pages");
        play.Do("call OnNextPageClicked");
        play.Do("call OnNextPageClicked");
        play.Do("call OnNextPageClicked");
        int page = play.Field<int>("currentPage");
        Assert.True(pages[page].activeSelf);
        Assert.True(play.Field<GameObject>("progressPanel").activeSelf);
        play.Do("call OnPrevPageClicked");
        Assert.Equal(page - 1, play.Field<int>("currentPage"));
        // One step back shows only the page before and hides the one just left.
        Assert.True(pages[page - 1].activeSelf && !pages[page].activeSelf);
        play.Do("call OnEndButtonClicked");
        play.WaitForScene("ModuleChoiceScene");
    }

    [Fact]
    public void WordListTool_AGermanListIsCleanedSortedAndSavedWithItsVowelSequences()
    {
        string dir = Path.Combine(Directory.CreateTempSubdirectory().FullName, "de-DE");
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, "words.txt");
        File.WriteAllText(file, "Pirouette\nBaeren\nbaeren\nzu\nHaus-Tuer\n");
        var player = new ScenePlayer();
        player.LoadScene("VISCAddWordsToList");
        player.Command("set allInputField " + file);
        player.Command("call OnLoadButtonClicked");
        player.Command("call OnSaveButtonClicked");
        // Only "bären" and "pirouette" remain, lower-cased and sorted. Baeren and baeren become
        // one "bären", "zu" and "Haus-Tuer" are dropped, and the loaded file itself is
        // overwritten.
        Assert.Equal(new[] { "bären", "pirouette" }, File.ReadAllLines(file));
    }

    [Fact]
    public void ColorTest_HSLSlidersColourTheImage()
    {
        var player = new ScenePlayer();
        player.LoadScene("ColorTest");
        player.Command("call OnHSliderChanged 120");
        player.Command("call OnSSliderChanged 100");
        player.Command("call OnLSliderChanged 25");
        // Field<T> belongs to TrainingPlay, and none is used here, so the private colorImage is
        // read by reflection.
        Color c = ((Image)player.Script.GetType().GetField("colorImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(player.Script)).color;
        // For HSL (120°, 100 %, 25 %) the chroma is (1 − |2·0.25 − 1|)·1 = 0.5 and m = 0.25 − 0.25
        // = 0, which gives green at half strength, (0, 0.5, 0).
        Assert.Equal((0f, 0.5f, 0f), (c.r, c.g, c.b));
        // The show output has the form name = "value", so the part after " = " without its quotes
        // is the label text.
        Assert.Equal("L=25", player.Command("show lText").Split(" = ")[1].Trim('"'));
    }

    [Fact]
    public void AnalyzeText_ListsTheCaptionsByLengthAndBySyllables()
    {
        // A random loopback host, as in StartProgramAndServer, serves the syllable sites.
        string dir = Directory.CreateTempSubdirectory().FullName, host = "127.0.0." + System.Random.Shared.Next(2, 255);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        // " Table" comes out as the same word as "table", which appears only once in the
        // five-letter list below.
        File.WriteAllText(Path.Combine(dir, "AllImageCaptionsUs.txt"), "table;rabbit; Table;hello world;butterfly;");
        File.WriteAllText(Path.Combine(dir, "AllImageCaptionsDe.txt"), "Zucker;Haus;Schmetterling;");
        var sites = SyllableSites.Start(host);
        // GAME_HOSTS points both syllable sites' host names at ports 8010 and 8011 of that host.
        Environment.SetEnvironmentVariable("GAME_HOSTS", $"www.howmanysyllables.com={host}:8010 www.silbentrennung24.de={host}:8011");
        try
        {
            new ScenePlayer().LoadScene("AnalyzeText");
            // The wait ends once the last file checked, the German three-syllable words, exists,
            // or after 30.
            Assert.True(EngineHost.RunUntil(() => File.Exists(Path.Combine(dir, "syllbale3WordsDe.txt")), 30));
            string Read(string name) => File.ReadAllText(Path.Combine(dir, name));
            Assert.Equal(("table;", "rabbit;", "Haus;"), (Read("wordsWith5LettersUs.txt"), Read("wordsWith6LettersUs.txt"), Read("wordsWith4LettersDe.txt")));
            Assert.Equal(("rab-bit;ta-ble;", "but-ter-fly;"), (Read("syllbale2WordsUs.txt"), Read("syllbale3WordsUs.txt")));
            Assert.Equal(("Zu-cker;", "Schmet-ter-ling;"), (Read("syllbale2WordsDe.txt"), Read("syllbale3WordsDe.txt")));
        }
        finally
        {
            sites.Stop();
            // GAME_HOSTS is cleared so that it does not carry into later tests in the process.
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        }
    }

    [Fact]
    public void ScreeningResultPicture_ScrollZoomsInAndOut_DoubleClickGoesBackToTheFit()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VISC);
        play.Player.LoadScene("ShowScreeningResultsScene");
        EngineHost.RunFor(2);
        // The 800x600 report fits its 100x100 frame at 1/6.
        Assert.Equal("resultImage = (scaled 0.167)", play.Player.Command("show resultImage"));
        // Each scroll step changes the scale by 0.1: five steps up from 0.167 give 0.667, and two
        // steps down then give 0.467.
        play.Do("scroll resultImage 5");
        Assert.Equal("resultImage = (scaled 0.667)", play.Player.Command("show resultImage"));
        play.Do("scroll resultImage -2");
        Assert.Equal("resultImage = (scaled 0.467)", play.Player.Command("show resultImage"));
        play.Do("tap resultImage");
        // Two taps in a row count as the double click that returns the picture to its fitting
        // scale.
        play.Do("tap resultImage");
        Assert.Equal("resultImage = (scaled 0.167)", play.Player.Command("show resultImage"));
    }
}
