// VIME, VIAT and VISA played in process from level choice to the saved result, against the server stand-in.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("server stand-in")]
public class VisualModulesTests
{
    [Fact]
    public void VIMEPlayedFromLevelChoiceToSavedResult_LevelUpReadBackAtNextStart()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VIME);
        play.Player.LoadScene("VIMESelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VIMEDataSaver.instance.current_VIME_Param != null, 20));
        EngineHost.RunFor(1);
        play.Do("set durationSlider 2");
        play.Do("click levelSelectButtonsPanel/levelSelectButtonPrefab(Clone)");
        play.WaitForScene("VIMETrainingScene");
        Assert.Equal(10, VIMEDataSaver.instance.current_VIME_Param.TrainDuration);

        // One card of another group first (an error only from its second turn), then the deck's group until the deck is done.
        HA_VIME_Result result = play.Field<HA_VIME_Result>("currentResult");
        var center = play.Field<VIMECardScript>("centerScript");
        for (int turns = 0; turns < 40 && play.Field<HA_VIME_Result>("currentResult") == result; turns++)
        {
            var cards = play.Field<List<VIMECardScript>>("scripts").Where(s => s != center && s.gameObject.activeInHierarchy && s.transform.parent.name.StartsWith("Panel")).ToList();
            VIMECardScript card = turns == 0 ? cards.FirstOrDefault(c => c.Card.category != VIMEDataSaver.instance.Card(-1).category) : cards.FirstOrDefault(c => c.Card.category == VIMEDataSaver.instance.Card(-1).category);
            if (card == null) { EngineHost.RunFor(1); continue; }   // the deck shows its next card
            play.Do("tap workingPanel/" + card.transform.parent.name + "/" + card.name);
            EngineHost.RunFor(2);
        }
        Assert.Equal(0, result.NumErrors);
        Assert.True(result.GamePoints > 0);
        Assert.Equal(1, VIMEDataSaver.instance.level);   // no error at level 1: the next level

        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.VIME.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.VIME, 0, (n, list) => sessions = list), () => sessions != null);
        Assert.Equal(0, Assert.Single(sessions).Level);

        VIMEDataSaver.instance.ForceTrainingSessionRestart();
        play.Player.LoadScene("VIMESelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VIMEDataSaver.instance.level == 0 && VIMEDataSaver.instance.levelAvailable[1], 20));
    }

    [Fact]
    public void VIATPlayedFromLevelChoiceToSavedResult_EveryTargetClicked_LevelUp()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VIAT);
        play.Player.LoadScene("VIATSelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VIATDataSaver.instance.current_VIAT_Param != null, 20));
        EngineHost.RunFor(1);
        play.Do("click levelSelectButtonsPanel/levelSelectButtonPrefab(Clone)");
        play.WaitForScene("VIATTrainingScene");
        Assert.Equal((int)VIATDirection.Left, VIATDataSaver.instance.current_VIAT_Param.Direction);   // "to right": they start on the left

        // Every target is clicked once it is on the board; the non-targets pass.
        HA_VIAT_Result result = play.Field<HA_VIAT_Result>("currentResult");
        var clicked = new HashSet<VIATItemScript>();
        var isTarget = typeof(VIATItemScript).GetField("isTarget", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        for (int step = 0; step < 2000 && VIATDataSaver.instance.level == 0; step++)
        {
            foreach (VIATItemScript item in play.Field<RectTransform>("movePanel").GetComponentsInChildren<VIATItemScript>())
            {
                if ((bool)isTarget.GetValue(item) && item.GetComponent<RectTransform>().anchoredPosition.x > 0 && clicked.Add(item))
                    play.Do("tap movePanel/" + item.name);
            }
            EngineHost.RunFor(0.2f);
        }
        Assert.Equal(0, result.NumErrors);
        Assert.Equal(1, VIATDataSaver.instance.level);
        EngineHost.RunFor(2);

        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.VIAT.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.VIAT, 0, (n, list) => sessions = list), () => sessions != null);
        Assert.Equal(0, Assert.Single(sessions).Level);
    }
}
