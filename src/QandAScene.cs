/*
 * Runs one round of quiz questions and the result screen that follows it. Start checks that the
 * shared EYEWDataSaver holds questions, then ShowNextQuestion builds answer buttons for each
 * question in turn. A click or a continue press calls EvaluateAnswer, which scores the choice into
 * the current result and shows the continue button; the next press advances. After the last
 * question, ShowNextQuestion saves, updates the level-change streaks and shows a summary.
 * ContinueButtonClick then either leaves the module or loads the next environment at the chosen
 * difficulty. Three quick clicks on an icon show four saved screenshots.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using HAExtensionMethods;

public class QandAScene : MonoBehaviour
{
    [SerializeField]
    private Text questionText;
    [SerializeField]
    private Text questionNumText;
    [SerializeField]
    private Text instructionText;
    [SerializeField]
    private Text scoreText;
    [SerializeField]
    private GameObject multipleChoiceAnswerButtonsHolder;
    [SerializeField]
    private GameObject yesNoAnswerButtonsHolder;
    [SerializeField]
    private GameObject instructionPanel;
    [SerializeField]
    private GameObject coin;
    [SerializeField]
    private GameObject questionTextPanel;
    [SerializeField]
    private Button answerButtonPrefab;
    [SerializeField]
    private HeadAppButton continueButton;
    [SerializeField]
    private GridLayoutGroup cheatPanelLayout;
    [SerializeField]
    private RawImage[] screenShots;
    [SerializeField]
    private Button[] yesNoButtons;
    [SerializeField]
    private Toggle repeatScene;
    [SerializeField]
    private PointsTextMover pointsTextMover;
    [SerializeField]
    private HeadappInputModule keyboardInput;

    /// <summary>
    /// Buttons in answer order, so an answer's index equals its button index; the don't-know
    /// button, when allowed, comes last.
    /// </summary>
    private List<Button> answerButtons;
    /// <summary>
    /// Index of the question on screen; -1 before the first.
    /// </summary>
    private int currentQuestionNo;
    private QuestionsAndAnswers currentQandA;
    /// <summary>
    /// Decided on the result screen and applied to the difficulty when continue is pressed.
    /// </summary>
    private bool switchDifficultyUpward;
    private bool switchDifficultyDownward;
    private bool wasLastScene;

    private int numButtons;
    /// <summary>
    /// Index of the picked answer, or -1 while none has been picked.
    /// </summary>
    private int choosenAnswer;
    private int lastChoosenAnswer;
    private bool waitingForAnswer;
    /// <summary>
    /// Visibility most recently requested from MakeContinueButtonVisible; it is checked after the
    /// wait, so an older show request does not act after a newer hide.
    /// </summary>
    private bool contCurrentVisState;

    private int countCheatButtonClicked;

    /// <summary>
    /// Results, parameters, points, questions and the level streak counters are read from the
    /// EYEWDataSaver singleton rather than held in this scene.
    /// </summary>
    private EYEWDataSaver DataSaver { get { return EYEWDataSaver.instance; } }
    private HA_EYEW_Result CurrentResult { get { return DataSaver.CurrentResult; } }
    public HA_EYEW_Param CurrentParam { get { return DataSaver.CurrentParam; } }
    private List<QuestionsAndAnswers> QandAs { get { return DataSaver.questionsAndAnswers; } }


    // Start is called before the first frame update
    void Start() {
        TextParser.Instance.InitalizeScene( "HeadApp", true, TextParser.TTSButtonKind.Visible );
        SceneFader.instance.ReplaceSceneToReturn( "EYEWStartupScene" );
        // Without a data saver or any questions, the scene only shows an error text and never
        // builds buttons.
        if( DataSaver == null || QandAs.Count == 0 ) {
            questionText.text = "no questions in list, error in programming";
            return;
        }
        // Starts at -1 because ShowNextQuestion increments before reading, so the first call shows
        // question 0.
        currentQuestionNo = -1;
        keyboardInput.AddButtonNameToSkip( "Button EvnoRio Icon" );
        ShowNextQuestion();
    }

    private void ShowNextQuestion() {        
        currentQuestionNo++;
        if( currentQuestionNo < QandAs.Count ) {
            instructionPanel.SetActive( false );
            currentQandA = QandAs[currentQuestionNo];
            string question = currentQandA.question;
            TextParser.Instance.SetTextToValue( questionText, question, false );
            TextParser.Instance.SpeakTextOfAllChilds( questionTextPanel );
            // Fills the QuestionNum template with the 1-based question number and the total count.
            questionNumText.text = string.Format( TextParser.Instance.GetValue("QuestionNum"), currentQuestionNo + 1, QandAs.Count );
            MakeAnswerButtons();
            // The displayed score is the saved total plus the points gained in this round.
            scoreText.text = ( DataSaver.GamePoints + CurrentResult.GamePoints ).ToString();
        }
        else {
            // Past the last question, results are saved before the summary is built.
            DataSaver.SaveAll();

            instructionPanel.SetActive( true );
            instructionPanel.GetComponent<Image>().color = ColorCalc.SetSaturation( HABranding.mainColor, 0.1f );

            // A TrainDuration of 0 or less means no limit. Otherwise, e.g. with 10 and 10 scenes
            // seen, this was the last scene, and no level change or repeat is offered.
            wasLastScene = CurrentParam.TrainDuration > 0 && DataSaver.NumEYEWScenesSeen() >= CurrentParam.TrainDuration;
                        
            int percentRights = CurrentResult.CorrectPercent;
            // A score below 50% counts toward stepping down: two such rounds in a row at a
            // difficulty above 0 lower it and reset the counter. The repeat toggle is then shown
            // and pre-checked unless the step down is taken.
            if( percentRights < 50f && !wasLastScene ) {
                DataSaver.counterLevelDown++;
                DataSaver.counterLevelUp = 0;
                if( DataSaver.counterLevelDown >= 2 && CurrentResult.CurrentDifficulty > 0 ) {
                    switchDifficultyDownward = true;
                    DataSaver.counterLevelDown = 0;
                }
                else {
                    switchDifficultyDownward = false;
                }
                switchDifficultyUpward = false;

                repeatScene.gameObject.SetActive( !switchDifficultyDownward );
                repeatScene.isOn = !switchDifficultyDownward;
            }
            else if( percentRights >= 90f && !wasLastScene ) {
                // A score of 90% or more counts toward stepping up: four such rounds in a row
                // below difficulty 2 raise it. The repeat option is hidden.
                DataSaver.counterLevelUp++;
                DataSaver.counterLevelDown = 0;
                if( DataSaver.counterLevelUp >= 4 && CurrentResult.CurrentDifficulty < 2 ) {
                    switchDifficultyUpward = true;
                    DataSaver.counterLevelUp = 0;
                }
                else {
                    switchDifficultyUpward = false;
                }
                switchDifficultyDownward = false;

                repeatScene.gameObject.SetActive( false );
                repeatScene.isOn = false;
            }
            else {
                // Any score in between breaks both streaks; repeating stays optional and unchecked
                // unless this was the last scene.
                DataSaver.counterLevelDown = 0;
                DataSaver.counterLevelUp = 0;
                switchDifficultyDownward = false;
                switchDifficultyUpward = false;

                repeatScene.gameObject.SetActive( !wasLastScene );
                repeatScene.isOn = false;
            }

            string instrText = string.Format( TextParser.Instance.GetValue( "NumScenes" ) + "\n\n", DataSaver.NumEYEWScenesSeen() );
            instrText += string.Format( TextParser.Instance.GetValue( "NumCorrectAnswers" ), 
                CurrentResult.NumCorrectAnswers, QandAs.Count, percentRights );
            int numScenesLeft;
            // E.g. a TrainDuration of 10 with 8 scenes seen leaves 2 and uses the ScenesLeft text.
            // Unlimited training sets the count to 100, so the level message check below is not
            // blocked.
            if( CurrentParam.TrainDuration > 0 ) {
                numScenesLeft = CurrentParam.TrainDuration - DataSaver.NumEYEWScenesSeen();
                if( numScenesLeft == 0 ) {
                    instrText += "\n\n" + TextParser.Instance.GetValue( "LastSceneFinished" );
                }
                else if( numScenesLeft == 1 ) {
                    instrText += "\n\n" + TextParser.Instance.GetValue( "OneSceneLeft" );
                }
                else {
                    instrText += "\n\n" + string.Format( TextParser.Instance.GetValue( "ScenesLeft" ), numScenesLeft );
                }
            }
            else
                numScenesLeft = 100;
            // Adds a level message while the step-up streak stands at 4 or more; at difficulty 2,
            // where no step up happens, this shows LevelTop.
            if( numScenesLeft > 0 && DataSaver.counterLevelUp >= 4 ) {
                if( CurrentResult.CurrentDifficulty == 2 ) {
                    instrText += "\n\n" + TextParser.Instance.GetValue( "LevelTop" );
                }
                else {
                    instrText += "\n\n" + TextParser.Instance.GetValue( "LevelUp" );
                }
            }
            TextParser.Instance.SetTextToValue( instructionText, instrText, false );
            TextParser.Instance.SpeakTextOfAllChilds( instructionPanel );
            instructionPanel.GetComponent<Animator>().Play( "QandAInstrFadeIn" );

            // The summary's continue button auto-clicks after 15 seconds.
            StartCoroutine( MakeContinueButtonVisible( true, 15 ) );
        }        
    }

    /// <summary>
    /// Rebuilds the answer buttons for currentQandA. Yes/no questions reuse the fixed buttons,
    /// whose third, don't-know button is hidden unless allowed. Multiple choice instantiates one
    /// prefab per answer, plus a trailing don't-know button when allowed. Either way don't-know
    /// ends up last, which EvaluateAnswer relies on.
    /// </summary>
    private void MakeAnswerButtons() {
        RectTransform parentRt = multipleChoiceAnswerButtonsHolder.GetComponent<RectTransform>();
        // Clears the previous question's instantiated buttons; the fixed yes/no buttons sit in
        // another holder and are not touched.
        foreach( RectTransform x in parentRt ) {
            Destroy( x.gameObject );
        }
        choosenAnswer = -1;
        answerButtons = new List<Button>();

        multipleChoiceAnswerButtonsHolder.SetActive( !currentQandA.answerYesNo );
        yesNoAnswerButtonsHolder.SetActive( currentQandA.answerYesNo );

        if( currentQandA.answerYesNo ) {
            numButtons = 2;
            if( CurrentParam.AllowDontKnow ) {
                numButtons++;
            }
            else {
                yesNoButtons[2].gameObject.SetActive( false );
            }
            for( int i = 0; i < numButtons; i++ ) {
                Button newButton = yesNoButtons[i];
                answerButtons.Add( newButton );
                SetBtnColors( yesNoButtons[i], Color.white );
            }
        }
        else {
            numButtons = currentQandA.answers.Count;
            if( CurrentParam.AllowDontKnow ) {
                numButtons++;
            }
            for( int i = 0; i < numButtons; i++ ) {
                Button newButton = Instantiate( answerButtonPrefab );                
                SetBtnColors( newButton, Color.white );
                answerButtons.Add( newButton );
                newButton.transform.SetParent( parentRt, false );
                // Indices past the answer list occur only for the added don't-know button.
                if( i < currentQandA.answers.Count ) {
                    newButton.GetComponentInChildren<Text>().text = currentQandA.answers[i];
                }
                else {
                    newButton.GetComponentInChildren<Text>().text = TextParser.Instance.GetValue( "DontKnow Answer" );
                }
            }
        }


        for( int i = 0; i < answerButtons.Count; i++ ) {
            answerButtons[i].gameObject.SetActive( true );
            // Old listeners are removed because the yes/no buttons are reused across questions and
            // would otherwise collect one extra listener per setup.
            answerButtons[i].onClick.RemoveAllListeners();
            // A fresh local per iteration, so each listener captures its own index instead of the
            // loop variable's final value.
            int btnIdx = i;
            answerButtons[i].onClick.AddListener( delegate { AnswerButtonClick( btnIdx ); } );
            answerButtons[i].interactable = true;
        }        
        
        continueButton.gameObject.SetActive( false );
        keyboardInput.SelectButton( answerButtons[0] );

        // Opens the window in which clicks and continue presses evaluate an answer.
        waitingForAnswer = true;
    }

    public void AnswerButtonClick( int btnIdx ) {
        // Clicks after evaluation are ignored because waitingForAnswer is then false.
        if( waitingForAnswer ) {
            choosenAnswer = btnIdx;
            EvaluateAnswer();
        }
    }


    /// <summary>
    /// Showing fades the button in over one second, then focuses it and arms auto-continue after
    /// autoClickTime seconds. Hiding refocuses an answer button, fades the button out over half a
    /// second and then deactivates it.
    /// </summary>
    IEnumerator MakeContinueButtonVisible( bool visible, int autoClickTime = 5 ) {
        contCurrentVisState = visible;
        if( visible ) {
            continueButton.gameObject.SetActive( true );
            continueButton.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha( 1f, 1f, true, this, 0f );
            yield return new WaitForSeconds( 1f );
            if( contCurrentVisState ) {  // Because of timing problems
                keyboardInput.SelectButton( continueButton );
                continueButton.AutoContinueDuration = autoClickTime;
                continueButton.AutoContinueEnabled = true;
            }
        }
        else {
            keyboardInput.SelectButton( answerButtons[lastChoosenAnswer] );
            continueButton.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha( 0f, 0.5f, true, this, 1f );
            yield return new WaitForSeconds( 0.5f );
            continueButton.gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// Normal and disabled colours are both set, so a marked button keeps its colour after it is
    /// made non-interactable. The highlight uses the same colour, with gold in place of white, at
    /// alpha 160/255.
    /// </summary>
    private void SetBtnColors( Button btn, Color color ) {        
        ColorBlock colors = btn.colors;
        colors.normalColor = color;
        colors.disabledColor = color;
        Color hlColor = color;
        if( hlColor == Color.white ) {
            hlColor = GlobalConst.HACOLOR_GOLD;
        }
        hlColor.a = 160 / 255f;
        colors.highlightedColor = hlColor;
        btn.colors = colors;
    }

    private void EvaluateAnswer() {
        // Returns early when nothing is picked, which is how a continue press before any answer is
        // ignored.
        if( choosenAnswer == -1 ) {
            return;
        }
        CurrentResult.NumQuestionsSeen++;
        if( currentQandA.questionWithSound ) {
            CurrentResult.NumQuestionsWithSoundSeen++;
        }

        int runningPoints = DataSaver.GamePoints + CurrentResult.GamePoints;

        // Don't-know is recognised by position: with AllowDontKnow, the last button is that
        // option.
        bool dontKnow = DataSaver.CurrentParam.AllowDontKnow && choosenAnswer == answerButtons.Count - 1;
        int gamPoints;
        // Points come from GAMEPOINT_PER_ANSWER for the current difficulty. E.g. with 10: correct
        // gives +10, don't-know -4 (40% rounded) and wrong -5 (integer half).
        if( choosenAnswer == currentQandA.correctAnswerNo ) {
            SetBtnColors( answerButtons[choosenAnswer], GlobalConst.HACOLOR_GREEN );
            CurrentResult.NumCorrectAnswers++;
            if( currentQandA.questionWithSound ) {
                CurrentResult.NumCorrectAnswersWithSound++;
            }
            gamPoints = EYEWConst.GAMEPOINT_PER_ANSWER[CurrentResult.CurrentDifficulty];
        }
        else {
            if( dontKnow ) {
                SetBtnColors( answerButtons[choosenAnswer], GlobalConst.HACOLOR_GOLD );
                CurrentResult.NumAnswersDontKnow++;
                if( currentQandA.questionWithSound ) {
                    CurrentResult.NumAnswersDontKnowWithSound++;
                }
                gamPoints = -Mathf.RoundToInt( EYEWConst.GAMEPOINT_PER_ANSWER[CurrentResult.CurrentDifficulty] * 0.4f );
            }
            else {
                SetBtnColors( answerButtons[choosenAnswer], GlobalConst.HACOLOR_RED );
                gamPoints = -EYEWConst.GAMEPOINT_PER_ANSWER[CurrentResult.CurrentDifficulty] / 2;
            }
            // The correct answer is tinted for multiple-choice questions and for don't-know picks;
            // a wrong yes/no pick leaves the other button unmarked.
            if( !currentQandA.answerYesNo || dontKnow ) {
                SetBtnColors( answerButtons[currentQandA.correctAnswerNo], GlobalConst.HACOLOR_GREEN_QUARTER );
            }            
            // Losses are capped so the running total does not drop below zero, e.g. a running
            // total of 3 and a loss of 5 give a loss of 3.
            if( runningPoints + gamPoints < 0 ) {
                gamPoints = -runningPoints;
            }
        }
        CurrentResult.GamePoints += gamPoints;
        int newPoints = DataSaver.GamePoints + CurrentResult.GamePoints;

        // Button and coin positions are taken in canvas space and shifted by half the parent's
        // size, so the points animation runs from the chosen button to the coin relative to the
        // parent's centre.
        Vector2 parentHalf = ( (RectTransform)pointsTextMover.transform.parent ).GetSize( CoordinateSystem.IgnoreAnchorsAndPivot ) / 2;
        Vector3 buttonPos = (Vector3)( answerButtons[choosenAnswer].gameObject.GetComponent<RectTransform>().GetPosition( CoordinateSystem.AsChildOfCanvas, true ) - parentHalf );
        Vector3 coinPos = (Vector3)( coin.GetComponent<RectTransform>().GetPosition( CoordinateSystem.AsChildOfCanvas, true ) - parentHalf );
        StartCoroutine( pointsTextMover.showPointsAnim( buttonPos, coinPos, gamPoints, newPoints, 1.7f, scoreText, false ) );

        // After evaluation, further clicks are ignored and every answer button is locked until the
        // next question.
        waitingForAnswer = false;
        for( int i = 0; i < answerButtons.Count; i++) {
            answerButtons[i].interactable = false;
        }
        // Auto-continue moves on after 20 seconds.
        StartCoroutine( MakeContinueButtonVisible( true, 20 ) );        
    }

    /// <summary>
    /// One button with three roles. On the summary it picks the next difficulty and leaves or
    /// reloads. While an answer is awaited it evaluates, which does nothing without a pick.
    /// Otherwise it shows the next question.
    /// </summary>
    public void ContinueButtonClick() {
        continueButton.AutoContinueEnabled = false;
        if( instructionPanel.activeInHierarchy ) {
            int diff = CurrentResult.CurrentDifficulty;
            if( switchDifficultyUpward ) {
                diff++;
            }
            else if( switchDifficultyDownward ) {
                diff--;
            }

            // After the final scene, the data saver object is destroyed before switching to the
            // module choice scene. Otherwise a new environment loads with the adjusted difficulty
            // and the repeat choice.
            if( wasLastScene ) {
                Destroy( DataSaver.gameObject );
                SceneFader.instance.LoadScene( "ModuleChoiceScene" );
            }
            else {
                DataSaver.LoadRandomEnvironment( diff, repeatScene.isOn );
            }
        }
        else if( waitingForAnswer ) {
            EvaluateAnswer();
        }
        else {
            ShowNextQuestion();
        }
    }

    /// <summary>
    /// Clears the click count five seconds after the first click, so all three clicks must fall
    /// within that window.
    /// </summary>
    IEnumerator ResetCheatButtonCount() {
        yield return new WaitForSeconds( 5f );
        countCheatButtonClicked = 0;
    }

    public void ButtonEvnoRioIconClicked() {
        countCheatButtonClicked++;
        if( countCheatButtonClicked == 1 ) {
            StartCoroutine( ResetCheatButtonCount() );
        }
        else if( countCheatButtonClicked == 3 ) {
            // The third click shows a grid of four screenshots, each cell half the canvas width
            // and height. They are read as screenshot0.png to screenshot3.png from the persistent
            // data path.
            cheatPanelLayout.gameObject.SetActive( true );
            RectTransform parentRt = FindObjectOfType<Canvas>().GetComponent<RectTransform>();
            float width = parentRt.rect.width / 2;
            float height = parentRt.rect.height / 2;
            cheatPanelLayout.cellSize = new Vector2( width, height );
            for( int i = 0; i < 4; i++ ) {
                byte[] fileData = File.ReadAllBytes( string.Format( "{0}/screenshot{1}.png", Application.persistentDataPath, i ) );
                // The 2x2 size is only a placeholder; LoadImage resizes the texture to the image
                // in the file.
                Texture2D tex = new Texture2D( 2, 2 );
                tex.LoadImage( fileData );
                screenShots[i].texture = tex;
            }
        }
    }

    public void ButtonCloseCheatPanelClicked() {
        // Destroys the textures created when the panel opened, so they do not stay in memory after
        // it closes.
        for( int i = 0; i < 4; i++ ) {
            Destroy( screenShots[i].texture );
        }
        cheatPanelLayout.gameObject.SetActive( false );
    }
}
