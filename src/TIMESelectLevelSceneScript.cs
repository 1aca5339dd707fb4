/*
 * Builds the level-selection screen for the time-training module and sends the chosen level on to
 * the training scene. Start sets the headline from the current difficulty, fills the button panel,
 * and sets the startup scene as the return target. LoadButtons creates one button per level of
 * that difficulty, and locks a button when its saved star count is -1. Each button's click handler
 * stores its index as the level before loading the training scene. Update resizes the grid cells
 * whenever the panel's size changes.
 */
using EvnoRio;
using UnityEngine;
using UnityEngine.UI;

public class TIMESelectLevelSceneScript : MonoBehaviour
{
    [SerializeField] private Button levelSelectButtonPrefab;
    [SerializeField] private RectTransform levelSelectButtonsPanel;
    [SerializeField] private HeadappInputModule keyboardInput;
    [SerializeField] private Text headlineText;

    /// <summary>
    /// Starts at zero, so the first frame with a real panel size always triggers the cell-size
    /// calculation in Update.
    /// </summary>
    private Vector2 lastButtonPanelSize = Vector2.zero;

    void Start()
    {
        TextParser.Instance.InitalizeScene("TIME", true, TextParser.TTSButtonKind.Visible);
        string level = null;
        // Maps the stored difficulty to a localisation key prefix; any value outside the three
        // cases leaves level null, so the lookup key becomes " Button Text".
        switch (TIMEDataSaver.instance.difficulty)
        {
            case (int)Consts.Difficulty.Easy:
                level = "Anticipation";
                break;
            case (int)Consts.Difficulty.Medium:
                level = "Clock";
                break;
            case (int)Consts.Difficulty.Difficult:
                level = "Calendar";
                break;
        }
        // Appends the difficulty's label as a second line under the headline text already set in
        // the scene.
        TextParser.Instance.SetTextToValue(headlineText, headlineText.text + "\n" + TextParser.Instance.GetValue("TIMEStartupScene", level + " Button Text"), false);
        LoadButtons();
        SceneFader.instance.ReplaceSceneToReturn("TIMEStartupScene");
    }

    private void LoadButtons()
    {
        // remove old
        foreach (RectTransform child in levelSelectButtonsPanel)
        {
            // Destroy is deferred until the end of the frame, so the old children still exist
            // while the new buttons are added below.
            Destroy(child.gameObject);
        }

        // create new ones
        int numAreaLevels = TIMEConst.NUM_LEVELS[TIMEDataSaver.instance.difficulty];
        // The level count comes from a per-difficulty table indexed by the same difficulty value
        // used in the switch below.
        for (int i = 0; i < numAreaLevels; i++)
        {

            // The sprite name is this prefix plus a per-level suffix, and the label key is the
            // name of the matching enum member for index i.
            string buttonImage = "TIME_Icons_";
            var areSelectTexts = string.Empty;
            switch (TIMEDataSaver.instance.difficulty)
            {
                case (int)Consts.Difficulty.Easy:
                    buttonImage += TIMEConst.ANTICIPATION_SPRITE_NAME_SUFFIX[i];
                    areSelectTexts = ((TIMEConst.TIME_ANTICIPATION_AREA_LEVELS)i).ToString();
                    break;
                case (int)Consts.Difficulty.Medium:
                    buttonImage += TIMEConst.CLOCK_SPRITE_NAME_SUFFIX[i];
                    areSelectTexts = ((TIMEConst.TIME_CLOCK_AREA_LEVELS)i).ToString();
                    break;

                case (int)Consts.Difficulty.Difficult:
                    buttonImage += TIMEConst.CALENDAR_SPRITE_NAME_SUFFIX[i];
                    areSelectTexts = ((TIMEConst.TIME_CALENDAR_AREA_LEVELS)i).ToString();
                    break;
            }

            Button butt = Instantiate(levelSelectButtonPrefab);
            butt.transform.SetParent(levelSelectButtonsPanel, false);

            butt.onClick.RemoveAllListeners();
            int buttonIdx = i;  // Local copy needed for the closure
            butt.onClick.AddListener(() => { OnLevelButtonClicked(buttonIdx); });
            
            // The label is localised using the enum member name as the key.
            butt.GetComponentInChildren<Text>().text = TextParser.Instance.GetValue(areSelectTexts);
            Image levelButtonImage = null;
            // Only the child image named "Level Button Image" is changed, so the button's own
            // background image keeps its look.
            foreach (Image img in butt.GetComponentsInChildren<Image>())
            {
                if (img.name == "Level Button Image")
                {
                    levelButtonImage = img;
                    break;
                }
            }

            int numOfStarForLastLevel = TIMEDataSaver.instance.GetPuzzleLevelStars(TIMEDataSaver.instance.difficulty, i);
            // When the therapist may start every difficulty, a locked value of -1 is raised to 0,
            // which unlocks the level.
            if (UserDataSaver.instance.TherapistCanStartAllDifficulties) numOfStarForLastLevel = Mathf.Max(numOfStarForLastLevel, 0);

            // A value of -1 marks a locked level: it shows a half-transparent padlock at 80% scale
            // and cannot be clicked.
            if (numOfStarForLastLevel == -1)    // locked
            {
                levelButtonImage.sprite = HA_UI_Helpers.GetResourceSprite("Padlock", "Sprites/Main/Elements/Buttons");
                levelButtonImage.color = new Color32(255, 255, 255, 127);
                levelButtonImage.gameObject.GetComponent<RectTransform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
                butt.interactable = false;
            }
            else
            {
                levelButtonImage.sprite = HA_UI_Helpers.GetResourceSprite(buttonImage, "Sprites/TIME/TIME_Icons");
                // SelectButton is called for every unlocked button in loop order.
                keyboardInput.SelectButton(butt);
            }

        }
    }

    private void OnLevelButtonClicked(int buttonIdx)
    {

        TIMEDataSaver.instance.level = buttonIdx;

        // if all stars are collected in the current level, restart at 0 stars
        if (TIMEDataSaver.instance.CurrentPuzzleLevelStars >= TIMEDataSaver.instance.current_TIME_Param.StarsPerLevel)
        {
            TIMEDataSaver.instance.CurrentPuzzleLevelStars = 0;
        }
        
        SceneFader.instance.LoadScene("TIMETrainingScene");
    }

    private void Update()
    {
        Vector2 buttonPanelSize = levelSelectButtonsPanel.rect.size;
        // This compares the whole rect size each frame, so a resolution or layout change
        // recalculates the cells once.
        if (lastButtonPanelSize != buttonPanelSize) // implement to recalculate button size when changed resolution
        {
            lastButtonPanelSize = buttonPanelSize;

            // get new size of buttons
            float rows = 3;
            float columns = 4;
            GridLayoutGroup glp = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();
            // The panel is split into a 4 by 3 grid after spacing is taken off. For example, an
            // 800 by 600 panel with spacing 10 gives cells (800 - 30) / 4 = 192.5 wide and (600 -
            // 20) / 3 ≈ 193.3 high.
            glp.cellSize = new Vector2((buttonPanelSize.x - (columns - 1) * glp.spacing.x) / columns, (buttonPanelSize.y - (rows - 1) * glp.spacing.y) / rows);
        }
    }
}
