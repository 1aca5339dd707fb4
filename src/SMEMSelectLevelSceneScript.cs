/*
 * Builds the SMEM level-selection screen. Eight buttons are created from a prefab, and each shows
 * its level image or a padlock depending on the stored star value for the current game mode and
 * difficulty. The highest unlocked button gets keyboard focus. Clicking an unlocked level sets
 * SMEMDataSaver's level, clears its stars if the level is already full, and loads the training
 * scene; clicking a locked one shakes it and bounces the highest unlocked button. Update resizes
 * the grid cells whenever the panel size changes; SMEMDataSaver must already hold a current
 * parameter set when this scene wakes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SMEMSelectLevelSceneScript : MonoBehaviour
{
    [SerializeField]
    private Button levelSelectButtonPrefab;
    [SerializeField]
    private RectTransform levelSelectButtonsPanel;

    [SerializeField]
    private Sprite[] levelSprites;

    [SerializeField]
    private HeadappInputModule keyboardInput;
    [SerializeField]
    private Image moduleIconImage;

    /// <summary>
    /// Indexed by level 0–7.
    /// </summary>
    Button[] levelButtons = new Button[8];
    Image[] levelImages = new Image[8];
    GameObject[] padLocks = new GameObject[8];
    /// <summary>
    /// Ends as the last unlocked button in level order, or stays null when none is unlocked.
    /// </summary>
    Button highestButtonWithStars;
    /// <summary>
    /// Zero forces Update to compute the cell size on its first frame.
    /// </summary>
    Vector2 gridPanelSize = Vector2.zero;

    void Awake()
    {
        string basePath;
        // The icon depends on the game mode; every mode except gmStandard uses the CMEM icon.
        if (SMEMDataSaver.instance.current_SMEM_Param.GameMode == SMEM_GameMode.gmStandard)
            basePath = "SMEM_IconBW";
        else
            basePath = "CMEM_IconBW";

        moduleIconImage.sprite = HA_UI_Helpers.GetResourceSprite(basePath, "Sprites/Main/Elements/HeadAppModuleIconsBW");
        moduleIconImage.color = HABranding.mainColor;

        LoadButtons();
        InitializePadlocksAndLevelImages();

        // Going back from this scene returns to the SMEM startup scene.
        SceneFader.instance.ReplaceSceneToReturn("SMEMStartupScene");
    }

    void Start()
    {
        TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
    }

    private void LoadButtons()
    {
        //First, delete all placeholder buttons
        foreach (Transform child in levelSelectButtonsPanel)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < 8; i++)
        {
            Button newButton = Instantiate(levelSelectButtonPrefab);
            newButton.transform.SetParent(levelSelectButtonsPanel, false);
            newButton.onClick.RemoveAllListeners();
            // Copies the loop index so each listener captures its own level rather than the final
            // value of i.
            int buttonIdx = i;
            newButton.onClick.AddListener(() => OnLevelButtonClicked(buttonIdx));

            levelButtons[i] = newButton;
            // Labels are 1-based while levels are 0-based.
            newButton.GetComponentInChildren<Text>().text = (i + 1).ToString();
            Transform levelImagePanel = newButton.transform.Find("Level Image Panel");
            levelImages[i] = levelImagePanel.Find("Level Image").GetComponent<Image>();
            levelImages[i].sprite = levelSprites[i];

            TMPro.TextMeshProUGUI txt = newButton.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            txt.color = HABranding.mainColor;

            // The TextMeshPro child acts as the padlock; its active state is what marks a level
            // locked.
            padLocks[i] = txt.gameObject;
        }
        gridPanelSize = Vector2.zero;
    }

    void InitializePadlocksAndLevelImages()
    {
        var gameMode = SMEMDataSaver.instance.current_SMEM_Param.GameMode;
        var difficulty = SMEMDataSaver.instance.difficulty;

        for (int i = 0; i < 8; i++)
        {
            // A negative star value marks a locked level; the therapist option lifts negatives to
            // 0 so every level unlocks.
            int numLevelsPerDifficulty = SMEMDataSaver.instance.GetPuzzleLevelStars(gameMode, difficulty, i);
            if (UserDataSaver.instance.TherapistCanStartAllDifficulties)
            {
                numLevelsPerDifficulty = Mathf.Max(numLevelsPerDifficulty, 0);
            }

            padLocks[i].SetActive(numLevelsPerDifficulty < 0);
            levelImages[i].gameObject.SetActive(numLevelsPerDifficulty >= 0);

            if (numLevelsPerDifficulty >= 0)
            {
                highestButtonWithStars = levelButtons[i];

            }
        }
        keyboardInput.SelectButton(highestButtonWithStars);
    }

    private void OnLevelButtonClicked(int buttonIdx)
    {
        // Debug builds ignore the lock.
        if (padLocks[buttonIdx].activeInHierarchy && !Debug.isDebugBuild)
        {
            StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
        }
        else
        {
            SMEMDataSaver.instance.level = buttonIdx;
            // Replaying a completed level starts again from zero stars.
            if (SMEMDataSaver.instance.CurrentPuzzleLevelStars >= SMEMDataSaver.instance.current_SMEM_Param.StarsPerLevel)
            {
                SMEMDataSaver.instance.CurrentPuzzleLevelStars = 0;
            }
            SceneFader.instance.LoadScene("SMEMTrainingScene");
        }
    }

    IEnumerator ShakeButtonAndJumpButton(Button btn)
    {
        var glg = btn.transform.parent.gameObject.GetComponent<GridLayoutGroup>();
        // The grid would override manual position changes, so it is off until both animations
        // finish and re-enabling it restores the layout.
        glg.enabled = false;

        float moveDistance = 0.030f;
        int direction = -1;

        // Each shake moves 2 steps left, 4 right and 2 left (direction flips after steps 4 and 8),
        // so the button ends where it started.
        for (int numShakes = 2, shake = 0; shake < numShakes; shake++)
        {
            for (int step = 3; step < 11; step++)
            {
                var pos = btn.transform.position;
                pos.x += moveDistance * direction;
                btn.transform.position = pos;
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if (step % 4 == 0)
                    direction *= -1;
            }
        }
        // Points the user to the highest unlocked level.
        yield return JumpButton(highestButtonWithStars);

        glg.enabled = true;
        yield break;
    }

    IEnumerator JumpButton(Button btn)
    {
        float moveDistance = 0.030f;
        int direction = -1;

        // Each jump moves 4 steps up and 4 down, ending at the start position.
        for (int numJumps = 2, jump = 0; jump < numJumps; jump++)
        {
            for (int step = 1; step < 9; step++)
            {
                var pos = btn.transform.position;
                pos.y -= moveDistance * direction;
                btn.transform.position = pos;
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if (step % 4 == 0)
                    direction *= -1;
            }
        }
        // Moves both keyboard focus and UI selection to the bounced button.
        keyboardInput.SelectButton(btn);
        btn.Select();
    }

    void Update()
    {

        Vector2 panelBounds = levelSelectButtonsPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        if (gridPanelSize != panelBounds)
        {
            gridPanelSize = panelBounds;

            var glg = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();
            // Fits square cells into 90% of the panel, e.g. width 1000, height 600,
            // constraintCount 4, spacing 10: x gives 900/4-10 = 215, rows 8/4 = 2, y gives
            // 540/2-10 = 260, so cells are 215.
            float xFreeSpace = (gridPanelSize.x * 0.90f) / glg.constraintCount - glg.spacing.x;
            // The level buttons, not childCount: placeholders destroyed in Awake still count as
            // children in the first frame.
            int totalNumberChildren = levelButtons.Length;
            // Integer division: a partial last row is not counted.
            int numRows = totalNumberChildren / glg.constraintCount;
            float yFreeSpace = (gridPanelSize.y * 0.90f) / numRows - glg.spacing.y;

            float fixedSize = Mathf.Min(xFreeSpace, yFreeSpace);
            glg.cellSize = new Vector2(fixedSize, fixedSize);
        }
    }
}
