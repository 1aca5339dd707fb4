// MEMO (find a photo by its title, a title by its photo, questions about the photos, the editor lists) played in process, and its points rules.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("server stand-in")]
public class MEMOTests
{
    /// <summary>
    /// Clicks the button, then calls the handler by name, then lets 2 units of engine time pass so
    /// score and panels have settled before the caller reads them.
    /// </summary>
    private static void Pick(TrainingPlay play, string buttonPath, string handler)
    {
        play.Do("click " + buttonPath);
        play.Do("call " + handler);
        EngineHost.RunFor(2);
    }

    [Fact]
    public void FindImageByTitle_RightWrongRight_PointsSummaryAndSavedResult()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.MEMO);
        play.Player.LoadScene("MEMOFindImageByTitle");
        EngineHost.RunFor(2);
        // Builds the path of one of the three image buttons by its index.
        string Button(int i) => "MEMOFindImageByTitleScript/Image Panel " + i + "/Image Button";
        int correct = play.Field<int>("correctButtonIndex");
        Pick(play, Button(correct), "OnImageClicked");
        // A right answer is worth FIND_CORRECT_POINTS, 6.
        Assert.Equal("6", play.Field<Text>("scoreText").text);
        play.Do("call OnContinueButtonClicked");
        EngineHost.RunFor(2);
        // The index after the correct one, wrapping at 3, is always wrong: correct 2 gives 0.
        Pick(play, Button((play.Field<int>("correctButtonIndex") + 1) % 3), "OnImageClicked");
        // The wrong answer takes 3: 6 − 3 = 3.
        Assert.Equal("3", play.Field<Text>("scoreText").text);
        EngineHost.RunFor(15);   // a wrong answer continues by itself after 15 s
        // After the wait the game has moved to the third photo without a continue click.
        Assert.Equal("Holidays by the sea: photo 3 of 3", play.Field<Text>("headlineLabel").text);
        // The third, right answer brings the total to 3 + 6 = 9.
        Pick(play, Button(play.Field<int>("correctButtonIndex")), "OnImageClicked");
        play.Do("call OnContinueButtonClicked");
        EngineHost.RunFor(3);

        // The show reply has the form name = "text"; the part after the first = " is the message,
        // where 2 right of 3 is 66.7%, shown as 67%.
        Assert.StartsWith("3 answers, 1 of them wrong (67% right).", play.Player.Command("show messagePanel/Message Text").Split(" = \"")[1]);
        Assert.Equal(9, MEMODataSaver.instance.GamePoints);
        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.MEMO.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.MEMO, 0, (n, list) => sessions = list), () => sessions != null);
        // The server's percentage is rounded before comparing, so 66.67 counts as 67.
        Assert.Equal(67f, Mathf.Round(Assert.Single(sessions).CorrectPercent));
        Assert.Equal(9, sessions[0].GamePoints);

        // The therapist's next patient: a session of his own.
        HA_User nextPatient = TrainingPlay.NewPatient(UserDataSaver.instance.loggedinUser);
        UserDataSaver.instance.choosenUser = nextPatient;
        play.Player.LoadScene("MEMOFindImageByTitle");
        EngineHost.RunFor(2);
        // Three right answers: 3 × 6 = 18 on the new patient's single session.
        for (int photo = 0; photo < 3; photo++)
        {
            Pick(play, Button(play.Field<int>("correctButtonIndex")), "OnImageClicked");
            play.Do("call OnContinueButtonClicked");
            EngineHost.RunFor(2);
        }
        EngineHost.RunFor(1);
        sessions = null;
        TrainingPlay.Run(ObdaRo.MEMO.GetSessionsOverview(nextPatient.patient, 5, 0, GlobalConst.HA_TrainModule.MEMO, 0, (n, list) => sessions = list), () => sessions != null);
        Assert.Equal(18, Assert.Single(sessions).GamePoints);
    }

    [Fact]
    public void AskQuestions_RightAndWrongAnswersOfAllQuestions()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.MEMO);
        play.Player.LoadScene("MEMOAskQuestions");
        EngineHost.RunFor(2);
        Assert.EndsWith("question 1 of 3", play.Field<Text>("headlineLabel").text);
        // Finds the answer button by its object name and runs its click listeners directly,
        // without a separate handler call.
        void Answer(string name) => play.Field<List<Button>>("answerButtonList").Find(b => b.name == name).onClick.Invoke();
        Answer("Correct");
        EngineHost.RunFor(2);
        // A right answer here scores 12, the value of ASK_HARD_CORRECT_POINTS.
        Assert.Equal("12", play.Field<Text>("scoreText").text);
        play.Do("call OnContinueButtonClicked");
        EngineHost.RunFor(2);
        Answer("Wrong");
        EngineHost.RunFor(2);
        // The wrong second answer takes 6: 12 − 6 = 6.
        Assert.Equal("6", play.Field<Text>("scoreText").text);
    }

    [Fact]
    public void ImageAndQuestionLists_TheLastChoiceIsRemembered()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.MEMO);
        play.Player.LoadScene("MEMOEditorScene");
        EngineHost.RunFor(1);
        // Picks the second collection in the editor's list.
        play.Do("click buttonList/collectionButtonsPanelPrefab(Clone)#2/collectionButton");
        // Loading the scene again shows that the picked collection's image is remembered across
        // loads.
        play.Player.LoadScene("MEMOEditorScene");
        EngineHost.RunFor(1);
        Assert.Equal("Grandma on the pier", MEMODataSaver.instance.currentImageData.ImageTitle);
        play.Do("call OnEditButtonClicked");
        EngineHost.RunFor(3);
        play.Do("load MEMOQuestionListScene");
        EngineHost.RunFor(1);
        Assert.Equal("Fragenliste für Bild\nGrandma on the pier", play.Field<Text>("headlineText").text);
        // The question list opens on that image's first question.
        Assert.Equal("Grandma is wearing a hat.", MEMODataSaver.instance.currentQuestion.TheQuestion);
    }

    [Fact]
    public void FindTitleByImage_WrongAnswersTakeHalf_TheTotalNeverDropsBelowZero_TheRightTitleScores()
    {
        // Pins the points table: each wrong answer takes half of what the matching right answer
        // gives.
        Assert.Equal((6, -3, 8, -4, 12, -6), (MEMOConst.FIND_CORRECT_POINTS, MEMOConst.FIND_WRONG_POINTS, MEMOConst.ASK_EASY_CORRECT_POINTS,
            MEMOConst.ASK_EASY_WRONG_POINTS, MEMOConst.ASK_HARD_CORRECT_POINTS, MEMOConst.ASK_HARD_WRONG_POINTS));
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.MEMO);
        play.Player.LoadScene("MEMOFindTitleByImage");
        EngineHost.RunFor(2);
        string Button(int i) => "MEMOFindTitleByImageScript/Answer Panel " + i + "/Answer Button";
        Assert.Equal("beach-house", play.Field<Image>("theImage").sprite.name);
        int correct = play.Field<int>("correctButtonIndex");
        Assert.Equal("The beach house", play.Field<Text[]>("clickableText")[correct].text);
        // A wrong first answer would be 0 − 3, but the total stays at 0.
        Pick(play, Button((correct + 1) % 3), "OnAnswerClicked");
        Assert.Equal(0, play.Field<HA_MEMO_Result>("currentResult").GamePoints);
        Assert.Equal(MEMOConst.ContainerUsageElement.UsageFindTitleByImage, play.Field<HA_MEMO_Result>("currentResult").TaskKind);
        // Level 0's marker is the slide-show button.
        Assert.Equal("SlideShow Button", MEMOConst.LevelMarkerName(0));

        EngineHost.RunFor(15);   // a wrong answer continues by itself after 15 s
        // After the automatic continue, a right answer raises the total from 0 to 6.
        Pick(play, Button(play.Field<int>("correctButtonIndex")), "OnAnswerClicked");
        Assert.Equal("6", play.Field<Text>("scoreText").text);
    }
}
