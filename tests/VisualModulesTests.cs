// VIME, VIAT and VISA played in process from level choice to the saved result, against the server stand-in.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel with each other, which matters here because
/// every test reads and changes the static data saver instances.
/// </summary>
[Collection("server stand-in")]
public class VisualModulesTests
{
    [Fact]
    public void VIMEPlayedFromLevelChoiceToSavedResult_LevelUpReadBackAtNextStart()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VIME);
        play.Player.LoadScene("VIMESelectLevelScene");
        // Waits, up to a limit of 20, until the level scene has its parameters. The slider and the
        // level button are only worked after that, and after one more second.
        Assert.True(EngineHost.RunUntil(() => VIMEDataSaver.instance.current_VIME_Param != null, 20));
        EngineHost.RunFor(1);
        // The slider position set here is read back below as a training duration of 10.
        play.Do("set durationSlider 2");
        play.Do("click levelSelectButtonsPanel/levelSelectButtonPrefab(Clone)");
        play.WaitForScene("VIMETrainingScene");
        Assert.Equal(10, VIMEDataSaver.instance.current_VIME_Param.TrainDuration);

        // One card of another group first (an error only from its second turn), then the deck's group until the deck is done.
        HA_VIME_Result result = play.Field<HA_VIME_Result>("currentResult");
        var center = play.Field<VIMECardScript>("centerScript");
        // The loop ends when the scene's currentResult is no longer the object read at the start,
        // which means the deck finished. The comparison is by reference. The 40-turn cap stops a
        // hang.
        for (int turns = 0; turns < 40 && play.Field<HA_VIME_Result>("currentResult") == result; turns++)
        {
            // Candidates are the active cards under a parent whose name starts with "Panel",
            // leaving out the center card.
            var cards = play.Field<List<VIMECardScript>>("scripts").Where(s => s != center && s.gameObject.activeInHierarchy && s.transform.parent.name.StartsWith("Panel")).ToList();
            // Card(-1) supplies the group of the deck's current card. Turn 0 looks for a card
            // outside that group, and later turns look for one inside it.
            VIMECardScript card = turns == 0 ? cards.FirstOrDefault(c => c.Card.category != VIMEDataSaver.instance.Card(-1).category) : cards.FirstOrDefault(c => c.Card.category == VIMEDataSaver.instance.Card(-1).category);
            // A continue in a for loop still runs turns++, so each one-second wait also uses up
            // one of the 40 turns.
            if (card == null) { EngineHost.RunFor(1); continue; }   // the deck shows its next card
            // The tap path is made from the card's parent panel name and the card name under
            // workingPanel.
            play.Do("tap workingPanel/" + card.transform.parent.name + "/" + card.name);
            EngineHost.RunFor(2);
        }
        Assert.Equal(0, result.NumErrors);
        Assert.True(result.GamePoints > 0);
        Assert.Equal(1, VIMEDataSaver.instance.level);   // no error at level 1: the next level

        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.VIME.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.VIME, 0, (n, list) => sessions = list), () => sessions != null);
        // Assert.Single requires exactly one stored session. That session holds level 0, the level
        // that was played, while the saver already points at level 1.
        Assert.Equal(0, Assert.Single(sessions).Level);
        Assert.Equal(VIMEDataSaver.instance.GamePoints, sessions[0].GamePoints);   // the training's final score, counted once

        // After a forced restart, loading the level scene again must give level 0 with level 1 now
        // available.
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
        // With no checkbox changed, the parameters start the items from the left.
        Assert.Equal((int)VIATDirection.Left, VIATDataSaver.instance.current_VIAT_Param.Direction);   // "to right": they start on the left

        // Every target is clicked once it is on the board; the non-targets pass.
        HA_VIAT_Result result = play.Field<HA_VIAT_Result>("currentResult");
        var clicked = new HashSet<VIATItemScript>();
        // isTarget is private, so it is read by reflection. If the field were renamed, GetField
        // would return null and the first GetValue would throw.
        var isTarget = typeof(VIATItemScript).GetField("isTarget", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        // Runs until the level leaves 0, or for at most 2000 steps of 0.2, which makes 400 time
        // units in all.
        for (int step = 0; step < 2000 && VIATDataSaver.instance.level == 0; step++)
        {
            foreach (VIATItemScript item in play.Field<RectTransform>("movePanel").GetComponentsInChildren<VIATItemScript>())
            {
                // The && order means Add only runs for a target that is past x = 0. A target not
                // yet across is not recorded and is tapped on a later step. Add returns false for
                // an item already tapped, so each target is tapped once.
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

    [Fact]
    public void VIATStartedToLeft_ShapesStartOnTheRight()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VIAT);
        play.Player.LoadScene("VIATSelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VIATDataSaver.instance.current_VIAT_Param != null, 20));
        EngineHost.RunFor(1);
        play.Do("set toLeftCheckbox true");
        // Ticking toLeftCheckbox must clear toRightCheckbox, which the show command prints as "[
        // ]".
        Assert.Equal("toRightCheckbox = [ ]", play.Player.Command("show toRightCheckbox"));
        play.Do("click levelSelectButtonsPanel/levelSelectButtonPrefab(Clone)");
        play.WaitForScene("VIATTrainingScene");
        Assert.Equal((int)VIATDirection.Right, VIATDataSaver.instance.current_VIAT_Param.Direction);
        // Right after the scene starts, every item's anchored x is above 0.
        Assert.All(play.Field<RectTransform>("movePanel").GetComponentsInChildren<VIATItemScript>(), item => Assert.True(item.GetComponent<RectTransform>().anchoredPosition.x > 0));
    }

    [Fact]
    public void VISAPlayedFromLevelChoiceToSavedResult_LevelUp_ThenWrongPieceCountedOnceAndLongWalk_LevelDown_ReadBackAtNextStart()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VISA);
        play.Player.LoadScene("VISASelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VISADataSaver.instance.current_VISA_Param != null, 20));
        EngineHost.RunFor(1);
        play.Do("click levelSelectButtonsPanel/levelSelectButtonPrefab(Clone)");
        play.WaitForScene("VISATrainingScene");
        EngineHost.RunFor(1);

        // Level 1: the stock piece that fits the empty cell is dragged onto it (level 1 turns it to fit).
        VISATask task = play.Field<VISATask>("currentTask");
        // Assert.Single requires level 1 to have exactly one cell to fill.
        int cell = Assert.Single(task.cardsToInsertIdx);
        play.Do("drag cityMapPiecesPanel/" + Piece(task.map[cell], true) + " cityMapPanel/MapPiece" + cell);
        Assert.False(play.Field<List<VISACityMapPieceScript>>("mapScripts")[cell].InsertNeeded);
        play.Do("call OnContinueButtonClicked");
        HA_VISA_Result result = play.Field<HA_VISA_Result>("currentResult");
        Assert.Equal(1, result.NumInsertChecks);
        Assert.Equal(0, result.NumWrongInsertedCards + result.NumWrongRotatedCards);
        Assert.True(result.GamePoints > 0);
        Walk(play, ShortestTour(task));
        // Walking the tour from ShortestTour must give exactly the task's minimum number of steps.
        Assert.Equal(task.numMinSightsSteps, result.NumStepsUserNeeded);
        Assert.Contains("You found the shortest way.", play.Player.Command("show instructionPanel/instructionText"));
        play.Do("click instructionPanel.instructionEndButton");
        EngineHost.RunFor(2);
        Assert.Equal(1, VISADataSaver.instance.level);

        // Level 2: a piece that fits no way first (counted once, however often the map is checked), then a walk 20 % too long.
        play.Do("click instructionPanel.instructionEndButton");
        EngineHost.RunFor(2);
        task = play.Field<VISATask>("currentTask");
        result = play.Field<HA_VISA_Result>("currentResult");
        // Only the first cell to fill gets a misfitting piece, and every other cell gets its
        // fitting one.
        int wrong = task.cardsToInsertIdx[0];
        foreach (int idx in task.cardsToInsertIdx)
            play.Do("drag cityMapPiecesPanel/" + Piece(task.map[idx], idx != wrong) + " cityMapPanel/MapPiece" + idx);
        play.Do("call OnContinueButtonClicked");
        Assert.Contains("One place does not fit.", play.Player.Command("show instructionPanel/instructionText"));
        play.Do("click instructionPanel.instructionEndButton");
        // The wrong piece is dragged back to the stock, and then the fitting one is placed.
        play.Do("drag cityMapPanel/MapPiece" + wrong + " cityMapPiecesPanel");
        play.Do("drag cityMapPiecesPanel/" + Piece(task.map[wrong], true) + " cityMapPanel/MapPiece" + wrong);
        play.Do("call OnContinueButtonClicked");
        // Two checks with one wrong card fits the asserted 50 percent.
        Assert.Equal((2, 1, 50f), (result.NumInsertChecks, result.NumWrongInsertedCards, result.InsertErrorsPercent));
        var path = ShortestTour(task);
        // path.Count is read again on each pass while the list grows. Each pass inserts a step
        // back to the start and forward again, which adds two steps. Take 10 entries (9 steps):
        // 19/10=1, so one insert gives 12; 21/10=2, so a second insert gives 14; 23/10=2 then ends
        // it. The walk is 13 steps against 9. The path needs at least two entries.
        for (int back = 0; back < (path.Count + 9) / 10; back++)
            path.InsertRange(1, new[] { path[1], path[0] });
        Walk(play, path);
        Assert.True(result.StepsErrorsPercent >= 20);
        play.Do("click instructionPanel/endButtonsPanel/End Button Panel(Clone)/instructionEndButton");   // Continue, beside Again
        EngineHost.RunFor(2);
        Assert.Equal(0, VISADataSaver.instance.level);

        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.VISA.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.VISA, 0, (n, list) => sessions = list), () => sessions != null);
        // The first overview entry holds level 1, the level just played, while the saver has
        // dropped to 0.
        Assert.Equal(1, sessions[0].Level);

        // The next start reads the last session's level back from the server.
        VISADataSaver.instance.ForceTrainingSessionRestart();
        play.Player.LoadScene("VISASelectLevelScene");
        Assert.True(EngineHost.RunUntil(() => VISADataSaver.instance.level == 1 && VISADataSaver.instance.levelAvailable[1], 20));
    }

    /// <summary>The stock piece that fits the card (turned), or one that fits it no way.</summary>
    static string Piece(CityMapCard card, bool fits)
    {
        // Counts the connections that are roads.
        int roads = card.connections.Count(c => c != CityMapCard.ConnectionKind.noConnected);
        // With two roads, entries 0 and 2 have equal kinds when both or neither are roads. The
        // method takes that as a line, and otherwise a corner.
        bool straight = card.connections[0] == card.connections[2];
        if (!fits)
            return roads == 4 ? "LinePiece" : "CrossPiece";
        return roads == 4 ? "CrossPiece" : roads == 3 ? "T_Piece" : straight ? "LinePiece" : "CornerPiece";
    }

    /// <summary>The token walks the cards in order: each is tapped.</summary>
    static void Walk(TrainingPlay play, List<int> path)
    {
        // The first entry is the start, where the token already stands, so it is not tapped.
        foreach (int idx in path.Skip(1))
            play.Do("tap cityMapPanel/MapPiece" + idx);
    }

    static List<int> ShortestTour(VISATask task)
    {
        // A bit for every sight index on the map, so sights 0 and 2 give 0b101 = 5. Int shifts
        // take their count modulo 32, so indices must stay below 32.
        int all = task.map.Where(c => c.sightAtPlaceIdx >= 0).Aggregate(0, (m, c) => m | 1 << c.sightAtPlaceIdx);
        int Mask(int idx, int m) => task.map[idx].sightAtPlaceIdx >= 0 ? m | 1 << task.map[idx].sightAtPlaceIdx : m;
        int start = task.map.FindIndex(c => c.isStartPoint);
        // Breadth-first search over states of card index and mask of sights seen, so a card may be
        // visited again with a different mask. from maps each state to the state it was reached
        // from and also marks it as seen.
        var from = new Dictionary<(int, int), (int, int)>();
        var queue = new Queue<(int, int)>();
        var first = (start, Mask(start, 0));
        // The start state points to itself, which ends the back-walk below.
        from[first] = first;
        queue.Enqueue(first);
        while (queue.Count > 0)
        {
            var (idx, m) = queue.Dequeue();
            // Since the search is breadth-first, the first goal state that has every sight is
            // reached in the fewest moves.
            if (task.map[idx].isGoalPoint && m == all)
            {
                var path = new List<int>();
                // Follows from back to the start, inserting at the front so the path reads from
                // start to goal.
                for (var s = (idx, m); ; s = from[s]) { path.Insert(0, s.Item1); if (s == first) break; }
                return path;
            }
            foreach (CityMapCard n in task.map[idx].Neighbors.Where(n => n != null))
            {
                var next = (task.map.IndexOf(n), Mask(task.map.IndexOf(n), m));
                // TryAdd fails for a state already seen, so each state is queued only once.
                if (from.TryAdd(next, (idx, m)))
                    queue.Enqueue(next);
            }
        }
        // Returned when no goal state with every sight can be reached. Walk would then throw on
        // the null.
        return null;
    }
}
