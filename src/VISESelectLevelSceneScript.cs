/*
 * Builds the level select screen for the current VISE difficulty: eight level buttons, each
 * showing either its level image or a padlock, based on the stored star counts. Clicking an
 * unlocked level applies the drag mode toggle to a cloned parameter, stores the level, resets its
 * stars where needed and loads the training scene. A locked level shakes in release builds, and
 * the highest unlocked level then jumps and takes the selection. Update keeps the grid cells
 * square and fitted to the panel size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class VISESelectLevelSceneScript : MonoBehaviour
{
    [SerializeField]
    Button levelSelectButtonPrefab = null;

    [SerializeField]
    RectTransform levelSelectButtonsPanel = null;

    [SerializeField]
    Sprite[] levelSprites = null;

    [SerializeField]
    HeadappInputModule keyboardInput = null;

    [SerializeField]
    GameObject modechoicePanel = null;

    [SerializeField]
    Toggle dragModeToggle = null;

    /// <summary>
    /// All three arrays are indexed by level 0 to 7 and are filled together in LoadButtons.
    /// </summary>
    Button[] levelButtons = new Button[8];
    Image[] levelImages = new Image[8];
    GameObject[] padLocks = new GameObject[8];
    
    Vector2 gridPanelSize = Vector2.zero;

    [SerializeField]
    Image moduleIconImage = null;

    /// <summary>
    /// The last unlocked button in ascending order, used for the initial selection and as the jump
    /// target after a shake.
    /// </summary>
    Button highestButtonWithStars;

    void Awake()
    {
        this.moduleIconImage.color = HABranding.mainColor;

        // Buttons must exist before the padlocks and images can be set.
        LoadButtons();
        InitializePadlocksAndLevelImages();
        SceneFader.instance.ReplaceSceneToReturn("VISEStartupScene");
    }

    void Start()
    {
        TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
        // The mode choice panel, with its drag toggle, is shown only at Basics.
        this.modechoicePanel.SetActive(VISEDataSaver.instance.difficulty == VISEConst.VISE_Difficulty.Basics);
        this.dragModeToggle.isOn = VISEDataSaver.instance.current_VISE_Param.DragMode;
    }

    private void LoadButtons()
    {
        // Clears old children; Unity destroys them at the end of the frame, which is why Update
        // counts levelButtons rather than children.
        foreach(Transform child in this.levelSelectButtonsPanel)
        {
            Destroy(child.gameObject);
        }
        for (int i = 0; i < 8; i++)
        {
            this.levelButtons[i] = null;
            this.levelImages[i] = null;
            this.padLocks[i] = null;
        }

        for (int i = 0; i < 8; i++)
        {
            Button aLevelSelectButton = Instantiate(this.levelSelectButtonPrefab);
            aLevelSelectButton.transform.SetParent(this.levelSelectButtonsPanel,false);
            aLevelSelectButton.onClick.RemoveAllListeners();
            // Each lambda needs its own copy, since all closures over the shared loop variable
            // would see 8.
            int buttonIdx = i;  // capture actual parameter
            aLevelSelectButton.onClick.AddListener(() => OnLevelButtonClicked(buttonIdx));
            this.levelButtons[i] = aLevelSelectButton;
            // Labels show 1 to 8 while indices run from 0 to 7.
            aLevelSelectButton.GetComponentInChildren<Text>().text = (i+1).ToString();
            var lowerPart = aLevelSelectButton.transform.Find("Level Image Panel");
            this.levelImages[i] = lowerPart.Find("Level Image").GetComponent<Image>();
            this.levelImages[i].sprite = levelSprites[i];

            TextMeshProUGUI tmp = aLevelSelectButton.gameObject.GetComponentInChildren<TextMeshProUGUI>();
            tmp.color = HABranding.mainColor;
            this.padLocks[i] = tmp.gameObject;

        }
        // Resetting the stored size makes the next Update recompute the cell size.
        gridPanelSize = Vector2.zero;
    }

    private void InitializePadlocksAndLevelImages()
    {
        VISEConst.VISE_Difficulty currentDifficulty = VISEDataSaver.instance.difficulty;
        for (int i = 0; i < 8; i++)
        {
            int starsPreviouslyEarned = VISEDataSaver.instance.GetPuzzleLevelStars(currentDifficulty, i);
            // With this flag, locked levels with negative counts are lifted to 0, which unlocks
            // them.
            if (UserDataSaver.instance.TherapistCanStartAllDifficulties)
            {
                // ignore the lock, unlock everything
                starsPreviouslyEarned = Mathf.Max(starsPreviouslyEarned, 0);
            }
            // A negative count means locked: the padlock shows and the level image hides.
            this.padLocks[i].SetActive(starsPreviouslyEarned < 0);
            this.levelImages[i].gameObject.SetActive(starsPreviouslyEarned >= 0);
            if(starsPreviouslyEarned>=0)
            {
                this.highestButtonWithStars = this.levelButtons[i];
            }
        }


        this.keyboardInput.SelectButton(this.highestButtonWithStars);
    }

    void OnLevelButtonClicked(int buttonIdx)
    {
        // Debug builds ignore the padlock and start locked levels anyway.
        if (this.padLocks[buttonIdx].activeInHierarchy && false == Debug.isDebugBuild)
        {
            StartCoroutine(ShakeButtonAndJumpButton(this.levelButtons[buttonIdx]));
            return;
        }

        HA_VISE_Param parameterWithDragModeFromToggle = VISEDataSaver.instance.current_VISE_Param.CloneAndChangeDragMode(this.dragModeToggle.isOn);

        VISEDataSaver.instance.UpdateCurrentParam(parameterWithDragModeFromToggle);
        VISEDataSaver.instance.level = buttonIdx;
        // The stars restart at 0 when the level was already full, was locked, or the difficulty is
        // Basics.
        if (VISEDataSaver.instance.CurrentPuzzleLevelStars >= (VISEDataSaver.instance.current_VISE_Param.StarsPerLevel)
            || VISEDataSaver.instance.CurrentPuzzleLevelStars < 0
            || VISEDataSaver.instance.difficulty == VISEConst.VISE_Difficulty.Basics)
            VISEDataSaver.instance.CurrentPuzzleLevelStars = 0;

        SceneFader.instance.LoadScene("VISETrainingScene");
    }

    private IEnumerator ShakeButtonAndJumpButton(Button btn)
    {
        GridLayoutGroup glg = btn.transform.parent.gameObject.GetComponent<GridLayoutGroup>();
        // The layout group is off during the motion so that it doesn't snap the buttons back; it
        // is turned on again after the jump.
        glg.enabled = false;


        float moveDistance = 0.03f;
        int direction = -1;
        int numShakes = 2;
        for (int shake = 0; shake < numShakes; shake++)
        {
            // Steps 3 to 10 give eight moves with flips after steps 4 and 8: two left, four right,
            // two left. The net is zero, and the direction ends at -1 for the second shake.
            for (int step = 3; step < 11; step++)
            {
                Vector3 pos0 = btn.transform.position;
                pos0.x += moveDistance * direction;
                btn.transform.position = pos0;
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if (step % 4 == 0)
                    direction = direction * -1;
            }
        }

        yield return this.JumpButton(highestButtonWithStars);
        glg.enabled = true;
    }

    private IEnumerator JumpButton(Button btn)
    {
        float moveDistance = 0.03f;
        int direction = -1;
        int numJumps = 2;
        for (int jump = 0; jump < numJumps; jump++)
        {
            // Steps 1 to 4 raise the button by 0.03 each, and steps 5 to 8 lower it again, so it
            // returns to its start.
            for (int step = 1; step < 9; step++)
            {
                Vector3 pos0 = btn.transform.position;
                pos0.y -= moveDistance * direction;
                btn.transform.position = pos0;
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if (step % 4 == 0)
                    direction = direction * -1;
            }
        }
        this.keyboardInput.SelectButton(btn);
        btn.Select();
    }

    void Update()
    {
        Vector2 actualSize = levelSelectButtonsPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (this.gridPanelSize != actualSize)
        {
            this.gridPanelSize = actualSize;

            GridLayoutGroup glGroup = this.levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();
            // Example: for an 800 by 400 panel with 4 columns and spacing 10, X gives 720 / 4 - 10
            // = 170 and Y gives 360 / 2 - 10 = 170. The smaller value keeps the cells square.
            float setForX = (this.gridPanelSize.x * 0.9f) / glGroup.constraintCount - glGroup.spacing.x;
            // The level buttons, not childCount, which in the first frame still holds the destroyed ones.
            int numRows = this.levelButtons.Length / glGroup.constraintCount;
            float setForY = (this.gridPanelSize.y * 0.9f) / numRows - glGroup.spacing.y;
            float minForXandY = Mathf.Min(setForX, setForY);
            glGroup.cellSize = new Vector2(minForXandY, minForXandY);
        }
    }
}
