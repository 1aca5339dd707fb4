using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MEMO image list scene script.
/// </summary>
public class MEMOImageListSceneScript : MonoBehaviour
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
    ///  The button in the message panel to close it
    /// </summary>
    [SerializeField] Button messagePanelButton;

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
            // The stored index is clamped to 0 when negative or past the end of the current list;
            // before the list exists only negatives are clamped.
            int k = HaPlayerPrefs.GetInt(LAST_CHOOSEN_BUTTON_IN_MEMO_TASK_LIST);
            if (k < 0 || ((buttonsInList != null) && (k >= buttonsInList.Count)))
            {
                k = 0;
            }
            return k;
        }
        set
        {
            HaPlayerPrefs.SetInt(LAST_CHOOSEN_BUTTON_IN_MEMO_TASK_LIST, value);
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
    const string LAST_CHOOSEN_BUTTON_IN_MEMO_TASK_LIST = "LastChoosenButtonInMEMOTaskList";
 
    /// <summary>
    /// Count of the deleted items. Reset in FillButtonList().
    /// </summary>
    int todayDeletedItemsCount = 0;

    /// <summary>
    /// Called when the scene is started.
    /// </summary>
    void Start()
    {

        // Without the fader the scene was started directly, so nothing is initialised and the list
        // stays empty.
        if (SceneFader.instance == null)
        {
            //someone pressed play in this scene
            return;
        }
        // Back and Save lead to the container description scene instead of the scene that opened
        // this one.
        SceneFader.instance.ReplaceSceneToReturn("MEMOEditContainerDescription");
        TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
        headlineText.text = string.Format("<size=45>My Life</size>: Bilderliste\n{0}", MEMODataSaver.instance.editImageContainer.ImageContainerTitle);
        // The list is filled before the flag is cleared, so selecting the first button during
        // filling does not count as a change.
        FillButtonList();

        dataHasBeenChanged = false;
        debugText.gameObject.SetActive(Debug.isDebugBuild);
    }

    /// <summary>
    /// Fills the button list with the images of the edited container
    /// </summary>
    void FillButtonList()
    {

        //clear old panels in button list
        foreach (RectTransform panel in buttonList)
        {
            // Destroy takes effect at the end of the frame, so old panels stay children of
            // buttonList until then.
            Destroy(panel.gameObject);
        }
        // Deletions are only counted since the last refill, so Save stays enabled only right after
        // deleting the last image.
        todayDeletedItemsCount = 0;
        buttonsInList = new List<GameObject>();// clear button list
        List <MEMODataStructures.MEMOImageData> theList = MEMODataSaver.instance.editImageContainer.MEMOImageDatas;
	    if(theList.Count > 0)
        { //is there any data

            //create all collection button and set their data
            foreach (MEMODataStructures.MEMOImageData data in theList)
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
                if(idx == 0)
                {
                    // The first item cannot move up and the last cannot move down, so a single
                    // item shows neither arrow.
                    script.upButton.gameObject.SetActive(false);
                }
                if (idx == buttonsInList.Count-1)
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
                // Item 0 maps to 1 (top) and the last to 0; with 5 items index 2 gives 1 - 2/4 =
                // 0.5.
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
        MEMODataSaver.MoveUpDown(MEMODataSaver.instance.editImageContainer.MEMOImageDatas, listIdx, true);
        FillButtonList();
        dataHasBeenChanged = true;
    }

    /// <summary>
    /// Called if Down pressed in list
    /// </summary>
    void OnListDownButtonClicked(int listIdx)
    {
        LastChoosenButtonInList = listIdx + 1;
        MEMODataSaver.MoveUpDown(MEMODataSaver.instance.editImageContainer.MEMOImageDatas, listIdx, false);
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
            // The selected data comes from the button, so it matches the list order after moves.
            MEMODataSaver.instance.currentImageData = buttonsInList[listIdx].gameObject.GetComponent<MEMOCollectionButtonScript>().myMEMOImageData;

            debugText.text = MEMODataSaver.instance.currentImageData.ImageTitle;
            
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

            // Set only for valid indices, so the double-click check compares against a real
            // selection.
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

        // Save also stays available after the last item was deleted, so an emptied list can still
        // be saved.
        saveButton.interactable = editButton.interactable || (todayDeletedItemsCount > 0); // we have all deleted items
        saveButton.alpha = saveButton.interactable ? 1 : 0;
    }

    /// <summary>
    /// Called if Yes clicked in the 'Delete collection' panel
    /// </summary>
    public void OnDeleteYesButtonClicked()
    {
        List<MEMODataStructures.MEMOImageData> theList = MEMODataSaver.instance.editImageContainer.MEMOImageDatas;

        MEMODataStructures.MEMOImageData i = MEMODataSaver.instance.currentImageData;
        // Removes the item kept as current selection, which OnListButtonClicked set from the
        // selected button.
        theList.Remove(i);

        // When the last item is deleted the selection moves one up; on a single-item list this
        // stores -1, which the getter clamps to 0.
        if(LastChoosenButtonInList == buttonsInList.Count - 1)
        {//last item
            LastChoosenButtonInList--; 
        }

        FillButtonList();
        todayDeletedItemsCount++;
        EnableContinueButtons();

        deleteCollectionPanel.SetActive(false);
        dataHasBeenChanged = true;
    }

    /// <summary>
    /// Called if Edit is clicked
    /// </summary>
    public void OnEditButtonClicked()
    {
        // The editor gets a copy so cancelling there leaves the listed image unchanged.
        MEMODataSaver.instance.editImageData = new MEMODataStructures.MEMOImageData (MEMODataSaver.instance.currentImageData);
        SceneFader.instance.LoadScene("MEMOEditImageData");
    }

    /// <summary>
    /// Called if New is clicked
    /// </summary>
    public void OnNewButtonClicked()
    {

        // A null edit object tells the edit scene to create a new image.
        MEMODataSaver.instance.editImageData = null;
        SceneFader.instance.LoadScene("MEMOEditImageData");
    }

    /// <summary>
    /// Called if Save is clicked
    /// </summary>
    public void OnSaveButtonClicked()
    {
        SceneFader.instance.LoadScene("MEMOEditContainerDescription");
     }

    /// <summary>
    /// Called if Back button is clicked
    /// </summary>
    public void OnBackButtonClicked()
    {
        // Unsaved changes first show the warning panel; its No button leaves without saving.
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
