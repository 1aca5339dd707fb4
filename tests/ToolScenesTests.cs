// The strategy scene paged through and back and left by End, and the colour test's HSL sliders, played in process.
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
        Assert.True(pages[page - 1].activeSelf && !pages[page].activeSelf);
        play.Do("call OnEndButtonClicked");
        play.WaitForScene("ModuleChoiceScene");
    }

    [Fact]
    public void ColorTest_HSLSlidersColourTheImage()
    {
        var player = new ScenePlayer();
        player.LoadScene("ColorTest");
        player.Command("call OnHSliderChanged 120");
        player.Command("call OnSSliderChanged 100");
        player.Command("call OnLSliderChanged 25");
        Color c = ((Image)player.Script.GetType().GetField("colorImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(player.Script)).color;
        Assert.Equal((0f, 0.5f, 0f), (c.r, c.g, c.b));
        Assert.Equal("L=25", player.Command("show lText").Split(" = ")[1].Trim('"'));
    }
}
