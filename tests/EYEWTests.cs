// EYEW (street scenes with questions) played in process from startup to the saved result; a repeated scene asks the same.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("server stand-in")]
public class EYEWTests
{
    /// <summary>Answers every question of the Q&A scene, the first one wrong, and returns the questions asked.</summary>
    private static List<string> AnswerAll(TrainingPlay play)
    {
        List<QuestionsAndAnswers> asked = EYEWDataSaver.instance.questionsAndAnswers.ToList();
        for (int i = 0; i < asked.Count; i++)
        {
            QuestionsAndAnswers q = asked[i];
            // For the first question only, the pick is the answer after the correct one, wrapping
            // round, so it is always wrong: a yes/no question with correct answer 1 picks 0, the
            // Yes button; a question with 4 answers and correct answer 3 picks 0, button #1. Every
            // later question gets its correct answer.
            int pick = i == 0 ? (q.correctAnswerNo + 1) % (q.answerYesNo ? 2 : q.answers.Count) : q.correctAnswerNo;
            // Yes/no questions map pick 0 to the Yes button and any other pick to No;
            // multiple-choice buttons are cloned prefabs counted from 1, hence pick + 1.
            play.Do(q.answerYesNo ? "click QandAScene/" + (pick == 0 ? "Yes Button" : "No Button")
                                  : "click multipleChoiceAnswerButtonsHolder/answerButtonPrefab(Clone)#" + (pick + 1));
            play.Do("call ContinueButtonClick");
        }
        // Lets the engine finish the last answer before the saved result is read.
        EngineHost.RunFor(2);
        // Each entry joins the question with its correct answer, the answer's index for yes/no and
        // its text otherwise, so two runs can be compared entry by entry and in order.
        return asked.Select(q => q.question + " -> " + (q.answerYesNo ? q.correctAnswerNo.ToString() : q.answers[q.correctAnswerNo])).ToList();
    }

    [Fact]
    public void StreetSceneQuestionsAnsweredAreSaved_TheRepeatedSceneAsksTheSame()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.EYEW);
        play.Player.LoadScene("EYEWStartupScene");
        // The startup scene is usable only once the saver has its parameters; the test fails if
        // they do not arrive within the limit.
        Assert.True(EngineHost.RunUntil(() => EYEWDataSaver.instance.CurrentParam != null, 60));
        EngineHost.RunFor(1);
        play.Do("click EYEWStartupSceneScript/Medium Button");
        play.Do("call OnDifficultyButtonClicked");
        play.Do("click messagePanel/Message Buttons/Message Panel Button");
        // The street scene is chosen at run time, so its name is read here, before the scene
        // loads, for the waits that follow.
        string street = EYEWDataSaver.instance.LastShownEYEWScene.asStr;
        play.WaitForScene(street);
        play.WaitForScene("QandAScene");

        int numQuestions = EYEWDataSaver.instance.questionsAndAnswers.Count;
        // More than five questions makes sure a single wrong answer is a small part of the run.
        Assert.True(numQuestions > 5);
        List<string> first = AnswerAll(play);
        HA_EYEW_Result result = EYEWDataSaver.instance.CurrentResult;
        Assert.Equal((numQuestions, numQuestions - 1), (result.NumQuestionsSeen, result.NumCorrectAnswers));
        // Medium: 20 points a right answer; the first, wrong one would cost half, but not below zero.
        Assert.Equal((numQuestions - 1) * 20, result.GamePoints);
        Assert.Contains("Scenes watched: 1", play.Field<Text>("instructionText").text);

        List<Session_Result_Overview> sessions = null;
        TrainingPlay.Run(ObdaRo.EYEW.GetSessionsOverview(play.PatientUser.patient, 5, 0, GlobalConst.HA_TrainModule.EYEW, 0, (n, list) => sessions = list), () => sessions != null);
        // One wrong answer out of, for example, 6 gives 100 × 5 / 6 = 83.33, rounded to 83.
        Assert.Equal(Mathf.RoundToInt(100f * (numQuestions - 1) / numQuestions), Assert.Single(sessions).CorrectPercent);

        // Asking for a repeat before continuing replays the same street scene, counted as
        // repetition 1.
        play.Do("set repeatScene true");
        play.Do("call ContinueButtonClick");
        play.WaitForScene(street);
        play.WaitForScene("QandAScene");
        Assert.Equal(1, EYEWDataSaver.instance.CurrentResult.repetition);
        // The lists must match in length, order, questions and correct answers.
        Assert.Equal(first, AnswerAll(play));
    }
}
