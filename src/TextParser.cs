/*
 * Persistent singleton that loads localized text pools per module and locale, writes their
 * translations into the scene's uGUI and TextMeshPro texts and button hover hints, and reads texts
 * aloud through the RTVoice Speaker. InitalizeScene is the per-scene entry point. It picks the
 * locale, fetches the global and module pools, fills every text object, and attaches a TTSButton
 * to each readable text once TTS has started. Clicks and AddTextToSpeakList queue SpeechContent
 * entries in speakList. The SpeakTextFromList coroutine started in Start drains that queue one
 * entry at a time, tracking the Speaker's start and complete events through speechIsRunning.
 * Lookups go scene marker, then global marker, then a "missing translation" placeholder, and
 * marker links can redirect them to another module's pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.IO;
using TMPro;
using Crosstales.RTVoice;
using Crosstales.RTVoice.Model;
using System.Text;
using ObdaRo;
using HAExtensionMethods;

/// <summary>
/// Only the first instance survives (see MakeSingleton), so all state below lives for the whole app
/// run, across scene loads.
/// </summary>
public class TextParser : MonoBehaviour
{
    /// <summary>
    /// Template that AddTransparentTTSButton instantiates as the stop button child of every newly
    /// added TTSButton.
    /// </summary>
    [SerializeField]
    Button stopSpeechButtonPrefab;

    [SerializeField]
    Material bgMatHeadApp;
    public Sprite headAppBgElements;
    public Sprite headAppBgButtonsH;
    public Sprite headAppBgButtonsL;
    public Sprite headAppBgInputRed;

    /// <summary>
    /// Applied to every uGUI Text and every non-"IconText" TextMeshPro text by
    /// AddTTSButtonToAllText, and only when that method actually adds buttons; a null field leaves
    /// fonts unchanged.
    /// </summary>
    public Font allTextsFont;
    public TMP_FontAsset allTMPsFont;
    public TMP_FontAsset iconTMPsFont;

    /// <summary>
    /// One cached voice list per entry of GlobalConst.AVAILABLE_LANGUAGES, indexed by the scene
    /// locale index and filled lazily by Voices; setting the array to null (DisableSpeech) makes
    /// IsTTSAvailable false everywhere.
    /// </summary>
    List<Voice>[] voices = null;
    public const string HEADAPP_MODULENAME = "HeadApp";
    /// <summary>
    /// Set by SpeakTextFromList once the Speaker became available or the wait for it ran out;
    /// AddTTSButtonToAllText waits for it.
    /// </summary>
    bool ttsIsInitialized;

    /// <summary>
    /// Scene names joined by ';'. InitalizeScene upper-cases both sides and uses IndexOf, so any
    /// active scene name found anywhere inside this string switches the locale to the patient's
    /// speech setting.
    /// </summary>
    private const string SCENES_WITH_PATSPEECH = "ModuleChoiceScene" +
        ";ThemeChoiceScene;StrategyScene;HighScoreScene" +
        ";SMEMStartupScene;SMEMSelectLevelScene;SMEMTrainingScene" +
        ";ATFOStartupScene;ATFOSelectLevelScene;ATFOTrainingScene" +
        ";VISEStartupScene;VISESelectLevelScene;VISETrainingScene" +
        ";ALERStartupScene;ALERSelectLevelScene;ALERTrainingScene" +
        ";APHAStartupScene;APHASelectLevelScene;APHATrainingScene" +
        ";EYEWStartupScene;QandAScene" +
        ";Environment00;Environment01;Environment02" +
        ";Environment03;Environment04;Environment05" +
        ";Environment06;Environment07;Environment08" +
        ";Environment09" +
        ";DAYLStartupScene;DAYLSelectLevelScene;DAYLTrainingScene" +
        ";MEMOStartupScene;MEMOStartTraining;MEMOSlideShow" +
        ";MEMOFindImageByTitle;MEMOFindTitleByImage;MEMOSortImages" +
        ";MEMOAskQuestions" +
        ";TIMEStartupScene;TIMESelectLevelScene;TIMETrainingScene;TIMETestScene" +
        ";VIMESelectLevelScene;VIMETrainingScene" +
        ";VIPLSelectLevelScene;VIPLTrainingScene" +
        ";VIATSelectLevelScene;VIATTrainingScene" +
        ";VISPSelectLevelScene;VISPTrainingScene" +
        ";VISASelectLevelScene;VISATrainingScene" +
        ";VISCSelectScreeningScene;VISCScreeningScene;ShowScreeningResultsScene" +
        "";

    /// <summary>
    /// Keys for HaPlayerPrefs. The voice index key gets the scene locale index appended, so each
    /// language remembers its own voice, while volume and rate are shared by all languages.
    /// </summary>
    const string PREF_VOICE_INDEX = "PREF_VOICE_INDEX";
    const string PREF_VOICE_VOLUME = "PREF_VOICE_VOLUME";
    const string PREF_VOICE_RATE = "PREF_VOICE_RATE";
    /// <summary>
    /// Key of the stored string that collects the scenenameComponentname of every text whose speech
    /// the user stopped.
    /// </summary>
    const string DONT_SPEAK_OBJECTS_LIST = "Dont_Speak_Objects_List";
    const int PAUSE_AT_NEWLINE = 0;
    /// <summary>
    /// Milliseconds of silence that SpeechContent gives an empty line with no explicit pause, so
    /// blank lines in a text become audible gaps.
    /// </summary>
    const int PAUSE_AT_EMPTYLINE = 500;
    /// <summary>
    /// Sentinel text queued after a button's lines; when SpeakTextFromList dequeues it, the stop
    /// button of the oldest entry in btnsCurrentlySpeaking is disabled instead of anything being
    /// spoken.
    /// </summary>
    const string REMOVE_LAST_SPOKEN_BUTTON = "REMOVE_LAST_SPOKEN_BUTTON";
    const string HeadAppLogoLargeFilename = "HeadAppLogoLarge.png";
    const string HeadAppIconSmallFilename = "HeadAppIconSmall.png";

    /// <summary>
    /// Copy of speakList taken each time a string is queued; the plus key restores it to replay the
    /// queued speech.
    /// </summary>
    List<SpeechContent> repeatSpeakList;
    List<SpeechContent> speakList = new List<SpeechContent>();
    /// <summary>
    /// Buttons whose text is queued, in queue order, so each REMOVE_LAST_SPOKEN_BUTTON sentinel
    /// belongs to the entry at index 0.
    /// </summary>
    List<TTSButton> btnsCurrentlySpeaking = new List<TTSButton>();
    /// <summary>
    /// True from Speaker.Speak or OnSpeakStart until OnSpeakComplete or Silence; SpeakTextFromList
    /// polls it to know when the current entry has finished.
    /// </summary>
    bool speechIsRunning;
    /// <summary>
    /// Callback of the entry currently being spoken; Silence clears it so an interrupted entry
    /// never runs its callback.
    /// </summary>
    UnityAction onSpeechEnds;
    /// <summary>
    /// Keeps DownloadSeasonalLogos to at most one run per app run.
    /// </summary>
    bool logoDownloadStarted;
    public bool usePlusToRepeat = true;

    /// <summary>
    /// Assigned by the first instance in MakeSingleton and null until that Awake has run.
    /// </summary>
    private static TextParser instance = null;

    public static TextParser Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Cache of every pool loaded so far, matched by moduleName and locale;
    /// RequestLanguageTextAssetFromServer removes a pool when the server sent a newer asset.
    /// </summary>
    List<TextPool> textPools = new List<TextPool>();
    /// <summary>
    /// Pool of the current scene's module; for HeadApp scenes it is the same object as
    /// GlobalTextPool.
    /// </summary>
    public TextPool SceneTextPool { get; private set; }

    public TextPool GlobalTextPool { get; private set; }

    /// <summary>
    /// Returns the cached pool for the module and locale, or builds and caches a new one, which
    /// also starts a server request for a newer text asset. Each distinct module and locale pair
    /// therefore triggers one request until the server replaces its pool.
    /// </summary>
    TextPool GetTextPool(string aModuleName, string aLocale)
    {
        if (textPools != null)
        {
            foreach (TextPool tp in textPools)
            {
                if (tp.moduleName == aModuleName && tp.locale == aLocale)
                {
                    return tp;
                }
            }
        }

        TextPool pool = LoadLanguageTextPool(aModuleName, aLocale);

        if (pool != null)
        {
            textPools.Add(pool);
        }

        return pool;
    }
    /// <summary>
    /// Index into GlobalConst.AVAILABLE_LANGUAGES; it stays -1 until the first InitalizeScene, and
    /// with -1 Voices returns null.
    /// </summary>
    int sceneLocaleIdx = -1;
    public int SceneLocaleIdx
    {
        get { return sceneLocaleIdx; }
        private set { sceneLocaleIdx = value; }
    }
    /// <summary>
    /// Empty string while no scene pool is set.
    /// </summary>
    public string SceneTextPoolLocale
    {
        get
        {
            if (SceneTextPool == null) { return ""; };
            return SceneTextPool.locale;
        }
    }

    /// <summary>
    /// -1 while no scene pool is set, otherwise the pool's TextAssetVersion, the number compared
    /// with the server's version.
    /// </summary>
    public int SceneTextPoolVersion
    {
        get
        {
            if (SceneTextPool == null) { return -1; }
            return SceneTextPool.TextAssetVersion;
        }
    }
    /// <summary>
    /// SceneTextPool is reset so lookups see no scene pool until InitalizeScene runs.
    /// </summary>
    void Awake()
    {
        MakeSingleton();
        SceneTextPool = null;
    }
    /// <summary>
    /// A later TextParser, such as one placed in a scene that is loaded again, destroys its own
    /// GameObject, so the first instance keeps its caches and speech queue across scene loads.
    /// </summary>
    void MakeSingleton()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Allocates the per-language voice cache with every slot null, so the Speaker is asked for
    /// voices only when first needed, and starts the speech coroutine that runs for the rest of the
    /// app.
    /// </summary>
    void Start()
    {
        Debug.Log("Textparser.Start, initializing voices");
        voices = new List<Voice>[GlobalConst.AVAILABLE_LANGUAGES.Length];
        for (int i = 0; i < GlobalConst.AVAILABLE_LANGUAGES.Length; i++)
        {
            voices[i] = null;
        }

        StartCoroutine(SpeakTextFromList());
    }
    /// <summary>
    /// Unsubscribes the Speaker events under the same availability check SpeakTextFromList used
    /// when subscribing.
    /// </summary>
    void OnDestroy()
    {
        if (IsTTSAvailable)
        {
            Speaker.OnSpeakStart -= speakStartMethod;
            Speaker.OnSpeakComplete -= speakCompleteMethod;
        }
    }
    /// <summary>
    /// Turns off all speech: with voices null, Voices returns null, IsTTSAvailable is false,
    /// Silence does nothing and no text gets queued.
    /// </summary>
    public void DisableSpeech()
    {
        voices = null;
    }

    /// <summary>
    /// True only when the scene locale's voice list has at least one voice; a null list counts as
    /// -1 voices.
    /// </summary>
    public bool IsTTSAvailable
    {
        get
        {
            int voicesCount = -1;
            if (Voices != null)
            {
                voicesCount = Voices.Count;
            }
            return voicesCount > 0;
        }
    }


    public bool TTSisInitialized
    {
        get
        {
            return ttsIsInitialized;
        }
    }

    /// <summary>
    /// Each scene calls this after it loads, and the order of steps matters. The locale comes first
    /// because pools, voices and the voice preference key depend on sceneLocaleIdx. Silence then
    /// stops speech left over from the previous scene. When TTS is already initialized,
    /// AddTTSButtonToAllText never yields and finishes inside StartCoroutine, so its buttons start
    /// with the untranslated text, which the fill below overwrites through SetTextToValue.
    /// </summary>
    public void InitalizeScene(string moduleName = HEADAPP_MODULENAME, bool usePlusKeyToRepeat = true, TTSButtonKind sceneWantsTTS = TTSButtonKind.Visible)
    {
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.ScriptOnly);
        Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.ScriptOnly);
        Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.ScriptOnly);
        string sceneName = SceneManager.GetActiveScene().name;
        Debug.Log("Textparser.InitalizeScene starts " + sceneName);
        HABranding.BrandScene();

        // Default locale: the system language mapped to the nearest available language.
        sceneLocaleIdx = GlobalConst.GetNearestLanguageID(GlobalConst.GetSystemUnityLocale());

        /// AccountsScene makes no sense to have a different language taken from a patiant
        if (UserDataSaver.instance != null
            && UserDataSaver.instance.choosenUser != null
            && UserDataSaver.instance.choosenUser.patient != null
            && SCENES_WITH_PATSPEECH.ToUpper().IndexOf(sceneName.ToUpper()) > -1)
        {
            // Applied only when a user with a patient is chosen and the scene name is found in
            // SCENES_WITH_PATSPEECH.
            sceneLocaleIdx = GlobalConst.GetNearestLanguageID(UserDataSaver.instance.choosenUser.patient.speech);
        }

        usePlusToRepeat = usePlusKeyToRepeat;
        Silence();
        StartCoroutine(AddTTSButtonToAllText(sceneWantsTTS));

        // The global pool always comes from the HeadApp module in the scene locale.
        GlobalTextPool = GetTextPool(HEADAPP_MODULENAME, GlobalConst.AVAILABLE_LANGUAGES[SceneLocaleIdx]);

        if (moduleName == HEADAPP_MODULENAME)
        {
            /// GlobalTextPool == SceneTextpool is a davanced on-puppose flag: 
            /// a "HeadApp" scene    SceneTextPool := GlobalTextPool.
            SceneTextPool = GlobalTextPool;
        }
        else
        {
            SceneTextPool = GetTextPool(moduleName, GlobalConst.AVAILABLE_LANGUAGES[SceneLocaleIdx]);
        }

        /// GLOBAL_SCENE_NAME only contains translations for GlobalTextPool, 
        /// never for scene specific modules like "ATFO", "EYEW", "APHA"
        FillAllTextobjectsInScene(GlobalTextPool, GLOBAL_SCENE_NAME);
        // Runs after the global fill, so a text object matched by both a global and a scene marker
        // ends up with the scene value.
        FillAllTextobjectsInScene(SceneTextPool, sceneName);
        // The download is asynchronous, so logos fetched now are applied by SetSeasonalLogo only
        // on a later scene; the call below uses whatever files were saved before.
        if (GlobalConst.IsInternetAvailable)
        {
            DownloadSeasonalLogos();
        }
        SetSeasonalLogo();
    }

    /// <summary>
    /// Writes translations into every Text and TextMeshProUGUI, including inactive ones found by
    /// FindObjectsOfTypeAll, whose GameObject name (or one of its marker-name variants) is a marker
    /// of the given scene, then adds hover hints to buttons. Returns early when the pool or the
    /// scene is missing.
    /// </summary>
    private void FillAllTextobjectsInScene(TextPool aTextPool, string sceneName)
    {
        if (aTextPool == null)
        {
            return;
        }

        TextScene sc = aTextPool.GetScene(sceneName);

        if (sc == null)
        {
            return;
        }
        Text[] texts = HAExtensions.FindObjectsOfTypeAll<Text>();

        foreach (Text t in texts)
        {
            // The first name variant that the scene defines wins; the break keeps later variants
            // from overwriting it.
            foreach (string markerName in HAExtensions.GetTextMarkerVariants(t.gameObject.name, true))
            {
                if (sc.GetMarker(markerName) != null)
                {
                    SetTextToMarker(t, markerName, sceneName);
                    break;
                }
            }
        }
        TextMeshProUGUI[] TMProTexts = HAExtensions.FindObjectsOfTypeAll<TextMeshProUGUI>();

        foreach (TextMeshProUGUI t in TMProTexts)
        {
            foreach (string markerName in HAExtensions.GetTextMarkerVariants(t.gameObject.name, true))
            {
                if (sc.GetMarker(markerName) != null)
                {
                    SetTextToMarker(t, markerName, sceneName);
                    break;
                }
            }
        }

        // A hint comes from a marker named "<button name> Hint". Its first variant is split at ';'
        // into the hint text and an optional position string, so "Close the app;top" gives
        // hoverText "Close the app" and position "top".
        Button[] btns = HAExtensions.FindObjectsOfTypeAll<Button>();
        foreach (Button btn in btns)
        {
            // TTSButtons are skipped because they sit on text objects, and buttons tagged
            // "FramelessButton" get no hint.
            if (btn is TTSButton)
            {
                continue;
            }

            string ApplicationQuite = "Application Quit Button";
            if (btn.tag == "FramelessButton")
            {
                continue;
            }
            string hintMarkername = btn.name + " Hint";

            List<string> hintList = null;
            // The quit button's hint lives in the global scene; every other button reads the
            // active scene only. GetValuesIntern adds no fallback or placeholder, so a missing
            // hint just adds nothing.
            if (btn.name == ApplicationQuite)
            {
                hintList = GetValuesIntern(GLOBAL_SCENE_NAME, hintMarkername);
            }
            else
            {
                hintList = GetValuesIntern(SceneManager.GetActiveScene().name, hintMarkername);
            }

            if (hintList != null)
            {
                string[] splittedHint = hintList[0].Split(Convert.ToChar(";"));
                if (splittedHint.Length > 0)
                {
                    // Reuses an existing ButtonHoverText so initializing a scene again does not
                    // stack components.
                    ButtonHoverText bht = btn.gameObject.GetComponent<ButtonHoverText>();
                    if (bht == null)
                    {
                        bht = btn.gameObject.AddComponent<ButtonHoverText>();
                    }

                    bht.hoverText = splittedHint[0];

                    if (splittedHint.Length > 1)
                    {
                        bht.SetHintTextPos(splittedHint[1]);
                    }
                }
            }
        }
    }

    /// SceneTextPool contains "if 'string' == null then searched in GlobalTextPool"
    public void SetTextToMarker(Text text, string markerName, string sceneName = null)
    {
        // Picks one variant at random when a marker has several; with three variants
        // Random.Range(0, 3) yields 0, 1 or 2. A missing marker gives the placeholder from
        // GetValues, so the text then shows that message rather than staying unchanged.
        if (text == null) { return; }

        if (sceneName == null)
        {
            sceneName = SceneManager.GetActiveScene().name;
        }
        List<string> translatedValues = GetValues(sceneName, markerName);
        if (translatedValues != null && translatedValues.Count > 0)
        {
            string value = translatedValues[UnityEngine.Random.Range(0, translatedValues.Count)];

            SetTextToValue(text, value);
        }
    }
    /// <summary>
    /// TextMeshPro counterpart of the method above, with the same lookup and random pick.
    /// </summary>
    public void SetTextToMarker(TextMeshProUGUI text, string markerName, string sceneName = null)
    {
        if (text == null) { return; }

        if (sceneName == null)
        {
            sceneName = SceneManager.GetActiveScene().name;
        }
        List<string> translatedValues = GetValues(sceneName, markerName);
        if (translatedValues != null && translatedValues.Count > 0)
        {
            string value = translatedValues[UnityEngine.Random.Range(0, translatedValues.Count)];
            SetTextToValue(text, value);
        }
    }

    /// <summary>
    /// Splits the stored value into the screen part (TextMarker.GetScreen) and the spoken part
    /// (TextMarker.GetSpeech). An empty value clears both the shown text and the TTSButton text.
    /// Otherwise each part is written only when non-empty, so a value that yields no screen text
    /// keeps the previous display.
    /// </summary>
    public void SetTextToValue(Text text, string value, bool removeNewLineFromSpokenText = false)
    {
        if (string.IsNullOrEmpty(value))
        {
            TTSButton ttsbtn = text.gameObject.GetComponentInChildren<TTSButton>();
            if (ttsbtn != null)
            {
                ttsbtn.textToSpeak = "";
            }
            text.text = value;
            return;
        }
        string scrText = GetScreenText(value);
        if (!string.IsNullOrEmpty(scrText))
        {
            text.text = scrText;
        }

        // Rich text is recomputed from the text now shown.
        DetectRichText(text);
        SetTTSButtonText(text.gameObject, value, removeNewLineFromSpokenText);
    }

    /// <summary>
    /// TextMeshPro counterpart of the method above, with the same empty-value and partial-write
    /// rules.
    /// </summary>
    public void SetTextToValue(TextMeshProUGUI text, string value, bool removeNewLineFromSpokenText = false)
    {
        if (string.IsNullOrEmpty(value))
        {
            TTSButton ttsbtn = text.gameObject.GetComponentInChildren<TTSButton>();
            if (ttsbtn != null)
            {
                ttsbtn.textToSpeak = "";
            }
            text.text = value;
            return;
        }
        string scrText = GetScreenText(value);
        if (!string.IsNullOrEmpty(scrText))
        {
            text.text = scrText;
        }

        DetectRichText(text);
        SetTTSButtonText(text.gameObject, value, removeNewLineFromSpokenText);
    }

    /// <summary>
    /// The TTSButton may sit on the text object itself or on one of its children.
    /// </summary>
    private void SetTTSButtonText(GameObject textGO, string value, bool removeNewLineFromSpokenText)
    {
        string spkText = GetSpeakText(value, removeNewLineFromSpokenText);
        if (!string.IsNullOrEmpty(spkText))
        {
            TTSButton ttsbtn = textGO.GetComponentInChildren<TTSButton>();
            if (ttsbtn != null)
            {
                ttsbtn.textToSpeak = spkText;
            }
        }
    }
    /// <summary>
    /// Only a TTSButton on the text's own GameObject is removed; one on a child stays.
    /// </summary>
    public void RemoveTTSButton(Text aText)
    {
        TTSButton aButton = aText.gameObject.GetComponent<TTSButton>();
        if (aButton != null)
        {
            Destroy(aButton);
        }
    }
    /// <summary>
    /// Rich text is switched on only when a closing tag "&lt;/" starts after index 3.
    /// "&lt;b&gt;Hi&lt;/b&gt;" has it at index 5, which turns rich text on; plain text, or text
    /// beginning with "&lt;/", turns it off.
    /// </summary>
    void DetectRichText(Text text)
    {
        if (text != null)
        {
            text.supportRichText = !string.IsNullOrEmpty(text.text) && text.text.IndexOf("</") > 3;
        }
    }

    void DetectRichText(TextMeshProUGUI text)
    {
        if (text != null)
        {
            text.richText = !string.IsNullOrEmpty(text.text) && text.text.IndexOf("</") > 3;
        }
    }

    /// <summary>
    /// Coroutine that machine-translates every variant of every marker in the pool from "en" to
    /// "es" through Translate.Process, one request at a time, skipping variants that start with
    /// '@'. It then writes ExportToString to saveFileName. Variants of the "UnknownEmail" marker
    /// also pass through correctTranslated.
    /// </summary>
    IEnumerator TranslatePool(TextPool aPool, string saveFileName)
    {
        for (int sc = 0; sc < aPool.scenes.Count; sc++)
        {
            TextScene scene = aPool.scenes[sc];
            Debug.Log("translating scene " + scene.sceneName);
            DateTime sceneStartTime = System.DateTime.Now;
            for (int ma = 0; ma < scene.markers.Count; ma++)
            {
                TextMarker marker = scene.markers[ma];
                for (int va = 0; va < marker.variants.Count; va++)
                {
                    string t = marker.variants[va];
                    if (t.IndexOf('@') != 0)
                        yield return StartCoroutine
                           (Translate.Process("en"/*FromLanguage*/, "es"/*ToLanguage*/, t, delegate (string s)
                           {
                               if (marker.markerName == "UnknownEmail")
                               {
                                   s = correctTranslated(s);
                               }
                               marker.variants[va] = s;
                           }
                         ));
                } // for variant
            } // for marker
            Debug.Log(string.Format("scene {0} translated, duration {1}sec.",
                                    scene.sceneName,
                                    Mathf.RoundToInt((float)System.DateTime.Now.Subtract(sceneStartTime).TotalSeconds)));
        }

        StreamWriter sw = File.CreateText(saveFileName);
        sw.Write(aPool.ExportToString());
        sw.Close();
    }

    /// <summary>
    /// Pairs of (search, replacement) applied in order by correctTranslated to repair markup
    /// spacing after translation. For example, "&lt;b&gt; Hello &lt;/ b&gt;" becomes
    /// "&lt;b&gt;Hello&lt;/b&gt;" through the first, second and third pairs.
    /// </summary>
    string[] CORRECTIONS = new string[]
    {
       "> ", ">",
       " <", "<",
       "</ b>", "</b>",
       "US $", "US$",
       "<size = ", "<size=",
       "</ size>", "</size>",
       "<color = ", "<color=",
       "</ color>", "</color>",
       "</ Color>", "</color>",
       " [\n]]", "[[\n]]",
       "{{}}", "{{ }}",
    };
    /// <summary>
    /// Length / 2 counts pairs with integer division, so the array needs an even length; an
    /// unpaired last entry would never be applied.
    /// </summary>
    string correctTranslated(string s)
    {
        for (int i = 0; i < CORRECTIONS.Length / 2; i++)
        {
            s = s.Replace(CORRECTIONS[i * 2], CORRECTIONS[i * 2 + 1]);
        }
        return s;
    }
    /// <summary>
    /// The pool is returned at once, while the server request runs in the background and does not
    /// alter this pool object.
    /// </summary>
    TextPool LoadLanguageTextPool(string aModuleName, string aLocale)
    {
        TextPool temp = new TextPool(aModuleName, aLocale);
        if (temp != null)
        {
            StartCoroutine(RequestLanguageTextAssetFromServer(temp));
            return temp;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Request body passed to JSON.wwwJSONRequestTxtResponse for the getI18n endpoint.
    /// </summary>
    class LanguageTextAssetRequestHelper
    {
        public int ClientAssetVersion;
        public string Product;
        public string clientVer;
        public string Lang;
    }
    /// <summary>
    /// Sends the local asset version, module, locale and client version to the user data server.
    /// When the returned asset reports a higher version, for example server 14 against local 12, it
    /// is written through TextPool.WritePoolContentToFile and the pool is dropped from textPools.
    /// The next GetTextPool for that pair then builds a fresh pool. SceneTextPool and
    /// GlobalTextPool keep the old object until the next InitalizeScene. An equal or lower server
    /// version is only logged.
    /// </summary>
    IEnumerator RequestLanguageTextAssetFromServer(TextPool tp)
    {
        int currentTextAssetVersion = tp.TextAssetVersion;
        Debug.Log(string.Format(
            "Text asset requested from server; module: {0}; locale: {1}; local asset version: {2}",
            tp.moduleName, tp.locale, currentTextAssetVersion));
        LanguageTextAssetRequestHelper jdat = new LanguageTextAssetRequestHelper()
        {
            clientVer = ClientVer.v,
            ClientAssetVersion = currentTextAssetVersion,
            Product = tp.moduleName,
            Lang = tp.locale
        };
        yield return JSON.wwwJSONRequestTxtResponse(APIServerAddrs.UserDataServer() + "api/getI18n", jdat,
             (string returnedAsset) =>
             {
                 int serversAssetVersion = TextPool.GetTextAssetVersion(returnedAsset);
                 if (serversAssetVersion > tp.TextAssetVersion)
                 {
                     Debug.Log(string.Format(
                         "Text asset arrived from server; module: {0}; locale: {1}; server asset version: {2}",
                         tp.moduleName, tp.locale, serversAssetVersion));
                     try
                     {
                         TextPool.WritePoolContentToFile(tp.moduleName, tp.locale, returnedAsset);
                     }
                     catch (System.Exception e)
                     {
                         // A write failure is only logged, and the pool is still evicted below.
                         Debug.LogError("can't write, file open by another process: " + e.Message);
                     }
                     textPools.Remove(tp);
                 }
                 else
                 {
                     Debug.Log(string.Format(
                         "No newer textasset on server; server asset version was: {0}", serversAssetVersion));
                 }
             },
             null);
        yield break;
    }

    /// <summary>
    /// Checks only SceneTextPool, with no global-scene fallback; a null or empty scene name means
    /// the active scene.
    /// </summary>
    public bool MarkerExists(string aMarkerName, string aSceneName = null)
    {
        if (SceneTextPool == null || string.IsNullOrEmpty(aMarkerName))
        {
            return false;
        }
        if (string.IsNullOrEmpty(aSceneName))
        {
            aSceneName = SceneManager.GetActiveScene().name;
        }
        return SceneTextPool.GetMarker(aSceneName, aMarkerName) != null;
    }

    /// <summary>
    /// variety selects a fixed variant when it is a valid index; -1 or an out-of-range index picks
    /// randomly, so variety 5 with 3 variants returns a random one of the three. Since GetValues
    /// substitutes a placeholder for a missing marker, null comes back only for a marker with no
    /// variants.
    /// </summary>
    public string GetValue(string sceneName, string markerName, int variety = -1)
    {
        List<string> temp = GetValues(sceneName, markerName);
        if (temp == null || temp.Count == 0) { return null; }

        if (variety > -1 && variety < temp.Count)
        {
            return temp[variety];
        }
        return temp[UnityEngine.Random.Range(0, temp.Count)];
    }

    /// <summary>
    /// Like GetValue, but reads the named module's pool in the scene locale, loading and caching
    /// that pool on first use.
    /// </summary>
    public string GetValueModule(string sceneName, string markerName, string moduleName, int variety = -1)
    {
        List<string> temp = GetValuesModule(sceneName, markerName, moduleName);
        if (temp == null || temp.Count == 0) { return null; }

        if (variety > -1 && variety < temp.Count)
        {
            return temp[variety];
        }
        return temp[UnityEngine.Random.Range(0, temp.Count)];
    }

    /// <summary>
    /// Reads a global-scene marker from the HeadApp module's pool.
    /// </summary>
    public string GetValueModuleGlobal(string markerName, int variety = -1)
    {
        return GetValueModule(GLOBAL_SCENE_NAME, markerName, HEADAPP_MODULENAME, variety);
    }

    /// <summary>
    /// Lookup order: the given scene, then the global scene, then a one-item list holding the
    /// MISSING_TRANSLATION_FORMAT message, which is also logged. The result is never null. When a
    /// marker is found, the result is that marker's own variants list, so callers that modify it
    /// change the pool.
    /// </summary>
    public List<string> GetValues(string sceneName, string markerName)
    {
        List<string> ret = GetValuesIntern(sceneName, markerName);
        if (ret != null)
        {
            return ret;
        }

        ret = GetValuesIntern(GLOBAL_SCENE_NAME, markerName);
        if (ret == null)
        {
            ret = new List<string>();
            string msg = string.Format(MISSING_TRANSLATION_FORMAT, sceneName, markerName);
            ret.Add(msg);
            Debug.Log(msg);
        }
        return ret;
    }

    /// <summary>
    /// Same chain as GetValues, but the global-scene step also reads the named module's pool rather
    /// than GlobalTextPool.
    /// </summary>
    public List<string> GetValuesModule(string sceneName, string markerName, string moduleName)
    {
        List<string> ret = GetValuesInternModule(sceneName, markerName, moduleName);
        if (ret != null)
        {
            return ret;
        }

        ret = GetValuesInternModule(GLOBAL_SCENE_NAME, markerName, moduleName);
        if (ret == null)
        {
            ret = new List<string>();
            string msg = string.Format(MISSING_TRANSLATION_FORMAT, sceneName, markerName);
            ret.Add(msg);
            Debug.Log(msg);
        }
        return ret;
    }

    /// <summary>
    /// True for null, empty, or any string that begins with "missing translation", which covers the
    /// placeholders made by GetValues and GetValuesModule.
    /// </summary>
    public bool IsMissingTranslation(string s)
    {
        return string.IsNullOrEmpty(s) || s.IndexOf(MISSING_TRANSLATION) == 0;
    }
    /// <summary>
    /// Resolves a marker without any fallback. The global scene name reads GlobalTextPool. Any
    /// other scene goes through SceneTextPool.CheckForMarkerLink: when it names a module, the
    /// lookup continues in that module's pool via GetValuesInternModule; otherwise the scene and
    /// marker it returns are read from SceneTextPool.
    /// </summary>
    List<string> GetValuesIntern(string sceneName, string markerName)
    {
        if (string.IsNullOrEmpty(sceneName) || string.IsNullOrEmpty(markerName))
        {
            return null;
        }

        // Translations of GlobalTextPool are by TranslationsWebAPI loaded from the globale module, where fallback 
        // from one locale to another is applied. Therefore, we don't need to take care about fallback translation.
        TextMarker tm = null;
        if (sceneName == GLOBAL_SCENE_NAME)
        {
            if (GlobalTextPool == null) { return null; }
            tm = GlobalTextPool.GetMarker(sceneName, markerName);
        }
        else
        {
            if (SceneTextPool == null) { return null; }
            string moduleName; string tmpSceneName; string markerNameLink;

            SceneTextPool.CheckForMarkerLink(sceneName, markerName, out moduleName, out tmpSceneName, out markerNameLink);
            if (moduleName != null)
            {
                return GetValuesInternModule(tmpSceneName, markerNameLink, moduleName);
            }
            tm = SceneTextPool.GetMarker(tmpSceneName, markerNameLink);
        }
        if (tm != null)
        {
            return tm.variants;
        }

        return null;
    }

    /// <summary>
    /// Fetches the module's pool for the scene locale, loading and caching it on first use. It
    /// requires SceneTextPool to be set, that is, a scene to be initialized, even though it reads a
    /// different pool.
    /// </summary>
    List<string> GetValuesInternModule(string sceneName, string markerName, string moduleName)
    {
        if (string.IsNullOrEmpty(sceneName) || string.IsNullOrEmpty(markerName) || SceneTextPool == null) { return null; }
        TextPool tp = GetTextPool(moduleName, GlobalConst.AVAILABLE_LANGUAGES[SceneLocaleIdx]);
        if (tp != null)
        {
            TextMarker tmpTm = tp.GetMarker(sceneName, markerName);
            if (tmpTm != null)
            {
                return tmpTm.variants;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the chosen variant split at separator with empty pieces dropped, so "red;;blue;"
    /// gives ["red", "blue"]. It returns null only when GetValue returned null or an empty string.
    /// </summary>
    public string[] GetValueArraySplit(string sceneName, string markerName, char separator = ';', int variety = -1)
    {
        string temp = GetValue(sceneName, markerName, variety);

        if (string.IsNullOrEmpty(temp))
        {
            return null;
        }
        return temp.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Module counterpart of GetValueArraySplit, with the same splitting and null rules.
    /// </summary>
    public string[] GetValueArraySplitModule(string sceneName, string markerName, string moduleName, char separator = ';', int variety = -1)
    {
        string temp = GetValueModule(sceneName, markerName, moduleName, variety);

        if (string.IsNullOrEmpty(temp))
        {
            return null;
        }
        return temp.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// List form of GetValueArraySplit, null in the same cases.
    /// </summary>
    public List<string> GetValueListSplit(string sceneName, string markerName, char separator = ';', int variety = -1)
    {
        string[] temp = GetValueArraySplit(sceneName, markerName, separator, variety);
        if (temp == null)
        {
            return null;
        }
        return new List<string>(temp);
    }
    public List<string> GetValueListSplitModule(string sceneName, string markerName, string moduleName, char separator = ';', int variety = -1)
    {
        string[] temp = GetValueArraySplitModule(sceneName, markerName, moduleName, separator, variety);
        if (temp == null)
        {
            return null;
        }
        return new List<string>(temp);
    }
    /// <summary>
    /// These overloads use the active scene's name as the scene.
    /// </summary>
    public string GetValue(string markerName, int variety = -1)
    {
        return GetValue(SceneManager.GetActiveScene().name, markerName, variety);
    }

    public List<string> GetValues(string markerName)
    {
        return GetValues(SceneManager.GetActiveScene().name, markerName);
    }

    public string[] GetValueArraySplit(string markerName, char separator = ';', int variety = -1)
    {
        return GetValueArraySplit(SceneManager.GetActiveScene().name, markerName, separator, variety);
    }

    public List<string> GetValueListSplit(string markerName, char separator = ';', int variety = -1)
    {
        return GetValueListSplit(SceneManager.GetActiveScene().name, markerName, separator, variety);
    }

    /// <summary>
    /// Stored per locale: with sceneLocaleIdx 2 the key is "PREF_VOICE_INDEX2". The default 0 is
    /// the first entry of Voices. SpeakTextFromList speaks nothing while this index is not below
    /// Voices.Count.
    /// </summary>
    public int CurrentVoiceIndex
    {
        get
        {
            return HaPlayerPrefs.GetInt(PREF_VOICE_INDEX + sceneLocaleIdx.ToString(), 0);
        }
        set
        {
            HaPlayerPrefs.SetInt(PREF_VOICE_INDEX + sceneLocaleIdx.ToString(), value);
        }
    }

    /// <summary>
    /// The setter clamps to 0..1, so 1.4 is stored as 1, and applies the value to the AudioSource
    /// at once; SpeakTextFromList also reapplies it before each utterance.
    /// </summary>
    public float CurrentVoiceVolume
    {
        get
        {
            return HaPlayerPrefs.GetFloat(PREF_VOICE_VOLUME, 1);
        }
        set
        {
            float val = Mathf.Clamp01(value);
            HaPlayerPrefs.SetFloat(PREF_VOICE_VOLUME, val);
            _AudioSource.volume = val;
        }
    }

    /// <summary>
    /// Passed to Speaker.Speak as the speech rate and stored without clamping.
    /// </summary>
    public float CurrentVoiceRate
    {
        get
        {
            return HaPlayerPrefs.GetFloat(PREF_VOICE_RATE, 1.0f);
        }
        set
        {
            HaPlayerPrefs.SetFloat(PREF_VOICE_RATE, value);
        }
    }

    /// <summary>
    /// AudioSource on this GameObject, fetched lazily and shared by speech and
    /// PlaySoundFromResource.
    /// </summary>
    AudioSource audioSource;
    AudioSource _AudioSource
    {
        get
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            return audioSource;
        }
    }



    /// <summary>
    /// Returns the scene locale's cached voices, asking Speaker.VoicesForCulture on first use once
    /// the Speaker is available. Returns null when speech is disabled, the locale index is out of
    /// range (such as -1 before InitalizeScene), or the Speaker throws. A slot stays null, and is
    /// asked again later, while the Speaker is not yet available.
    /// </summary>
    public List<Voice> Voices
    {
        get
        {
            if (voices == null || voices.IsInBounds(sceneLocaleIdx) == false)
            {
                Debug.Log("voiceindex out of bounds, index=" + sceneLocaleIdx.ToString());
                return null;
            }

            try
            {
                if (voices[sceneLocaleIdx] == null && Crosstales.RTVoice.Speaker.isTTSAvailable)
                {
                    voices[sceneLocaleIdx] = Speaker.VoicesForCulture(GlobalConst.AVAILABLE_LANGUAGES[sceneLocaleIdx], true);
                }

                return voices[sceneLocaleIdx];
            }
            catch (Exception e)
            {
                Debug.Log("Exception accessing Speaker in TextParser.Voice.get: " + e.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// Names in the same order as Voices, so CurrentVoiceIndex indexes both lists; the list is
    /// empty when there are no voices.
    /// </summary>
    public List<string> VoiceNames
    {
        get
        {
            List<string> names = new List<string>();

            if (Voices != null)
            {
                foreach (Voice v in Voices)
                {
                    names.Add(v.Name);
                }
            }

            return names;
        }
    }

    /// <summary>
    /// Both helpers delegate to TextMarker, which holds the rules for splitting a stored value into
    /// shown and spoken text.
    /// </summary>
    public static string GetScreenText(string value)
    {
        return TextMarker.GetScreen(value);
    }

    public string GetSpeakText(string value, bool removeNewLineFromSpokenText = false)
    {
        return TextMarker.GetSpeech(value, removeNewLineFromSpokenText);
    }


    /// <summary>
    /// Gives a text its own TTSButton on the text's GameObject, with a stop button child built from
    /// stopSpeechButtonPrefab. Texts tagged "DontSpeak" or inside an interactive control get none.
    /// An existing TTSButton is reused, so repeated calls never add a second one, though Invisible
    /// still lowers its alphaDest to 0.01.
    /// </summary>
    void AddTransparentTTSButton(Text text, TTSButtonKind ttsButtonKind)
    {
        if (text == null) { return; }

        RectTransform rt = text.gameObject.GetComponent<RectTransform>();

        if (rt == null
            || rt.tag == "DontSpeak"
            || TextHasButtonOrToggleOrInputFieldOrDropdownAsParent(rt)
            )
        {
            return;
        }
        TTSButton ttsButton = text.gameObject.GetComponent<TTSButton>();
        if (ttsButton == null)
        {
            ttsButton = text.gameObject.AddComponent<TTSButton>();
            ttsButton.textToSpeak = text.text;
            // Identifies this text in the do-not-speak list, in the form "<scene name>:<object
            // name>".
            ttsButton.scenenameComponentname = SceneManager.GetActiveScene().name + ":" + text.gameObject.name;

            // The lambda captures ttsButton, so each click queues this button's own text.
            ttsButton.onClick.AddListener(() => OnTTSButtonClicked(ttsButton));

            ttsButton.stopSpeechButton = Instantiate(stopSpeechButtonPrefab);
            ColorBlock btnColor = ttsButton.stopSpeechButton.colors;
            btnColor.highlightedColor = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
            ttsButton.stopSpeechButton.colors = btnColor;

            ttsButton.stopSpeechButton.transform.SetParent(ttsButton.transform, false);

            ttsButton.stopSpeechButton.onClick.AddListener(() => OnStopSpeechButtonClicked(ttsButton));
            // The stop button starts disabled and is enabled only while this text is queued or
            // being spoken.
            ttsButton.DisableStopSpeechButton();
        }
        if (ttsButtonKind == TTSButtonKind.Invisible)
        {
            ttsButton.alphaDest = 0.01f;
        }
    }

    /// <summary>
    /// TextMeshPro counterpart of the method above, with the same exclusions and reuse.
    /// </summary>
    void AddTransparentTTSButton(TextMeshProUGUI text, TTSButtonKind ttsButtonKind)
    {
        if (text == null) { return; }

        RectTransform rt = text.gameObject.GetComponent<RectTransform>();

        if (rt == null
            || rt.tag == "DontSpeak"
            || TextHasButtonOrToggleOrInputFieldOrDropdownAsParent(rt)
            )
        {
            return;
        }
        TTSButton ttsButton = text.gameObject.GetComponent<TTSButton>();
        if (ttsButton == null)
        {
            ttsButton = text.gameObject.AddComponent<TTSButton>();
            ttsButton.textToSpeak = text.text;
            ttsButton.scenenameComponentname = SceneManager.GetActiveScene().name + ":" + text.gameObject.name;

            ttsButton.onClick.AddListener(() => OnTTSButtonClicked(ttsButton));

            ttsButton.stopSpeechButton = Instantiate(stopSpeechButtonPrefab);
            ColorBlock btnColor = ttsButton.stopSpeechButton.colors;
            btnColor.highlightedColor = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
            ttsButton.stopSpeechButton.colors = btnColor;

            ttsButton.stopSpeechButton.transform.SetParent(ttsButton.transform, false);

            ttsButton.stopSpeechButton.onClick.AddListener(() => OnStopSpeechButtonClicked(ttsButton));
            ttsButton.DisableStopSpeechButton();
        }
        if (ttsButtonKind == TTSButtonKind.Invisible)
        {
            ttsButton.alphaDest = 0.01f;
        }
    }
    /// <summary>
    /// Entries are appended directly to one stored string and found by substring search with
    /// IndexOf; the default empty string means no entries.
    /// </summary>
    string DontSpeedObjectsList
    {
        get
        {
            return HaPlayerPrefs.GetString(DONT_SPEAK_OBJECTS_LIST, "");
        }
        set
        {
            HaPlayerPrefs.SetString(DONT_SPEAK_OBJECTS_LIST, value);
        }
    }
    /// <summary>
    /// Appends only when the id is not already found in the stored string.
    /// </summary>
    void AddToDontSpeedObjectsList(string scenenameComponentname)
    {
        string val = DontSpeedObjectsList;
        if (val.IndexOf(scenenameComponentname) == -1)
        {
            DontSpeedObjectsList = val + scenenameComponentname;
        }
    }

    /// <summary>
    /// Removes the first occurrence of the id from the stored string.
    /// </summary>
    void SubFromDontSpeedObjectsList(string scenenameComponentname)
    {
        string val = DontSpeedObjectsList;
        int pos = val.IndexOf(scenenameComponentname);
        if (pos > -1)
        {
            DontSpeedObjectsList = val.Remove(pos, scenenameComponentname.Length);
        }
    }

    bool IsInDontSpeedObjectsList(string scenenameComponentname)
    {
        return DontSpeedObjectsList.IndexOf(scenenameComponentname) > -1;
    }

    /// <summary>
    /// Walks up one parent per call until the root or a parent that has a Canvas, which both return
    /// false. Returns true as soon as the current object or its parent has a Button or
    /// HeadAppButton, the parent has a Toggle, InputField or Dropdown, or the grandparent has a
    /// TMP_InputField. Texts inside such controls get no TTSButton.
    /// </summary>
    bool TextHasButtonOrToggleOrInputFieldOrDropdownAsParent(RectTransform rt)
    {
        if (rt.parent == null) { return false; }
        if (rt.parent.gameObject.GetComponent<Canvas>() != null) { return false; }

        if (rt.parent.gameObject.GetComponent<Button>() != null
            || rt.gameObject.GetComponent<Button>() != null
            || rt.parent.gameObject.GetComponent<HeadAppButton>() != null
            || rt.gameObject.GetComponent<HeadAppButton>() != null
            || rt.parent.gameObject.GetComponent<Toggle>() != null
            || rt.parent.gameObject.GetComponent<InputField>() != null
            || Parent_Parent_Is_TMP_InputField(rt)
            || rt.parent.gameObject.GetComponent<Dropdown>() != null
            )
        {
            return true;
        }
        else
        {
            return TextHasButtonOrToggleOrInputFieldOrDropdownAsParent(rt.parent.gameObject.GetComponent<RectTransform>());
        }
    }

    /// <summary>
    /// True when the grandparent carries a TMP_InputField, where a TMP input field places its text
    /// one level below an intermediate child.
    /// </summary>
    bool Parent_Parent_Is_TMP_InputField(RectTransform rt)
    {
        bool ret = false;

        if (rt.parent != null)
        {
            RectTransform prt = rt.parent.gameObject.GetComponent<RectTransform>();
            if (prt != null && prt.parent != null && prt.parent.gameObject.GetComponent<TMP_InputField>() != null)
            {
                ret = true;
            }
        }
        return ret;
    }

    /// <summary>
    /// Waits frame by frame until SpeakTextFromList has finished waiting for the Speaker. Then,
    /// unless the scene wants no TTS or TTS is unavailable, it applies the configured fonts and
    /// adds a TTSButton to every non-blank text under each active Canvas, inactive children
    /// included. Texts under nested canvases are visited more than once, which is harmless because
    /// AddTransparentTTSButton reuses existing buttons.
    /// </summary>
    IEnumerator AddTTSButtonToAllText(TTSButtonKind ttsButtonKind)
    {
        while (TTSisInitialized == false)
        {
            yield return null;
        }

        if (ttsButtonKind != TTSButtonKind.Without && IsTTSAvailable)
        {
            Canvas[] allCanvases = FindObjectsOfType<Canvas>();
            foreach (Canvas canvas in allCanvases)
            {
                Text[] allTexts = canvas.GetComponentsInChildren<Text>(true);
                foreach (Text text in allTexts)
                {
                    if (allTextsFont != null)
                    {
                        text.font = allTextsFont;
                    }

                    if (text.text.Trim() != "")
                    {
                        AddTransparentTTSButton(text, ttsButtonKind);
                    }
                }
                TextMeshProUGUI[] allTMProTexts = canvas.GetComponentsInChildren<TextMeshProUGUI>(true);
                foreach (TextMeshProUGUI text in allTMProTexts)
                {
                    // "IconText" TMP texts keep their font and get no button.
                    if (text.tag == "IconText")
                    {
                        continue;
                    }
                    if (allTMPsFont != null)
                    {
                        text.font = allTMPsFont;
                    }
                    if (text.text.Trim() != "")
                    {
                        AddTransparentTTSButton(text, ttsButtonKind);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disables the stop buttons of all queued buttons before forgetting them.
    /// </summary>
    void ClearBtnsCurrentlySpeaking()
    {
        foreach (TTSButton btn in btnsCurrentlySpeaking)
        {
            btn.DisableStopSpeechButton();
        }
        btnsCurrentlySpeaking.Clear();
    }

    /// <summary>
    /// Called for each sentinel; since queue order and list order match, index 0 is the button
    /// whose lines just finished.
    /// </summary>
    void RemoveBtnHasSpoken()
    {
        if (btnsCurrentlySpeaking.Count > 0)
        {
            btnsCurrentlySpeaking[0].DisableStopSpeechButton();
            btnsCurrentlySpeaking.RemoveAt(0);
        }
    }

    /// <summary>
    /// Queues a button's text line by line, then the sentinel, and enables its stop button. Nothing
    /// is queued for a null button, empty text, unavailable TTS, a text the user stopped, or any
    /// text containing a placeholder {0} to {9}, so "Score: {0}" is never spoken. Each line goes
    /// through the string overload, so the empty line in "A\n\nB" becomes a 500 ms pause.
    /// </summary>
    void AddTextToSpeakList(TTSButton btn)
    {
        if (btn == null || string.IsNullOrEmpty(btn.textToSpeak) || !IsTTSAvailable || IsInDontSpeedObjectsList(btn.scenenameComponentname)) { return; }

        // workaround for texts with placeholders for variables like {0}, {1}, etc.
        for (int i = 0; i < 10; i++)
        {
            if (btn.textToSpeak.IndexOf("{" + i.ToString() + "}") > -1)
            {
                return;
            }
        }
        string[] lineArray = btn.textToSpeak.Split('\n');
        foreach (string s in lineArray)
        {
            AddTextToSpeakList(s);
        }
        btnsCurrentlySpeaking.Add(btn);
        speakList.Add(new SpeechContent(REMOVE_LAST_SPOKEN_BUTTON));

        btn.EnableStopSpeechButton();
    }

    /// <summary>
    /// Queues one string, cut at each pause marker: "Hello[{1000}]world" queues "Hello" with a 1000
    /// ms pause, then "world". A non-numeric pause value gives 0. Text between '&lt;' and '&gt;' is
    /// first passed through TextMarker.DeleteEverythingBetween. A null text just runs onSpeakEnds
    /// at once; otherwise the callback is attached to the last piece only. Every call replaces
    /// repeatSpeakList with a copy of the whole queue.
    /// </summary>
    public void AddTextToSpeakList(string text, UnityAction onSpeakEnds = null)
    {
        if (text == null)
        {
            if (onSpeakEnds != null)
            {
                onSpeakEnds();
            }
            return;
        }
        string tempTxt = TextMarker.DeleteEverythingBetween(text, "<", ">");

        int indexStart = tempTxt.IndexOf(SPEECH_PAUSE_START_MARKER);
        while (indexStart > -1)
        {
            int indexEnd = tempTxt.IndexOf(SPEECH_PAUSE_END_MARKER);
            if (indexEnd > -1)
            {
                int pauseTime;
                if (!int.TryParse(tempTxt.Substring(indexStart + SPEECH_PAUSE_START_MARKER.Length, indexEnd - indexStart - SPEECH_PAUSE_START_MARKER.Length), out pauseTime))
                {
                    pauseTime = 0;
                }
                string preText = tempTxt.Substring(0, indexStart);
                speakList.Add(new SpeechContent(preText, pauseTime));

                // Drops the queued part and its marker, so the next search starts in the remaining
                // text.
                tempTxt = tempTxt.Remove(0, indexEnd + SPEECH_PAUSE_END_MARKER.Length);
                indexStart = tempTxt.IndexOf(SPEECH_PAUSE_START_MARKER);
            }
            else
            {
                indexStart = -1;
            }
        }

        // The remainder after the last marker; in "Hello[{1000}]" it is empty, and SpeechContent
        // turns it into an extra 500 ms pause.
        SpeechContent sc = new SpeechContent(tempTxt, 0, onSpeakEnds);
        speakList.Add( sc);
        repeatSpeakList = new List<SpeechContent>(speakList);
    }

    /// <summary>
    /// A click stops current speech, removes this text from the do-not-speak list so it can be read
    /// automatically again, and queues only this button.
    /// </summary>
    void OnTTSButtonClicked(TTSButton aTTSButton)
    {
        Silence();
        SubFromDontSpeedObjectsList(aTTSButton.scenenameComponentname);
        if (!string.IsNullOrEmpty(aTTSButton.textToSpeak))
        {
            speakList.Clear();
            ClearBtnsCurrentlySpeaking();
            AddTextToSpeakList(aTTSButton);
        }
    }

    /// <summary>
    /// Silences everything and records this text in the do-not-speak list, so AddTextToSpeakList
    /// skips it until its TTSButton is clicked again.
    /// </summary>
    void OnStopSpeechButtonClicked(TTSButton aTTSButton)
    {
        Silence();
        AddToDontSpeedObjectsList(aTTSButton.scenenameComponentname);
        aTTSButton.DisableStopSpeechButton();
    }

    /// <summary>
    /// Stops current speech, then queues every active TTSButton below parent in hierarchy order;
    /// texts the user stopped are skipped by AddTextToSpeakList.
    /// </summary>
    public void SpeakTextOfAllChilds(GameObject parent)
    {
        if (parent == null) { return; }

        Silence();
        TTSButton[] Buttons = parent.GetComponentsInChildren<TTSButton>(true);
        if (Buttons != null)
        {
            foreach (TTSButton b in Buttons)
            {
                if (b.isActiveAndEnabled && !string.IsNullOrEmpty(b.textToSpeak))
                {
                    AddTextToSpeakList(b);
                }
            }
        }
    }

    // Clears the current speaklist
    public void ClearSpeakList()
    {
        // Unlike Silence, this lets the utterance already playing continue, and its end callback
        // still runs.
        speakList.Clear();
        ClearBtnsCurrentlySpeaking();
    }

    // Speakstart-callback => wrapper contains current speech
    private void speakStartMethod(Wrapper wrapper)
    {
        speechIsRunning = true;
    }

    // Speakcomplete-callback => wrapper contains current speech
    private void speakCompleteMethod(Wrapper wrapper)
    {
        speechIsRunning = false;
    }

    // Stops the current speech
    public void Silence()
    {
        // Does nothing while TTS is unavailable. Setting speechIsRunning to false releases the
        // wait loop in SpeakTextFromList at once, and clearing onSpeechEnds keeps the interrupted
        // entry's callback from running.
        if (IsTTSAvailable)
        {
            Speaker.Silence();
            speakList.Clear();
            onSpeechEnds = null;
            ClearBtnsCurrentlySpeaking();
            speechIsRunning = false;
        }
    }

    /// <summary>
    /// Speech loop that runs for the app's lifetime. It first polls every 0.1 s for up to 6 s until
    /// the Speaker reports TTS, then marks TTS as initialized. The availability check that follows
    /// uses the scene locale at that moment and is false while sceneLocaleIdx is still -1; when it
    /// is false the coroutine ends. Otherwise it speaks one entry at a time, waits for completion,
    /// runs the callback, sleeps the pause, and polls every 0.2 s while idle.
    /// </summary>
    IEnumerator SpeakTextFromList()
    {
        const float MAX_DURATION_TO_WAIT_FOR_SPEAKER_INIT = 6f;
        DateTime endTime = System.DateTime.Now.AddSeconds(MAX_DURATION_TO_WAIT_FOR_SPEAKER_INIT);
        do
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        while (endTime > System.DateTime.Now && !Crosstales.RTVoice.Speaker.isTTSAvailable);
        ttsIsInitialized = true;

        if (IsTTSAvailable)
        {
            Speaker.OnSpeakStart += speakStartMethod;
            Speaker.OnSpeakComplete += speakCompleteMethod;
        }
        else
        {
            yield break;
        }
        
        while (true)
        {
            // Entries stay queued while the stored voice index is out of range for this locale's
            // voices.
            if (speakList.Count > 0 && Voices != null && Voices.Count > 0 && CurrentVoiceIndex < Voices.Count)
            {
                string textToSpeak = speakList[0].text;
                int pauseAfter = speakList[0].pauseTime;
                onSpeechEnds = speakList[0].speakEnds;
                // The entry is removed before speaking, so Silence or new queueing during speech
                // sees only the remaining entries.
                speakList.RemoveAt(0);

                if (!string.IsNullOrEmpty(textToSpeak))
                {
                    if (textToSpeak == REMOVE_LAST_SPOKEN_BUTTON)
                    {
                        RemoveBtnHasSpoken();
                    }
                    else
                    {
                        string voicename = VoiceNames[CurrentVoiceIndex];
                        Debug.Log(string.Format("speaking: \"{0}\"; rate: {1:0.00}; volume: {2:0.00}; voicename: {3}", textToSpeak, CurrentVoiceRate, CurrentVoiceVolume, voicename));
                        _AudioSource.volume = CurrentVoiceVolume;
                        Speaker.Speak(textToSpeak, _AudioSource, Voices[CurrentVoiceIndex], true, CurrentVoiceRate, 1, 1, "", true);

                        // Set here as well so the wait below holds even before OnSpeakStart
                        // arrives.
                        speechIsRunning = true;
                    }
                }
                // Ends through speakCompleteMethod or Silence; for the sentinel and empty lines
                // nothing was spoken, so only the pause applies.
                while (speechIsRunning)
                {
                    yield return new WaitForSecondsRealtime(0.1f);
                }
                if (onSpeechEnds != null)
                {
                    onSpeechEnds();
                }
                if (pauseAfter > 0)
                {
                    Debug.Log(string.Format("speaking: pause for {0}ms", pauseAfter));
                    // pauseAfter is in milliseconds, so 500 waits 0.5 s of real time, unaffected
                    // by Time.timeScale.
                    yield return new WaitForSecondsRealtime(pauseAfter / 1000f);
                }
            }
            else
            {
                yield return new WaitForSecondsRealtime(0.2f);
            }
        }
    }
    /// <summary>
    /// True when TTS is off, or when the queue is empty and nothing is being spoken; callers can
    /// poll it to wait until speech has finished.
    /// </summary>
    public bool everyThingIsSpoken
    {
        get
        {
            return IsTTSAvailable == false || speakList == null || (speakList.Count == 0 && !speechIsRunning);
        }
    }

    /// <summary>
    /// With usePlusToRepeat, either plus key stops speech and replaces the queue with a copy of
    /// repeatSpeakList, replaying the last queued text. Silence has already cleared the button
    /// list, so replayed sentinels find no button to disable.
    /// </summary>
    void Update()
    {
        if (usePlusToRepeat)
        {
            if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Plus))
            {
                Silence();
                if (repeatSpeakList != null)
                {
                    speakList = new List<SpeechContent>(repeatSpeakList);
                }
            }
        }
    }

    List<string> _shortModuleNamesList = null;
    /// <summary>
    /// Built once from the "... Module Short" markers of ModuleChoiceScene for the first 19
    /// HA_TrainModule values, in the locale active at first access; later locale changes do not
    /// rebuild it.
    /// </summary>
    public List<string> ShortModuleNamesList
    {
        get
        {
            if (_shortModuleNamesList == null)
            {
                _shortModuleNamesList = new List<string>();
                for (int x = 0; x < 19; ++x)
                {
                    _shortModuleNamesList.Add(Instance.GetValue("ModuleChoiceScene", ((GlobalConst.HA_TrainModule)x).ToString() + " Module Short"));
                }
            }
            return _shortModuleNamesList;
        }
    }

    /// <summary>
    /// Plays a Resources clip through the speech AudioSource. The volume set here stays until the
    /// next utterance resets it to CurrentVoiceVolume. _AudioSource is read first so that the
    /// audioSource field is filled before it is used directly.
    /// </summary>
    public void PlaySoundFromResource(string resName, float volume = 1)
    {
        if (_AudioSource == null) { return; }

        AudioClip clip = Resources.Load<AudioClip>(resName);
        if (clip != null)
        {
            audioSource.volume = volume;
            audioSource.PlayOneShot(clip);
        }
        else
        {
            Debug.LogError("Audioclip '" + resName + "' not found");
        }
    }

    /// <summary>
    /// Runs at most once per app run, and only after a locale is known. It reads both logo URLs
    /// from global-scene markers and saves each downloaded texture under persistentDataPath with
    /// the fixed file names SetSeasonalLogo reads.
    /// </summary>
    void DownloadSeasonalLogos()
    {
        if (sceneLocaleIdx > -1 && logoDownloadStarted == false)
        {
            logoDownloadStarted = true;

            string logoAddrLarge = GetValue(GLOBAL_SCENE_NAME, "HeadAppLogoLargeURL", -1);
            string logoAddrSmall = GetValue(GLOBAL_SCENE_NAME, "HeadAppIconSmallURL", -1);

            StartCoroutine(TextureFunctions.DownloadTexture(logoAddrSmall, 
                (Texture2D tex) => 
                { 
                    TextureFunctions.SaveToFile(tex, 
                                                Path.Combine(Application.persistentDataPath, 
                                                HeadAppIconSmallFilename), true); })
                );
            StartCoroutine(TextureFunctions.DownloadTexture(logoAddrLarge, 
                (Texture2D tex) => 
                { 
                    TextureFunctions.SaveToFile(tex, 
                                                Path.Combine(Application.persistentDataPath, 
                                                HeadAppLogoLargeFilename), true); })
                );
        }
    }

    /// <summary>
    /// Swaps in a saved logo only when both the named object and its file exist; otherwise the
    /// scene's own sprite stays.
    /// </summary>
    void SetSeasonalLogo()
    {
        GameObject goLogoLarge = GameObject.Find("HeadApp Logo Large");
        GameObject goLogoSmall = GameObject.Find("HeadApp Icon Small");

        string filepathLogoLarge = Path.Combine(Application.persistentDataPath, HeadAppLogoLargeFilename);
        if (File.Exists(filepathLogoLarge) && goLogoLarge)
        {
            goLogoLarge.GetComponent<Image>().sprite = TextureFunctions.GetSprite(filepathLogoLarge);
        }
        string filepathLogoSmall = Path.Combine(Application.persistentDataPath, HeadAppIconSmallFilename);
        if (File.Exists(filepathLogoSmall) && goLogoSmall)
        {
            goLogoSmall.GetComponent<Image>().sprite = TextureFunctions.GetSprite(filepathLogoSmall);
        }
    }

    /// <summary>
    /// Returns a trimmed copy without empty entries, leaving aList unchanged, or null for null
    /// input, so ["a ", "  ", " b"] gives ["a", "b"]. The index advances only when nothing was
    /// removed, because RemoveAt shifts the next item into place.
    /// </summary>
    public static List<string> TrimAndEraseEmpty(List<string> aList)
    {
        List<string> tempList = null;
        if (aList != null)
        {
            tempList = new List<string>(aList);
            for (int i = 0; i < tempList.Count; )
            {
                tempList[i] = tempList[i].Trim();
                if (string.IsNullOrEmpty(tempList[i]))
                {
                    tempList.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
        return tempList;
    }

    /// <summary>
    /// Builds the headline of the current training module. Hyphenated line breaks in the long name
    /// are joined and other breaks become spaces, so "Atten-\ntion\nTraining" becomes "Attention
    /// Training". The short name follows in a smaller size, then optionally a line from the "For
    /// Patientname" pattern filled with the user code. Needs UserDataSaver.instance, and a chosen
    /// user when withPatName is true.
    /// </summary>
    public string GetTrainStartupHeadline(bool withPatName = true)
    {
        string trainModule = UserDataSaver.instance.currentTrainModule.ToString();
        string trainnameLong = GetValueModule("ModuleChoiceScene", trainModule + " Module Long", HEADAPP_MODULENAME, -1).Replace("-\n", "");
        trainnameLong = trainnameLong.Replace("\n", " ");
        string trainnameShort = GetValueModule("ModuleChoiceScene", trainModule + " Module Short", HEADAPP_MODULENAME, -1);

        if (withPatName)
        {
            string startupheader = string.Format(GetValueModule("ATFOStartupScene", "For Patientname", HEADAPP_MODULENAME, -1)
                                                 , UserDataSaver.instance.choosenUser.userCode
                                                 );

            return string.Format("{0} <size=20>({1})</size>\n<size=27>{2}</size>", trainnameLong, trainnameShort, startupheader);
        }
        else
        {
            return string.Format("{0} <size=20>({1})</size>", trainnameLong, trainnameShort);
        }
    }

    /// <summary>
    /// Returns the same names as separate outputs. patname uses the global marker "TherapyFor" or
    /// "ScreeningFor" plus "WithYOB" or "WithoutYOB". Its format arguments are user code, year of
    /// birth and short user id, or user code and short user id. With no chosen user, patname is
    /// empty.
    /// </summary>
    public void GetTrainStartupHeadlines(out string trainname, out string shortname, out string patname, bool screening = false)
    {
        string trainModule = UserDataSaver.instance.currentTrainModule.ToString();

        trainname = GetValueModule("ModuleChoiceScene", trainModule + " Module Long", HEADAPP_MODULENAME, -1).Replace("-\n", "");
        trainname = trainname.Replace("\n", " ");

        shortname = GetValueModule("ModuleChoiceScene", trainModule + " Module Short", HEADAPP_MODULENAME, -1);

        string marker = "TherapyFor";

        if (screening)
        {
            marker = "ScreeningFor";
        }
        if (UserDataSaver.instance.choosenUser == null)
        {
            patname = string.Empty;
            return;
        }

        if (UserDataSaver.instance.choosenUser.patient.YearOfBirthIsSet())
        {
            patname = string.Format(GetValueModuleGlobal(marker + "WithYOB"), UserDataSaver.instance.choosenUser.userCode, UserDataSaver.instance.choosenUser.patient.yearOfBirth, UserDataSaver.instance.choosenUser.ShortUserID);
        }
        else
        {
            patname = string.Format(GetValueModuleGlobal(marker + "WithoutYOB"), UserDataSaver.instance.choosenUser.userCode, UserDataSaver.instance.choosenUser.ShortUserID);
        }
    }

    /// <summary>
    /// Markup pairs that can appear in stored values; this class itself reads only the speech-pause
    /// pair and GLOBAL_SCENE_NAME.
    /// </summary>
    public static readonly string BOLD_START_MARKER = "<b>";
    public static readonly string BOLD_END_MARKER = "</b>";
    public static readonly string MULTI_LINE_START_MARKER = "(*";
    public static readonly string MULTI_LINE_END_MARKER = "*)";
    public static readonly string DO_NOT_SPEAK_START_MARKER = "[[";
    public static readonly string DO_NOT_SPEAK_END_MARKER = "]]";
    public static readonly string DO_NOT_SCREEN_START_MARKER = "{{";
    public static readonly string DO_NOT_SCREEN_END_MARKER = "}}";
    public static readonly string SPEECH_PAUSE_START_MARKER = "[{";
    public static readonly string SPEECH_PAUSE_END_MARKER = "}]";
    public static readonly string SECOND_VERSION_START_MARKER = "{[";
    public static readonly string SECOND_VERSION_END_MARKER = "]}";
    public static readonly string CHANGED_TEXT_MARKER = "****";
    public static readonly string MULTI_VARIETY_DIVIDER = "|";
    /// <summary>
    /// Scene name under which shared texts are stored in a pool, and the fallback scene of every
    /// lookup.
    /// </summary>
    public static readonly string GLOBAL_SCENE_NAME = "GlobalText";
    /// <summary>The marker of a module scene's text that names its card groups, one name a group, divided by ';'.</summary>
    public static readonly string markerGroupResNames = "GroupResNames";
    /// <summary>
    /// Prefix of the placeholder returned for missing markers, which IsMissingTranslation tests
    /// for.
    /// </summary>
    static readonly string MISSING_TRANSLATION = "missing translation";
    static readonly string MISSING_TRANSLATION_FORMAT = MISSING_TRANSLATION + ", scene: {0}, marker: {1}";

    /// <summary>
    /// One queue entry: the text to speak or the sentinel, the milliseconds to wait after it, and a
    /// callback run when it ends.
    /// </summary>
    class SpeechContent
    {
        public int pauseTime;
        public UnityAction speakEnds;
        public string text = "";

        public SpeechContent(string aText, int aPauseTime = 0, UnityAction onSpeakEnds = null)
        {
            pauseTime = aPauseTime;
            // An empty line with no pause becomes a 500 ms pause, while an empty line with an
            // explicit pause keeps that pause.
            if (string.IsNullOrEmpty(aText) && aPauseTime == 0)
            {
                pauseTime = PAUSE_AT_EMPTYLINE;
            }
            text = aText;
            speakEnds = onSpeakEnds;
        }
    }

    /// <summary>
    /// Without adds no TTSButtons, Invisible adds them with alphaDest 0.01, and Visible adds them
    /// unchanged.
    /// </summary>
    public enum TTSButtonKind
    {
        Without = 0,
        Invisible = 1,
        Visible = 2,
    }
}
