using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MEMO question list scene script.
/// </summary>
public class MEMOQuestionListSceneScript : MonoBehaviour
{
    /// <summary>
    ///  The message panel to display questions
    /// </summary>
    [SerializeField] GameObject messagePanel;

    /// <summary>
    ///  The 'Not saved' panel to display questions if something was change
    /// </summary>
    [SerializeField] GameObject notSavedPanel;

    /// <summary>
    /// The headline text field
    /// </summary>
    [SerializeField] Text headlineText;

    /// <summary>
    /// The message text field
    /// </summary>
    [SerializeField] Text messageText;

    /// <summary>
    /// debug text field
    /// </summary>
    [SerializeField] Text debugText;

    /// <summary>
    /// The collection buttons list items prefab.
    /// </summary>
    [SerializeField] GameObject collectionButtonsPanelPrefab;

    /// <summary>
    /// The collection delete panel.
    /// </summary>
    [SerializeField] GameObject deleteCollectionPanel;

    /// <summary>
    /// Edit Button
    /// </summary>
    [SerializeField] CanvasGroup editButton;

    /// <summary>
    /// New Button
    /// </summary>
    [SerializeField] CanvasGroup newButton;

    /// <summary>
    /// Delete Button
    /// </summary>
    [SerializeField] CanvasGroup deleteButton;

    /// <summary>
    /// Save Button
    /// </summary>
    [SerializeField] CanvasGroup saveButton;

    /// <summary>
    /// The button list where all button panel items will be shown.
    /// </summary>
    [SerializeField] RectTransform buttonList;

    /// <summary>
    /// The button list scrollbar to adjust scolling depending on the current selected button
    /// </summary>
    [SerializeField] Scrollbar buttonListScrollBar;

    /// <summary>
    /// scroll windos panel
    /// </summary>
    [SerializeField] ScrollRect scrollWindowPanel;

    /// <summary>
    /// Last chosen button in list.
    /// </summary>
    int LastChoosenButtonInList
    {
        get
        {
            int k = HaPlayerPrefs.GetInt(LAST_CHOOSEN_BUTTON_IN_MEMO_QUESTION_LIST);
            if (k < 0 || ((buttonsInList != null) && (k >= buttonsInList.Count)))
            {
                k = 0;
            }
            return k;
        }
        set
        {
            HaPlayerPrefs.SetInt(LAST_CHOOSEN_BUTTON_IN_MEMO_QUESTION_LIST, value);
        }
    }

    /// <summary>
    /// the button data list items
    /// </summary>
    List<GameObject> buttonsInList;

    /// <summary>
    /// true if data was changed
    /// </summary>
    bool dataHasBeenChanged;

    /// <summary>
    /// The PlayerPrefs const where to save the button idx of the button panel list
    /// </summary>
    const string LAST_CHOOSEN_BUTTON_IN_MEMO_QUESTION_LIST = "LastChoosenButtonInMEMOQuestionList";

    /// <summary>
    /// Count of the deleted items.
    /// </summary>
    int todayDeletedItemsCount = 0;


    /// <summary>
    /// Called when the scene is started.
    /// </summary>
    void Start()
    {
        // Back and Save lead to the image edit scene instead of the scene that opened this one.
        SceneFader.instance.ReplaceSceneToReturn("MEMOEditImageData");
        TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
        headlineText.text = string.Format("Fragenliste für Bild\n{0}", MEMODataSaver.instance.editImageData.ImageTitle);
        // The list is filled before the flag is cleared, so selecting the first button during
        // filling does not count as a change.
        FillButtonList();

        dataHasBeenChanged = false;
        debugText.gameObject.SetActive(Debug.isDebugBuild);

}

    /// <summary>
    /// Fills the button list with the questions of the edited image
    /// </summary>
    void FillButtonList()
    {

        //clear old panels in button list
        foreach (RectTransform panel in buttonList)
        {
            Destroy(panel.gameObject);
        }

        buttonsInList = new List<GameObject>();// clear button list
        // The questions come from the image copy being edited, not from the saved image.
        List<MEMODataStructures.MEMOQuestion> theList = MEMODataSaver.instance.editImageData.Questions;
        if (theList.Count > 0)
        { //is there any data

            //create all collection button and set their data
            foreach (MEMODataStructures.MEMOQuestion data in theList)
            {
                GameObject temp = Instantiate(collectionButtonsPanelPrefab);
                // With worldPositionStays false the panel keeps its prefab layout instead of being
                // rescaled to the canvas.
                temp.transform.SetParent(buttonList, false); // there are new scaling problems if worldPositionStays=true
                temp.gameObject.GetComponent<MEMOCollectionButtonScript>().SetButtonData(data);
                buttonsInList.Add(temp);
            }

            //add onClickListener to all buttons
            for (int idx = 0; idx < buttonsInList.Count; ++idx)
            {
                MEMOCollectionButtonScript script = buttonsInList[idx].gameObject.GetComponent<MEMOCollectionButtonScript>();
                if (idx == 0)
                {
                    script.upButton.gameObject.SetActive(false);
                }
                if (idx == buttonsInList.Count - 1)
                {
                    script.downButton.gameObject.SetActive(false);
                }
                // The loop variable is copied so each listener captures its own index rather than
                // the final one.
                int localListIdx = idx;
                script.upButton.onClick.AddListener(() => { OnListUpButtonClicked(localListIdx); });
                script.downButton.onClick.AddListener(() => { OnListDownButtonClicked(localListIdx); });
                script.collectionButton.onClick.AddListener(() => { OnListButtonClicked(localListIdx); });

            }
            // Restores the stored selection; the getter clamps it, so an out-of-range value
            // selects item 0.
            lastClickTime = DateTime.MinValue;
            OnListButtonClicked(LastChoosenButtonInList); //first choosen button    
        }
        EnableContinueButtons();

    }

    /// <summary>
    /// Select button in list
    /// </summary>
    /// <returns>The button in list.</returns>
    /// <param name="bntIdx">Index of button in list.</param>
    IEnumerator SelectButtonInScrolllist(int bntIdx)
    {
        // Waits one frame so the layout of the new panels is built before the scroll position is
        // set.
        yield return null;
        if(buttonsInList.Count > 1)
        {
            if (bntIdx >= 0 && bntIdx <buttonsInList.Count)
            {
                // Item 0 maps to 1 (top) and the last to 0; with 3 items index 1 gives 0.5.
                scrollWindowPanel.verticalNormalizedPosition = 1.0f - (bntIdx / (float)(buttonsInList.Count - 1));
            }
        }
    }

    /// <summary>
    /// Called if Up pressed in list
    /// </summary>
    void OnListUpButtonClicked(int listIdx)
    {
        // The selection is stored before the move so the refill selects the item at its new place.
        LastChoosenButtonInList = listIdx - 1;
        MEMODataSaver.MoveUpDown(MEMODataSaver.instance.editImageData.Questions, listIdx, true);
        FillButtonList();
        dataHasBeenChanged = true;
    }

    /// <summary>
    /// Called if Down pressed in list
    /// </summary>
    void OnListDownButtonClicked(int listIdx)
    {
        LastChoosenButtonInList = listIdx+1;
        MEMODataSaver.MoveUpDown(MEMODataSaver.instance.editImageData.Questions, listIdx, false);
        FillButtonList();
        dataHasBeenChanged = true;
    }

    /// <summary>
    /// The last time we clicked on a button.
    /// </summary>
    DateTime lastClickTime = DateTime.MinValue;
    /// <summary>
    /// Called if the list button was clicked.
    /// </summary>
    void OnListButtonClicked(int listIdx)
    {
        // A second click on the selected item within 600 ms opens the editor instead of
        // reselecting.
        if ((LastChoosenButtonInList == listIdx) && (lastClickTime.AddMilliseconds(600) > System.DateTime.Now))
        {//doubleclick
            OnEditButtonClicked();
            return;
        }

        if (listIdx >= 0 && listIdx < buttonsInList.Count)
        {
            MEMODataSaver.instance.currentQuestion = buttonsInList[listIdx].gameObject.GetComponent<MEMOCollectionButtonScript>().myMEMOQuestion;

            debugText.text = MEMODataSaver.instance.currentQuestion.TheQuestion;

            //color all buttons back to normal
            for (int i = 0; i < buttonsInList.Count; ++i)
            {
                Button button = buttonsInList[i].gameObject.GetComponent<MEMOCollectionButtonScript>().collectionButton;
                ColorBlock cb = button.colors;
                if (i != listIdx)
                {
                    cb.normalColor = Color.white;
                }
                else
                {
                    cb.normalColor = GlobalConst.HACOLOR_GREEN_QUARTER;
                }
                button.colors = cb;
            }
            StartCoroutine(SelectButtonInScrolllist(listIdx));

            LastChoosenButtonInList = listIdx;

            lastClickTime = System.DateTime.Now;
        }
        EnableContinueButtons();
    }

    /// <summary>
    /// Enable/Disable all continue buttions
    /// </summary>
    void EnableContinueButtons()
    {

        editButton.interactable = (buttonsInList.Count > 0);
        editButton.alpha = editButton.interactable ? 1 : 0;

        newButton.interactable = true;
        newButton.alpha = 1;

        deleteButton.interactable = editButton.interactable;
        deleteButton.alpha = deleteButton.interactable ? 1 : 0;

        // Save also stays available after the last question was deleted, so an emptied list can
        // still be saved.
        saveButton.interactable = editButton.interactable || (todayDeletedItemsCount > 0); // we have all deleted items
        saveButton.alpha = saveButton.interactable ? 1 : 0;
    }

    /// <summary>
    /// Called if Yes clicked in the 'Delete collection' panel
    /// </summary>
    public void OnDeleteYesButtonClicked()
    {
        todayDeletedItemsCount++;
        List<MEMODataStructures.MEMOQuestion> theList = MEMODataSaver.instance.editImageData.Questions;

        // The deleted question is taken from the stored selection index, which the getter keeps
        // inside the list.
        MEMODataStructures.MEMOQuestion i = buttonsInList[LastChoosenButtonInList].gameObject.GetComponent<MEMOCollectionButtonScript>().myMEMOQuestion;
        theList.Remove(i);

        // When the last item is deleted the selection moves one up; on a single-item list this
        // stores -1, which the getter clamps to 0.
        if (LastChoosenButtonInList == buttonsInList.Count - 1)
        {//last item
            LastChoosenButtonInList--;
        }
        FillButtonList();
        deleteCollectionPanel.SetActive(false);
        dataHasBeenChanged = true;
    }

    /// <summary>
    /// Called if Edit is clicked
    /// </summary>
    public void OnEditButtonClicked()
    {
        // The editor gets a copy so cancelling there leaves the listed question unchanged.
        MEMODataSaver.instance.editQuestion = new MEMODataStructures.MEMOQuestion(MEMODataSaver.instance.currentQuestion);
        SceneFader.instance.LoadScene("MEMOEditQuestion");
    }

    /// <summary>
    /// Called if New is clicked
    /// </summary>
    public void OnNewButtonClicked()
    {

        // A null edit object tells the edit scene to create a new question.
        MEMODataSaver.instance.editQuestion = null;
        SceneFader.instance.LoadScene("MEMOEditQuestion");
    }

    /// <summary>
    /// Called if Save is clicked
    /// </summary>
    public void OnSaveButtonClicked()
    {
        SceneFader.instance.LoadScene("MEMOEditImageData");
    }

    /// <summary>
    /// Called if Back button is clicked
    /// </summary>
    public void OnBackButtonClicked()
    {
        if (dataHasBeenChanged)
        {
            notSavedPanel.SetActive(true);
            return;
        }

        SceneFader.instance.LoadSceneBefore(null, true);
    }

    /// <summary>
    /// Called when the No button in the 'Notsaved' panel is clicked
    /// </summary>
    public void OnSaveNoButtonClicked()
    {
        SceneFader.instance.LoadSceneBefore(null, true);
    }

}
