using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using HAExtensionMethods;

/// <summary>
/// Quiz mode that shows a title and asks the user to pick the matching image from up to four, one
/// round per image in the container.
/// </summary>
public class MEMOFindImageByTitleScript : MEMOAllTrainingScript
{
    [SerializeField]
    private Text titleLabel;
    [SerializeField]
    private GameObject[] clickableImagePanels;  //From back to bottom (only render all four, so Layout Group is rendered)
    [SerializeField]
    private HeadAppButton[] clickableImageButtons; //From back to bottom 
    [SerializeField]
    private Image[] clickableImages; //From back to bottom 

    private int currentDatasetToShow; //Which image is currently tested for find task
    /// <summary>
    /// Set to min(ImageCount, 4); the three arrays must hold at least 4 entries.
    /// </summary>
    private int numChoices; //number of pictures show to the user

    private int correctButtonIndex; //number of the button that should be the correct one


    //To distinguish click on continue from a button to quit
    private bool decisionMade;

    private void Start()
    {
        // The loading panel stays up until the first round has loaded its images.
        SceneFader.instance.ShowLoadingPanel();
        continueButton.gameObject.SetActive(false);

        base.Start();

        //How many images should be displayed for task?
        numChoices = MEMODataSaver.instance.currentImageContainer.ImageCount; //Start with all images

        //Make sure that no more than 4 images are shown
        if (numChoices > 4) //More than 4 images in training, show at most 4
        {
            // With more than four images, each round picks 4 distinct ones at random.
            numChoices = 4;
        }else if (numChoices < 4) //Less than yellow level
        {
            // With 3 images the fourth panel is hidden; with 2 or fewer the third is hidden too.
            // With 1 image only one choice remains.
            clickableImagePanels[3].SetActive(false);

            if (numChoices < 3) //Less than yellow level
            {
                clickableImagePanels[2].SetActive(false);
            }
        }


        // The per-round image count is set before the first round starts.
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
    
    //Start a test for one image of the slideshow
    private System.Collections.IEnumerator ShowCurrentDataset()
    {
        // true blocks image clicks until the round is fully shown.
        decisionMade = true; //User should not be able to click an image at this time
        continueButton.enabled = false; //Disable autocontinue

        //which MEMO data should be shown (list with number of images DataSets)
        List<MEMODataStructures.MEMOImageData> imgDataList = new List<MEMODataStructures.MEMOImageData>();
        List<int> imgDataListIndex = new List<int>(); //How many images have been stored in the data structure
        
        //First image in the slideshow is the correct one, must later be deleted if we shuffle the images
        imgDataList.Add(MEMODataSaver.instance.currentImageContainer.GetMEMOImageData(currentDatasetToShow));
        // The target image is always in the choice list; the loop below adds distinct other
        // images.
        imgDataListIndex.Add(currentDatasetToShow); 


        //Add more not images, but make sure that images are not shown a second time
        for (int nrDeco = 1; nrDeco < numChoices; nrDeco++)
        {
            // A repeat pick is thrown away and retried. This always ends because numChoices <=
            // ImageCount, so enough distinct indices exist.
            int newIndex = Random.Range(0, MEMODataSaver.instance.currentImageContainer.ImageCount);

            //Have we used this image already
            bool alreadyTakenImg = false;
            foreach (int imageIndex in imgDataListIndex)
            {
                if (imageIndex == newIndex)
                {
                    //This image has already been selected from the DataSet
                    alreadyTakenImg = true;
                    break;
                }
            }
            if (alreadyTakenImg)
            {
                //Next try: The random element was already taken, redo the last round
                nrDeco--;
                continue;
            }

            imgDataList.Add(MEMODataSaver.instance.currentImageContainer.GetMEMOImageData(newIndex)); //Full MEMO data set
            imgDataListIndex.Add(newIndex); //What is the index number in the original image set
        }
        //Now we have <numChoices> cards with images, one of which is the correct one the user should choose
        //Now let's shuffle and see which one is the correct one
        List<int> discard = null; //We do not need this extra list
        // Image data and original indices are shuffled together so the target position can be
        // found afterwards.
        HAExtensions.MultiListShuffle(imgDataList, imgDataListIndex, discard);

        //Show the mask and treining for image finding
        yield return StartCoroutine(FadeCenterPanel(true));
        //And now wait for the training to start

        tp.Silence(); //Stop previuos speak

        // The headline shows the round number one-based, e.g. "1 of 5" for the first image.
        tp.SetTextToValue(headlineLabel, string.Format(tp.GetValue("MEMOSlideShow", "Photo X of Y"), MEMODataSaver.instance.currentImageContainer.ImageContainerTitle,
            (currentDatasetToShow + 1), MEMODataSaver.instance.currentImageContainer.ImageCount), false);
        //no need to speak this headlineText yet

        //Image downloads counter
        int numImagesDownloaded = 0;

        //Now enable buttons
        for (int i = 0; i < numChoices; i++)
        {
            // The white reset clears the green or red marks left from the previous round.
            SetBtnColors(clickableImageButtons[i], Color.white); //Reset colors
            clickableImageButtons[i].interactable = true;

            // Copied into a local so each failure callback logs the image it belongs to.
            MEMODataStructures.MEMOImageData imgData = imgDataList[i]; //Local copy for the download callbacks

            //Start image download
            imgData.DownloadImage(this, MEMODataStructures.MEMOImageData.ImageFormat.IFlarge, clickableImages[i],
                () =>  //What to do after a successful image download
                {
                    // Only successful downloads are counted, so the wait below ends early only if
                    // every image loaded.
                    numImagesDownloaded++; 
                },
                () => //What to do after a failed image download
                {
                    Debug.LogError(string.Format("Error loading image {0} with ID {1}",
                        imgData.ImageTitle, imgData.ImageFileID));
                }
            );

            //Is this button the correct title?
            if (imgDataListIndex[i] == currentDatasetToShow) 
            {
                // The slot whose original index equals the current image is the correct answer.
                correctButtonIndex = i; //remember button number of correct title
            }
        }

        //Output the title of the image the user should find (and the correct one exists)
        tp.SetTextToValue(titleLabel, $"<size=12>{MEMODataSaver.instance.currentImageContainer.FindImageQuestion}</size>\n" + // Question is smaller than title
            $"{imgDataList[correctButtonIndex].ImageTitle}", false);
        //No need to speak this yet

        continueButton.gameObject.SetActive(false);


        //The user should now select one of the images


        //Show correct title (question is over), and wait for a click on an image 
        headappInputModule.SelectButton(clickableImageButtons[0]);


        //Maximal time to wait for data download to end (skip up to one minute if downloads don't end)
        System.DateTime errorTime = System.DateTime.Now.AddMinutes(1);
        //Wait for the images to download, restart every  0.1 seconds
        while (numImagesDownloaded < numChoices && System.DateTime.Now < errorTime)
        {
            yield return new WaitForSeconds(0.1f);
        }

        
        //Training for image finding with title loaded, and coroutine show mask is done, then..  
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

        //Was that the last dataset in this dataset?
        currentDatasetToShow++; //Point to next image, if exists

        //Show the next image, it exists
        if (currentDatasetToShow < MEMODataSaver.instance.currentImageContainer.ImageCount) 
        {
            //Start the next dataset
            SceneFader.instance.ShowLoadingPanel();
            StartCoroutine("ShowCurrentDataset");
            return;
        }


        //Show how many images the user has answered correctly.
        DataSaver.SwitchDifficulies_SaveResult(currentResult);

        string showMessage;
        // All correct means the solved and correct counts are equal.
        if (currentResult.NumSolvedTasks == currentResult.NumCorrectSolvedTasks)
        {
            showMessage = string.Format(tp.GetValue("SolutionAllCorrect", -1), currentResult.NumSolvedTasks);
        }
        else
        {
            showMessage = string.Format(tp.GetValue("SolutionWithErrors", -1), currentResult.NumSolvedTasks, currentResult.NumErrors,
                Mathf.RoundToInt(currentResult.GetCorrectPercent()));
        }
        showMessage += "\n\n" + string.Format(tp.GetValue("TrainingEnds", -1));
        

        HeadAppButton.ButtonDescription[] theSceneButtonDescriptions = new HeadAppButton.ButtonDescription[2]
        {
            new HeadAppButton.ButtonDescription( //On Button for navigation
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
    /// Scores the clicked image. The click is identified through the selected object of the
    /// EventSystem, not by a parameter.
    /// </summary>
    public void OnImageClicked()
    {
        if (decisionMade)
        {
            return; //was yet be clicked else where..
        }
        // Set at once so a second click cannot score the same round twice.
        decisionMade = true; //Must be deleted when Continue

        currentResult.NumSolvedTasks++; //Number of tasks is done

        //Autococontinue for wrong picture only showing correct one, default short time. Overwritten by very short in correct solution
        float autoContinueTime = 5f;

        //Find the clicked button
        //Its only for very rare many students clicking simultaneously
        for (int i = 0; i < numChoices; i++)
        {
            // Only the selected button is scored; if none matches, the round still counts as
            // solved but neither correct nor wrong.
            if (EventSystem.current.currentSelectedGameObject == clickableImageButtons[i].gameObject)
            {
                if (correctButtonIndex == i)
                {
                    SetBtnColors(clickableImageButtons[i], Color.green);
                    currentResult.NumCorrectSolvedTasks++;

                    //Show points
                    showPointsAnim(MEMOConst.FIND_CORRECT_POINTS, clickableImageButtons[i].gameObject.GetComponent<RectTransform>());

                }
                else
                {
                    // Correct picks continue after 5 s, wrong ones after 15 s.
                    autoContinueTime = 15f; //Wrong: longer time
                    SetBtnColors(clickableImageButtons[i], Color.red);

                    //Color the correct one also
                    if (numChoices > 2) //Not neccessary with only 2 images
                    {
                        // With only two choices the correct one is obvious, so it is not
                        // highlighted.
                        SetBtnColors(clickableImageButtons[correctButtonIndex], ColorCalc.SetSaturation(Color.green, 0.25f)); //Mark the correct solution also
                    }

                    //Show points
                    showPointsAnim(MEMOConst.FIND_WRONG_POINTS, clickableImageButtons[i].gameObject.GetComponent<RectTransform>());
                }
            }
            // Every button is disabled, including the ones not clicked.
            clickableImageButtons[i].interactable = false;
        }


        continueButton.gameObject.SetActive(true);
        headappInputModule.SelectButton(continueButton.gameObject);

        // Calls OnContinueButtonClicked after the delay unless stopAutoContinue is set.
        StartCoroutine(DoAutoContinue(autoContinueTime));


    }

}
