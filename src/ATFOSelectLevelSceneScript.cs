/*
 * Builds the level-select grid for the current difficulty from ATFODataSaver. It first removes old
 * buttons, then creates one button per level (half as many for visual training with a known
 * aphasia mode). A padlock or a level image is shown depending on the stored stars, and the last
 * unlocked button is selected. An unlocked click sets the level and loads the training scene. A
 * locked click, outside debug builds, shakes the button and bounces the highest unlocked one.
 * Update resizes the grid cells whenever the panel size changes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ATFOSelectLevelSceneScript : MonoBehaviour
{
    public Button levelSelectButtonPrefab;
    public RectTransform levelSelectButtonsPanel;
    public Sprite[] levelSprites;
    public HeadappInputModule keyboardInput;
    public Image moduleIconImage;


    /// <summary>
    /// Sized for the full level count; only the first numLevelPerDiff entries are filled.
    /// </summary>
    private Button[] levelButtons = new Button[ATFOConst.NUM_LEVELS_PER_DIFFICULTY];
    private Image[] levelImages = new Image[ATFOConst.NUM_LEVELS_PER_DIFFICULTY];
    private GameObject[] padLocks = new GameObject[ATFOConst.NUM_LEVELS_PER_DIFFICULTY];
    private Vector2 gridPanelSize = Vector2.zero;
    private int numLevelPerDiff;
    /// <summary>
    /// The last unlocked button in loop order; it stays unset when no level is unlocked.
    /// </summary>
    private Button highestButtonWithStars;

    void Awake()
    {
        moduleIconImage.color = HABranding.mainColor;

        LoadButtons();
        // Must follow LoadButtons, which sets numLevelPerDiff and fills the arrays this reads.
        InitializePadlocksAndLevelImages();
        //change reactivation of End Training- Button 
        SceneFader.instance.ReplaceSceneToReturn("ATFOStartupScene");
    }

    void Start()
    {
        TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
    }

    private void LoadButtons()
    {
        //every time we create new buttons so we dont save button clicks.
        {
            foreach (Transform child in levelSelectButtonsPanel)
            {
                Destroy(child.gameObject);
            }
            for (int i = 0; i < ATFOConst.NUM_LEVELS_PER_DIFFICULTY; i++)
            {
                levelButtons[i] = null;
                levelImages[i] = null;
                padLocks[i] = null;
            }

        }

        {
            //for Training with Visual focus: num levels = 4
            if (ATFODataSaver.instance.difficulty == 1
                 && (ATFODataSaver.instance.current_ATFO_Param.AphasiaMode != ATFO_AphasiaMode.amUnknown))
            {
                numLevelPerDiff = ATFOConst.NUM_LEVELS_PER_DIFFICULTY / 2;
            } else
            {
                numLevelPerDiff = ATFOConst.NUM_LEVELS_PER_DIFFICULTY;
            }
        }

        for (int buttonCounter = 0; buttonCounter < numLevelPerDiff; buttonCounter++)
        {
            Button button = Instantiate(levelSelectButtonPrefab);
            button.transform.SetParent(levelSelectButtonsPanel, false);
            button.onClick.RemoveAllListeners();
            // A copy per iteration, so each listener keeps its own index instead of sharing the
            // loop variable's final value.
            int buttonIdx = buttonCounter;
            button.onClick.AddListener(() =>
            {
                OnLevelButtonClicked(buttonIdx);
            });
            levelButtons[buttonCounter] = button;

            //Set shown numbers one based
            button.GetComponentInChildren<Text>().text = (buttonCounter + 1).ToString();

            // Separate levelimages from padlocks
            Transform innerTransform = button.transform.Find("Level Image Panel"); //contains padlock and levepimage
            levelImages[buttonCounter] = innerTransform.Find("Level Image").GetComponent<Image>();
            // Sprites cycle when there are fewer sprites than levels; with 3 sprites, button 4
            // gets sprite 1.
            levelImages[buttonCounter].sprite = levelSprites[buttonCounter % levelSprites.Length];

            //copy TT-Colors
            TextMeshProUGUI tempTMPGUI = button.gameObject.GetComponentInChildren<TextMeshProUGUI>();
            tempTMPGUI.color = HABranding.mainColor;
            // The first TextMeshProUGUI child acts as the padlock that is switched on for locked
            // levels.
            padLocks[buttonCounter] = tempTMPGUI.gameObject;

        }
        // Forces Update to recompute the cell size on the next frame.
        gridPanelSize = Vector2.zero;
    }


    private void InitializePadlocksAndLevelImages()
    {
        int actualDifficulty = ATFODataSaver.instance.difficulty;

        //activate Buttons until actualDifficulty
        for (int levelIndex = 0; levelIndex < numLevelPerDiff; levelIndex++)
        {
            int result = ATFODataSaver.instance.GetPuzzleLevelStars(actualDifficulty, levelIndex);
            //unlock every level if therapist is logged in
            if (UserDataSaver.instance.TherapistCanStartAllDifficulties)
            {
                // Clamping to zero unlocks levels that have never been reached.
                result = Mathf.Max(result, 0);
            }

            padLocks[levelIndex].SetActive(result < 0);
            levelImages[levelIndex].gameObject.SetActive(result >= 0);

            if (result >= 0)
            {
                highestButtonWithStars = levelButtons[levelIndex];
            }
        }
        keyboardInput.SelectButton(highestButtonWithStars);
    }


    void OnLevelButtonClicked(int buttonIdx)
    {
        // Debug builds may open locked levels.
        if ((padLocks[buttonIdx].activeInHierarchy) && (!Debug.isDebugBuild))
        {
            StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
        } else
        {
            ATFODataSaver.instance.level = buttonIdx;

            if( ATFODataSaver.instance.CurrentPuzzleLevelStars >= ATFODataSaver.instance.current_ATFO_Param.StarsPerLevel)
            {//only possible in case of level-jump (half level)
                ATFODataSaver.instance.CurrentPuzzleLevelStars = 0;
            }
            SceneFader.instance.LoadScene("ATFOTrainingScene");
        }
    }
    /// <summary>
    /// Each shake runs steps 3 to 10 at 0.03 per step, flipping direction after steps 4 and 8. That
    /// moves -0.06, then +0.12, then -0.06, so the button ends where it started.
    /// </summary>
    IEnumerator ShakeButtonAndJumpButton(Button btn)
    {
        GridLayoutGroup glg = btn.transform.parent.gameObject.GetComponent<GridLayoutGroup>();
        // The grid layout is switched off so the manual position changes are not overwritten, and
        // switched back on afterwards.
        glg.enabled = false;
        float moveDistance = 0.03f;
        int direction = -1;
        int numShakes = 2;
        int numRotates = 8;
        for (int shake = 0; shake < numShakes; shake++)
        {
            for (int step = 3; step < 11; step++)
            {
                var pos = btn.transform.position;
                pos.x += moveDistance * direction;
                btn.transform.position = pos;

                // Waits about one smoothed frame per step.
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if ((step % (numRotates / 2)) == 0)
                {
                    direction *= -1;
                }
            }
        }

        //after the shake the highest unlocked button jumps vertically
        yield return JumpButton(highestButtonWithStars);
        glg.enabled = true;
    }
    /// <summary>
    /// Steps 1 to 4 move up 0.03 each and steps 5 to 8 move back down. The direction flips after
    /// step 8, so the second jump starts upward again.
    /// </summary>
    IEnumerator JumpButton(Button btn)
    {
        float moveDistance = 0.03f;
        int direction = -1;
        int numJumps = 2;
        int numRotates = 8;
        for (int jump = 0; jump < numJumps; jump++)
        {
            for (int step = 1; step < 9; step++)
            {
                var pos = btn.transform.position;
                pos.y -= moveDistance * direction;
                btn.transform.position = pos;

                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if ((step % (numRotates / 2)) == 0)
                {
                    direction *= -1;
                }
            }
        }

        // The button is selected only after the motion ends.
        keyboardInput.SelectButton(btn);
        btn.Select();
    }

    private void Update()
    {
        var panelSize = levelSelectButtonsPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (gridPanelSize != panelSize)
        {
            gridPanelSize = panelSize;
            //regularly resize the Buttons during runtime
            GridLayoutGroup glg = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();
            // Column width is 90% of the panel width divided by the number of columns, minus the
            // horizontal spacing.
            float sizeHorizonal = gridPanelSize.x * 0.9f / glg.constraintCount - glg.spacing.x;
            // The buttons made, not childCount, which in the first frame still holds the destroyed ones.
            int rowsVertical = numLevelPerDiff / glg.constraintCount;
            float sizeVertical = gridPanelSize.y * 0.9f / rowsVertical;
            // The smaller of the two fits keeps the cells square while the grid fills both
            // directions.
            float squareSize = Mathf.Min(sizeHorizonal, sizeVertical);
            glg.cellSize = new Vector2(squareSize, squareSize);
        }
    }

}
