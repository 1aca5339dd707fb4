/*
 * Builds the grid of 18 level buttons for the current difficulty and starts training at a chosen
 * level. Levels up to one past the highest finished one are open, the next one shows a continue
 * image, and the rest are padlocked unless the therapist may start all levels. Clicking an open
 * level stores it in ALERDataSaver and loads the training scene; a locked one shakes, then the
 * highest open button hops. Update keeps the cells square as the panel resizes.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using TMPro;

public class ALERSelectLevelSceneScript : MonoBehaviour
{
    [SerializeField] private Button levelSelectButtonPrefab;
    [SerializeField] private RectTransform levelSelectButtonsPanel;
    [SerializeField] private HeadappInputModule keyboardInput;
    [SerializeField] private Sprite checkedSprite;
    [SerializeField] private Sprite continueSprite;
    [SerializeField] private GameObject taskListPanel;

    private Button[]     levelButtons = new Button[18];
    private Image[]      levelImages  = new Image[18];
    private GameObject[] padLocks     = new GameObject[18];

    private Button highestButtonWithStars;

    private Vector2 panelSize = Vector2.zero;

    void Awake() {
        LoadButtons();
        SceneFader.instance.ReplaceSceneToReturn("ALERStartupScene");
    }

    void Start() {
        TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
    }

    void LoadButtons() {
        // Destroys any children already in the panel before building.
        foreach (Transform button in levelSelectButtonsPanel) {
            Destroy(button.gameObject);
        }

        for (int i = 0; i < 18; ++i) {
            levelButtons[i] = null;
            levelImages[i] = null;
            padLocks[i] = null;
        }

        // One past the highest finished level is the next to play: with 4 finished, buttons 0–4
        // show the check, 5 shows the continue image at 60% opacity and 6–17 show padlocks.
        int lastLevel = ALERDataSaver.instance.CurrentFinishedLevel + 1;

        if (UserDataSaver.instance.TherapistCanStartAllDifficulties) {
            lastLevel = 17;
        }

        for (int i = 0; i < 18; ++i) {
            Button b = Instantiate(levelSelectButtonPrefab);
            b.transform.SetParent(levelSelectButtonsPanel, false);
            HABranding.BrandSelectable(b);

            b.onClick.RemoveAllListeners();
            // Copied per iteration so each listener captures its own index.
            int buttonIdx = i;
            b.onClick.AddListener(() => OnLevelButtonClicked(buttonIdx));

            levelButtons[i] = b;
            b.GetComponentInChildren<Text>().text = (i + 1).ToString();

            levelImages[i] = b.transform.Find("Level Image").GetComponent<Image>();
            levelImages[i].gameObject.SetActive(lastLevel >= i);
            if (lastLevel == i) {
                levelImages[i].sprite = continueSprite;
                levelImages[i].color = new Color(1, 1, 1, 0.6f);
            } else {
                levelImages[i].sprite = checkedSprite;
            }

            TextMeshProUGUI padLockText = b.gameObject.GetComponentInChildren<TextMeshProUGUI>();
            padLockText.color = HABranding.mainColor;
            padLocks[i] = padLockText.gameObject;
            // The padlock's active state is what OnLevelButtonClicked tests to refuse a level.
            padLocks[i].SetActive(lastLevel < i);
        }

        highestButtonWithStars = levelButtons[lastLevel];

        keyboardInput.SelectButton(highestButtonWithStars);

        // Zero forces Update to recompute the cell size on the next frame.
        panelSize = Vector2.zero;
    }

    private void OnLevelButtonClicked(int buttonIdx)
    {
        if (padLocks[buttonIdx].gameObject.activeInHierarchy) {
            StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
        } else {
            ALERDataSaver.instance.level = buttonIdx;
            SceneFader.instance.LoadScene("ALERTrainingScene");
        }
    }

    private IEnumerator ShakeButtonAndJumpButton(Button btn) {
        GridLayoutGroup glg = btn.transform.parent.gameObject.GetComponent<GridLayoutGroup>();
        // Disabled so the layout does not snap the button back while it is moved by hand;
        // re-enabled after the jump.
        glg.enabled = false;

        float moveDistance = .03f;
        int direction = -1;

        int numShakes = 2;
        for (int shake = 0; shake < numShakes; ++shake) {
            // Steps 3–10 move 2 steps left, flip at 4, move 4 right, flip at 8, then move 2 left,
            // so each shake ends where it began; each step lasts two frames.
            for (int step = 3; step < 11; ++step) {
                Vector3 btnPos = btn.transform.position;
                btnPos.x += moveDistance * direction;
                btn.transform.position = btnPos;

                yield return null;
                yield return null;

                if (step % 4 == 0) {
                    direction *= -1;
                }
            }
        }

        yield return JumpButton(highestButtonWithStars);

        glg.enabled = true;
    }

    private IEnumerator JumpButton(Button btn) {
        float moveDistance = .03f;
        int direction = -1;

        int numJumps = 2;
        for (int jump = 0; jump < numJumps; ++jump) {
            // Steps 1–4 move up and steps 5–8 move back down, so the button returns to its place.
            for (int step = 1; step < 9; ++step) {

                Vector3 btnPos = btn.transform.position;
                btnPos.y -= moveDistance * direction;
                btn.transform.position = btnPos;

                yield return null;
                yield return null;

                if (step % 4 == 0) {
                    direction *= -1;
                }
            }
        }

        keyboardInput.SelectButton(btn);
        btn.Select();
    }

    public void OnTaskListButtonClicked() {
        taskListPanel.SetActive(!taskListPanel.activeInHierarchy);
    }

    public void OnTLCloseButtonClicked() {
        // stop button sound
        TextParser.Instance.Silence();

        taskListPanel.SetActive(false);
    }

    void Update() {

        Vector2 currentPanelSize = levelSelectButtonsPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        if (panelSize != currentPanelSize) {
            panelSize = currentPanelSize;

            GridLayoutGroup glg = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();
            int cols = glg.constraintCount;
            // Rows come from integer division of 18 by the column count, e.g. 6 columns give 3
            // rows.
            int rows = 18/cols;

            float xsize = panelSize.x/cols - glg.spacing.x;
            float ysize = panelSize.y/rows - glg.spacing.y;
            // Cells take the smaller fit so they stay square: a 600 by 300 panel with 6 columns, 3
            // rows and spacing 10 gives 90 by 90.
            float minsize = Mathf.Min(xsize,ysize);

            glg.cellSize = new Vector2(minsize, minsize);
        }
    }
}
