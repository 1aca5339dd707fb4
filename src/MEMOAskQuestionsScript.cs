using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HAExtensionMethods;
using UnityEngine.EventSystems;

/// <summary>
/// Quiz mode that asks stored questions about images; each question is shown with its own image and
/// answered by clicking one of the generated answer buttons.
/// </summary>
public class MEMOAskQuestionsScript : MEMOAllTrainingScript
{
    //List for all questions, over all images
    private List<MEMODataStructures.MEMOQuestion> allQuestions = new List<MEMODataStructures.MEMOQuestion>();
    //List for the image relatet to the question in the question list
    private List<MEMODataStructures.MEMOImageData> allImageDatas = new List<MEMODataStructures.MEMOImageData>();


    [SerializeField]
    //To show the question
    private Text questionText;
    [SerializeField]
    //The panel to show the answers.
    private RectTransform answersPanel;
    [SerializeField]
    //The prefab with the buttons and text panel for answer.
    private GameObject questionAnswerPanelPrefab; 
    [SerializeField]
    //Panel for image
    private Image theImage;
    //Index for the question to showh
    private int allQuestionsIdx;

    //To mark decision for answer was made
    private bool decisionMade; //to distinguish click on continue from a button to quit

    //Are the answer buttons active?
    private bool canClick;
    //Is training with easy question, or with all/hard question?
    private bool trainingWithEasyQuestion;

    //List of buttons
    private List<Button> answerButtonList;

    //Start the scene
    private void Start()
    {
        // Hidden before base.Start so the continue button is never visible before the first
        // question has been built.
        continueButton.gameObject.SetActive(false);

        base.Start();
        StartTraining();
    }

    //Start the whole training
    private void StartTraining()
    {
        // Opens a new result for this container; it runs again when the "again" button calls
        // StartTraining, so a repeat starts with a fresh question list and index.
        StartTraining(MEMODataSaver.instance.currentImageContainer.ImageContainerID,
            MEMODataSaver.instance.currentImageContainer.ImageContainerTitle);

        //Is the training with easy question, or with all/hard question?
        trainingWithEasyQuestion = DataSaver.current_MEMO_Param.TrainingUsage == MEMOConst.ContainerUsageElement.UsageAskEasyQuestions;

        // Must run after trainingWithEasyQuestion is set, because that flag decides which question
        // set each image contributes.
        FillAllQuestions();

        // Started by name so that OnContinueButtonClicked can stop it with
        // StopCoroutine("ShowCurrentDataset").
        StartCoroutine("ShowCurrentDataset");
    }

    //Collect all questions in the entir slideshow, sort by image and the question id
    private void FillAllQuestions()
    {
        // Rebuilt on every start, so a repeated training never keeps questions from the previous
        // run.
        allQuestions = new List<MEMODataStructures.MEMOQuestion>();
        allImageDatas = new List<MEMODataStructures.MEMOImageData>();
        allQuestionsIdx = 0; //start at first question

        //Go thru all images
        for (int iImage = 0; iImage < MEMODataSaver.instance.currentImageContainer.ImageCount; iImage++)
        {

            //Get the current image
            MEMODataStructures.MEMOImageData currentImage = MEMODataSaver.instance.currentImageContainer.GetMEMOImageData(iImage);

            //How many questions does this image have
            int imgQuestionCount = trainingWithEasyQuestion ? currentImage.EasyQuestionCount : currentImage.AllQuestionCount;
            //Go thru all question for this image
            for (int i = 0; i < imgQuestionCount; i++)
            {
                //Get the question
                MEMODataStructures.MEMOQuestion currentQuestion = currentImage.GetMEMOQuestion(i, trainingWithEasyQuestion);
                // allQuestions and allImageDatas stay parallel: entry n of one belongs to entry n
                // of the other. Both lists must always be added to, or shuffled, together.
                allQuestions.Add(currentQuestion); //Save it, connected with the image it belongs to.
                allImageDatas.Add(currentImage);
            }
        }

        //Shuffle the list, 
        if (allQuestions.Count > 0 &&
            ((trainingWithEasyQuestion && DataSaver.current_MEMO_Param.SortEasyQuestions == false) ||
            (!trainingWithEasyQuestion && DataSaver.current_MEMO_Param.SortAllQuestions == false) ))
        {
            // Both lists are shuffled in one call so the question-to-image pairing survives. With
            // sorting switched on they keep image order, then question order within each image.
            HAExtensionMethods.HAExtensions.MultiListShuffle(allQuestions, allImageDatas);
        }
    }
    //Go to next question (also the first one)
    private System.Collections.IEnumerator ShowCurrentDataset()
    {
        // Answer clicks are ignored until the new buttons exist and the panel has faded in.
        canClick = false;

        //Stop autocontinue (normaly disabled in other scripts)
        stopAutoContinue = true;
        // Only the component is disabled here; the button is also hidden further down and shown
        // again once an answer is given.
        continueButton.enabled = false;

        //Show the mask and treining for image finding
        yield return StartCoroutine(FadeCenterPanel(true));

        //Remove the answer buttons, otherwise they pile up
        foreach (RectTransform childrenTransform in answersPanel)
        {
            // Destroy takes effect at the end of the frame, so the old buttons are still children
            // during this loop. They are gone before the new ones are laid out.
            Destroy(childrenTransform.gameObject);
        }

        tp.Silence();

        // Handles an empty question list, and also being called after the last question; either
        // way the scene is left instead of reading past the end of the list.
        if (allQuestionsIdx >= allQuestions.Count)
        {
            Debug.Log("MEMOAksQuestionScript ShowCurrentDataset: no question found");
            SceneFader.instance.LoadSceneBefore(null, true); //Leave the dataset
            yield break;
        }

        //Get the current question and image
        MEMODataStructures.MEMOQuestion currentQuestion = allQuestions[allQuestionsIdx];
        // The post-increment moves the index to the next question. From here on allQuestionsIdx is
        // one-based, which makes it the "X" in "Question X of Y" and lets OnContinueButtonClicked
        // detect the end with idx >= Count.
        MEMODataStructures.MEMOImageData currentImageData = allImageDatas[allQuestionsIdx++];

        List<string> allQuestionsAnswers = new List<string>();
        List<int> allQuestionsAnswersIndex = new List<int>();

        //In dependancee on the questionnaire format setup answers and the correct one
        switch (currentQuestion.QFormat)
        {
            //For Yes/No questions, always state yes first, then no
            case MEMODataStructures.MEMOQuestion.QuestionFormat.QFYesNo:
                allQuestionsAnswers.Add("Ja");
                allQuestionsAnswers.Add("Nein");
                // Index 0 always marks the correct answer. If yes is correct, "Ja" gets 0 and
                // "Nein" gets 1; otherwise the two are swapped.
                allQuestionsAnswersIndex.Add((currentQuestion.YesIsCorrect ? 0 : 1));  //Yes is correct? Answer number 0 yes, 1 no
                allQuestionsAnswersIndex.Add((currentQuestion.YesIsCorrect ? 1 : 0));  //Yes is correct? Answer number 1 yes, 0 no
                break;
            //For true/false, always state true first, then false
            case MEMODataStructures.MEMOQuestion.QuestionFormat.QFTrueFalse:
                allQuestionsAnswers.Add("Wahr");
                allQuestionsAnswers.Add("Falsch");
                // Same scheme as yes/no: whichever of "Wahr"/"Falsch" is correct gets index 0.
                allQuestionsAnswersIndex.Add((currentQuestion.YesIsCorrect ? 0 : 1));  //true is correct? Answer number 0 true, 1 false
                allQuestionsAnswersIndex.Add((currentQuestion.YesIsCorrect ? 1 : 0));  //true is correct? Answer number 1 true, 0 false
                break;
            //Multiple choice shuffle the question as they are defined, first the correct, then the wrong ones
            case MEMODataStructures.MEMOQuestion.QuestionFormat.QFMultipleChoice:
                //Setup list with answers (String) and index (int) that match, index 0 for correct answer, rest wrong
                for (int i = 0; i < currentQuestion.Answers.Count; i++)
                {
                    // Answers[0] is the correct one, so after the shuffle the entry whose index is
                    // still 0 marks the correct text.
                    allQuestionsAnswers.Add(currentQuestion.Answers[i]);
                    allQuestionsAnswersIndex.Add(i);
                }
                //Beause both lists are bound, after shuffle we know which one is beeing the correct one.
                List<int> discard = null; //We do not need this extra list
                // Text and index lists are shuffled together, so each index stays with its answer
                // text.
                HAExtensionMethods.HAExtensions.MultiListShuffle(allQuestionsAnswers, allQuestionsAnswersIndex, discard);
                break;
        }

        //Show the question, and the headline
        tp.SetTextToValue(headlineLabel, 
            string.Format(tp.GetValue("Question X of Y", -1), currentImageData.ImageTitle, allQuestionsIdx, allQuestions.Count), false);
        // The headline format gets the image title, the one-based question number and the total,
        // e.g. "…, 3, 10" for the third of ten questions.
        tp.SetTextToValue(questionText, currentQuestion.TheQuestion, false);

        //Dowload image for question
        currentImageData.DownloadImage(this, MEMODataStructures.MEMOImageData.ImageFormat.IFlarge, theImage,
            () =>  //What to do after a successful image download
            {
            },
            () => //What to do after a failed image download
            {
                // A failed download is only logged; the question stays answerable without its
                // image.
                Debug.LogError(string.Format("Error loading image {0} with ID {1}",
                    currentImageData.ImageTitle, currentImageData.ImageFileID));
            }
        );

        //Instantiate the question answer panels, once for each question, prepare buttons
        answerButtonList = new List<Button>();
        for (int i = 0; i < allQuestionsAnswers.Count; i++)
        {
            // One panel is created per answer, so two for yes/no and true/false, and Answers.Count
            // for multiple choice.
            GameObject questionAnswers = Instantiate(this.questionAnswerPanelPrefab); //Generiert Kopie
            // worldPositionStays false lets the layout of answersPanel place the panel, instead of
            // keeping the prefab's world position.
            questionAnswers.transform.SetParent(answersPanel, false);

            //Transfer id and question text
            questionAnswers.FindAnObject("Answer Text", false, true).GetComponent<Text>().text = allQuestionsAnswers[i];
            //Add button listner
            Button btn = questionAnswers.FindAnObject("Answer Button", false, false).GetComponent<Button>();

            //Name the button, that the first one always has the correct answer.
            if (allQuestionsAnswersIndex[i] == 0)
            {
                // The name is used later, when a wrong answer is given, to find and mark the
                // correct button.
                btn.name = "Correct";
            }
            else
            {
                btn.name = "Wrong";
            }

            answerButtonList.Add(btn); //Add button to list

            // Copied into a per-iteration local so each listener captures its own index.
            int anserIndex = allQuestionsAnswersIndex[i]; //Get local copy of answer index
            btn.onClick.AddListener(() => OnAnswerClicked(btn, anserIndex));

            //If this is the first answer button, then select this button  
            if (i == 0)
            {
                // Only the first button gets focus; after the shuffle it is not necessarily the
                // correct one.
                headappInputModule.SelectButton(btn);
            }
        }

        // Hidden again in case it was visible from the previous question.
        continueButton.gameObject.SetActive(false);

        //Training for image with questions loaded, and coroutine show mask is done, then..  
        yield return StartCoroutine(FadeCenterPanel(false));

        // Spoken only after the fade, once the new texts are in place.
        SpeakCenterPanel(); //Speak the text in the center panel

        // Clicks are enabled and the decision is reset only now, after the fade, so a click during
        // the transition cannot score.
        canClick = true;
        decisionMade = false;
    }

    /// <summary>
    /// Because allQuestionsIdx was already incremented when the question was shown, idx &gt;= Count
    /// here means the question just answered was the last one.
    /// </summary>
    public override void OnContinueButtonClicked()
    {
        //End autocontinue when continue clicked
        stopAutoContinue = true;
        // Stops a question build that may still be running before anything new is started.
        StopCoroutine("ShowCurrentDataset");

        //Was that the last question 
        if (allQuestionsIdx >= allQuestions.Count)
        {
            //Show how many images the user has answered correctly.
            DataSaver.SwitchDifficulies_SaveResult(currentResult);

            string showMessage;
            // All correct means the solved and correct counts are equal; this also holds when both
            // are zero.
            if (currentResult.NumSolvedTasks == currentResult.NumCorrectSolvedTasks)
            {
                showMessage = string.Format(tp.GetValue("SolutionAllCorrect", -1), currentResult.NumSolvedTasks);
            }
            else
            {
                showMessage = string.Format(tp.GetValue("SolutionWithErrors", -1), currentResult.NumSolvedTasks, currentResult.NumErrors,
                    Mathf.RoundToInt(currentResult.GetCorrectPercent()));
            }
            // The end text is looked up in the MEMOFindImageByTitle group, not in a group for this
            // mode.
            showMessage += "\n\n" + string.Format(tp.GetValue("MEMOFindImageByTitle", "TrainingEnds", -1));

            // "Again" restarts through StartTraining with a fresh question list; "End" leaves the
            // scene.
            HeadAppButton.ButtonDescription[] theSceneButtonDescriptions = new HeadAppButton.ButtonDescription[2]
            {
                new HeadAppButton.ButtonDescription( //One Button for navigation
                    GlobalConst.SYNC_ICON, //IconName
                    tp.GetValue("MEMOSlideShow", "AgainBtn"), //Label Text
                    0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, //No Timeout 
                    HeadAppButton.ButtonDescription.Branding.Branded, //With logo
                    new UnityEngine.Events.UnityAction(StartTraining) //Call this when clicked
                ),
                new HeadAppButton.ButtonDescription( //On Button for navigation
                    GlobalConst.PROHIBIT_ICON, //IconName
                    tp.GetValue("MEMOSlideShow", "EndBtn"), //Label Text
                    0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, //No Timeout 
                    HeadAppButton.ButtonDescription.Branding.Branded, //With logo
                    new UnityEngine.Events.UnityAction(() => SceneFader.instance.LoadSceneBefore(null, true)) //Call this when clicked
                )
            };

            // returns at once, so no new question is started behind the summary.
            messagePanel.ShowMessage(showMessage, true, theSceneButtonDescriptions);
            return;
        }

        //Start the next dataset
        StartCoroutine("ShowCurrentDataset");
    }

    /// <summary>
    /// Handles an answer click; answerIndex 0 means the correct answer was chosen.
    /// </summary>
    public void OnAnswerClicked(Button btn, int answerIndex)
    {
        // Ignores clicks while a question is being built or faded.
        if (!canClick)
            return;

        // A second click after the decision acts as "continue" and moves on to the next question.
        if (decisionMade)
        {
            OnContinueButtonClicked();
            return; //was yet be clicked else where..
        }

        decisionMade = true; //No more choises for the user

        // Each question counts once, because decisionMade blocks any further scoring.
        currentResult.NumSolvedTasks++; //Number of tasks is done

        //Autococontinue for wrong picture only showing correct one
        float autoContinueTime = 5f; //was correct: short time
        // Correct answers continue after 5 s, wrong ones after 15 s, so the correct answer stays
        // on screen longer.
        if (answerIndex == 0) //Was the correct title
        {
            SetBtnColors(btn, Color.green);
            currentResult.NumCorrectSolvedTasks++;

            //Show points
            showPointsAnim(trainingWithEasyQuestion ? MEMOConst.ASK_EASY_CORRECT_POINTS : MEMOConst.ASK_HARD_CORRECT_POINTS,
                btn.gameObject.GetComponent<RectTransform>());

        }
        else //Wrong title clicked
        {
            autoContinueTime = 15f; //was wrong: long time
            SetBtnColors(btn, Color.red);

            //Find the correct answer button, and colorize it also
            if (answerButtonList.Count > 2) //Not neccessary with only 2 answers
            {
                foreach (Button btnTest in answerButtonList)
                {
                    if (btnTest.name == "Correct") //This is the button with the correct answer
                    {
                        // Light green (saturation 0.25) keeps the correct answer apart from the
                        // full green of a correct click.
                        SetBtnColors(btnTest, ColorCalc.SetSaturation(Color.green, 0.25f)); //Mark the correct answer with light green
                        break;
                    }
                }
            }

            //Show points
            showPointsAnim(trainingWithEasyQuestion ? MEMOConst.ASK_EASY_WRONG_POINTS : MEMOConst.ASK_HARD_WRONG_POINTS,
                btn.gameObject.GetComponent<RectTransform>());
        }

        //No more answering by the user
        foreach (Button btnTest in answerButtonList)
        {
            // Further clicks are disabled; the listener still checks decisionMade.
            btnTest.interactable = false;
        }

        continueButton.gameObject.SetActive(true);
        // Focus goes to continue so keyboard or controller input moves on.
        headappInputModule.SelectButton(continueButton.gameObject);

        // Calls OnContinueButtonClicked after the delay unless stopAutoContinue is set.
        StartCoroutine(DoAutoContinue(autoContinueTime));


    }
}
