using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using HAExtensionMethods;

/// <summary>
/// Quiz mode that shows one image and asks the user to pick its title from up to four, one round
/// per image in the container.
/// </summary>
public class MEMOFindTitleByImageScript : MEMOAllTrainingScript
{
    [SerializeField]
    private Text questionText;
    [SerializeField]
    private GameObject[] clickableAnswerPanels;  //From back to bottom (only render all four, so LayoutGroup is rendered)
    [SerializeField]
    private HeadAppButton[] clickableAnswerButtons; //Ans text buttons, From back to bottom 
    [SerializeField]
    private Text[] clickableText; //Text to display as button answers, From back to bottom 
    [SerializeField]
    private Image theImage; //Image to find title for 

    private int currentDatasetToShow; //Which image is currently checked 
    /// <summary>
    /// Set to min(ImageCount, 4); the three arrays must hold at least 4 entries.
    /// </summary>
    private int numChoices; //number of buttons to show to the user for clicking

    private int correctButtonIndex; //number of the button that should be the correct one

    //To distinguish click on continue from a button to quit
    private bool decisionMade; 

    private void Start()
    {
        // The loading panel stays up until the first image has loaded.
        SceneFader.instance.ShowLoadingPanel();

        continueButton.gameObject.SetActive(false);

        base.Start();

        //How many answers should be displayed for task?
        numChoices = MEMODataSaver.instance.currentImageContainer.ImageCount;

        //Make sure that no more than 4 titles are shown
        if (numChoices > 4) //More than 4 images in training, show at most 4
        {
            numChoices = 4;
        }
        else if (numChoices < 4) //Less than green level
        {
            // With 3 images the fourth panel is hidden; with 2 or fewer the third is hidden too.
            clickableAnswerPanels[3].SetActive(false);

            if (numChoices < 3) //Less than yellow level
            {
                clickableAnswerPanels[2].SetActive(false);
            }
        }

        // The per-round choice count is set before the first round starts.
        StartTraining();
    }

    private void StartTraining()
    {
        StartTraining(MEMODataSaver.instance.currentImageContainer.ImageContainerID,
            MEMODataSaver.instance.currentImageContainer.ImageContainerTitle);

        // Resetting to 0 lets "again" from the summary start over at the first image.
        currentDatasetToShow = 0; //Start with the first image from the datasets

        StartCoroutine("ShowCurrentDataset");
    }

    private System.Collections.IEnumerator ShowCurrentDataset()
    {
        // true blocks answer clicks until the round is fully shown.
        decisionMade = true;
        continueButton.enabled = false; //Disable autocontinue
        
        List<MEMODataStructures.MEMOImageData> imgDataList = new List<MEMODataStructures.MEMOImageData>();
        List<int> imgDataListIndex = new List<int>(); //How many images have been stored in the data structure

        //First image in the slideshow is the correct one, must later be deleted if we shuffle the images
        imgDataList.Add(MEMODataSaver.instance.currentImageContainer.GetMEMOImageData(currentDatasetToShow));
        // The target title is always in the choice list; distinct other titles are added below.
        imgDataListIndex.Add(currentDatasetToShow);

        //Add more not images, but make sure that iamges are not shown a second time
        for (int nrDeco = 1; nrDeco < numChoices; nrDeco++)
        {
            // A repeat pick is retried. This always ends because numChoices <= ImageCount.
            int newIndex = Random.Range(0, MEMODataSaver.instance.currentImageContainer.ImageCount);

            //Have we used this image already
            bool alreadyTakenImg = false;
            foreach (int imageIndex in imgDataListIndex)
            {
                if (imageIndex == newIndex)
                {
                    //We have selected the image already
                    alreadyTakenImg = true;
                    break;
                }
            }
            if (alreadyTakenImg)
            {
                //Next try: The random element was already taken, redo the last round..
                nrDeco--;
                continue;
            }

            imgDataList.Add(MEMODataSaver.instance.currentImageContainer.GetMEMOImageData(newIndex)); //Full MEMO data set
            imgDataListIndex.Add(newIndex); //What is the index number in the original image set
        }
        //Now we have <numChoices> buttons with res[ective data, one of which is the correct one the user should choose
        //Now let's shuffle and see which one is the correct one
        List<int> discard = null; //We do not need this extra list
        // Data and indices are shuffled together so the correct slot can be found afterwards.
        HAExtensions.MultiListShuffle(imgDataList, imgDataListIndex, discard);

        //Show the mask and start treining for finding title for an image
        yield return StartCoroutine(FadeCenterPanel(true));


        tp.Silence(); //Stop previous speak
        tp.SetTextToValue(headlineLabel, string.Format(tp.GetValue("MEMOSlideShow", "Photo X of Y"),
            MEMODataSaver.instance.currentImageContainer.ImageContainerTitle,
            (currentDatasetToShow + 1), MEMODataSaver.instance.currentImageContainer.ImageCount), false);
        tp.SetTextToValue(questionText, MEMODataSaver.instance.currentImageContainer.FindTitleQuestion, false);


        //Now enable buttons
        for (int i = 0; i < numChoices; i++)
        {
            SetBtnColors(clickableAnswerButtons[i], Color.white); //Reset colors
            clickableAnswerButtons[i].interactable = true;

            // The titles of all choices are shown; only the target's image is downloaded.
            clickableText[i].text = imgDataList[i].ImageTitle;

            //Is this button the correct title?
            if (imgDataListIndex[i] == currentDatasetToShow)
            {
                // The slot holding the current image's own title is the correct one.
                correctButtonIndex = i; //remember button number of correct title
            }
        }

        bool imageDownloadFinished = false;
        //Dowload correct image "imgDataList[correctButtonIndex]"
        imgDataList[correctButtonIndex].DownloadImage(this, MEMODataStructures.MEMOImageData.ImageFormat.IFlarge, theImage,
            () =>  //What to do after a successful image download
            {
                // Only success sets the flag; after a failure the loop below waits the full
                // minute.
                imageDownloadFinished = true;
            },
            () => //What to do after a failed image download
            {
                Debug.LogError(string.Format("Error loading image {0} with ID {1}",
                    imgDataList[correctButtonIndex].ImageTitle, imgDataList[correctButtonIndex].ImageFileID));
            }
        );

        continueButton.gameObject.SetActive(false);

        //The user should now select one of the titles A - D

        //Wait for the clicked button, select button 0 which is A..
        headappInputModule.SelectButton(clickableAnswerButtons[0]);


        //Maximal time to wait for data download to end (skip up to one minute if downloads don't end)
        System.DateTime errorTime = System.DateTime.Now.AddMinutes(1);
        //Wait for the image to download, restart every  0.1 seconds
        while (!imageDownloadFinished && System.DateTime.Now < errorTime)
        {
            yield return new WaitForSeconds(0.1f);
        }

        //Training for image finding with questions loaded, and coroutine show mask is done, then..  
        yield return StartCoroutine(FadeCenterPanel(false));

        SpeakCenterPanel(); //Speak the text in the center panel

        // Clicks are enabled only after the fade, so a click during the transition cannot score.
        decisionMade = false; //Allow user to click one of the pictures
        SceneFader.instance.HideLoadingPanel();
    }



    /// <summary>
    /// Moves on to the next image, or shows the summary after the last round.
    /// </summary>
    public override void OnContinueButtonClicked()
    {
        //End autocontinue when continue clicked
        stopAutoContinue = true;
        continueButton.gameObject.SetActive(false);

        // Stops a round still being built before the next one is started.
        StopCoroutine("ShowCurrentDataset");

        //Was this the last dataset of the slideshow
        currentDatasetToShow++; //Show next image, if exists

        //Show the next image, it exists
        if (currentDatasetToShow < MEMODataSaver.instance.currentImageContainer.ImageCount)
        {
            //Start the next dataset
            SceneFader.instance.ShowLoadingPanel();
            StartCoroutine("ShowCurrentDataset");
            return;
        }


        //Show how many titles the user has answered correctly.
        DataSaver.SwitchDifficulies_SaveResult(currentResult);

        string showMessage;
        // All correct means the solved and correct counts are equal.
        if (currentResult.NumSolvedTasks == currentResult.NumCorrectSolvedTasks)
        {
            showMessage = string.Format(tp.GetValue("MEMOFindImageByTitle", "SolutionAllCorrect", -1), currentResult.NumSolvedTasks);
        }
        else
        {
            showMessage = string.Format(tp.GetValue("MEMOFindImageByTitle", "SolutionWithErrors", -1), currentResult.NumSolvedTasks, currentResult.NumErrors,
                Mathf.RoundToInt(currentResult.GetCorrectPercent()));
        }
        showMessage += "\n\n" + string.Format(tp.GetValue("MEMOFindImageByTitle", "TrainingEnds", -1));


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


        // The "again" button restarts from image 0 through StartTraining.
        messagePanel.ShowMessage(showMessage, true, theSceneButtonDescriptions);
    }

    /// <summary>
    /// Scores the clicked title. The click is identified through the selected object of the
    /// EventSystem.
    /// </summary>
    public void OnAnswerClicked()
    {
        if (decisionMade)
        {
            return; //was yet be clicked else where..
        }
        // Set at once so a second click cannot score the same round twice.
        decisionMade = true; //Must be deleted when Continue

        currentResult.NumSolvedTasks++; //Number of tasks is done

        float autoContinueTime = 5f; //was correct: short time

        //Find the clicked button

        //Its only for very rare many students clicking simultaneously
        for (int i = 0; i < numChoices; i++)
        {
            // If no button matches the selection, the round counts as solved but neither correct
            // nor wrong.
            if (EventSystem.current.currentSelectedGameObject == clickableAnswerButtons[i].gameObject)
            {
                if (correctButtonIndex == i)
                {
                    SetBtnColors(clickableAnswerButtons[i], Color.green);
                    currentResult.NumCorrectSolvedTasks++;

                    //Show points
                    showPointsAnim(MEMOConst.FIND_CORRECT_POINTS, clickableAnswerButtons[i].gameObject.GetComponent<RectTransform>());
                }
                else
                {
                    // Correct picks continue after 5 s, wrong ones after 15 s.
                    autoContinueTime = 15f; //was wrong: long time
                    SetBtnColors(clickableAnswerButtons[i], Color.red);

                    //Color the correct one also
                    if (numChoices > 2) //Not neccessary with only 2 choices
                    {
                        // With only two choices the correct one is obvious, so it is not
                        // highlighted.
                        SetBtnColors(clickableAnswerButtons[correctButtonIndex], ColorCalc.SetSaturation(Color.green, 0.25f)); //Mark the correct answer with light green
                    }

                    //Show points
                    showPointsAnim(MEMOConst.FIND_WRONG_POINTS, clickableAnswerButtons[i].gameObject.GetComponent<RectTransform>());
                }
            }
            clickableAnswerButtons[i].interactable = false;
        }



        continueButton.gameObject.SetActive(true);
        headappInputModule.SelectButton(continueButton.gameObject);

        // Calls OnContinueButtonClicked after the delay unless stopAutoContinue is set.
        StartCoroutine(DoAutoContinue(autoContinueTime));


    }

}
