/*
 * Keeps the state of a running VIME session in one persistent Unity object: current param, level,
 * level availability, game points, and the param and result containers. InitializeCurrentValues
 * must run before results are created. When the patient changes, it resets everything and applies
 * downloaded continue data. It then always reads the latest session overview to choose the level,
 * and a screening recommendation can override both level and param. After each round,
 * SwitchDifficulies_SaveResult moves the level, adds points, reports level changes to Unity
 * Analytics when online, and starts a save once enough rotations were made.
 * ForceTrainingSessionRestart and HandleLogout make the next initialization redo the full reset.
 */
using System;
using System.Collections.Generic;
using ObdaRo;
using UnityEngine;
using HAExtensionMethods;
using System.Collections;
using UnityEngine.Analytics;


public class VIMEDataSaver : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake by MakeSingleton; VIMETask reads the level description and card options
    /// through it.
    /// </summary>
    public static VIMEDataSaver instance;
    public HA_VIME_Param current_VIME_Param { get; private set; }

    private HA_VIME_Result_Container aVIME_Result_Collection;
	private HA_VIME_Param_Container aVIME_Param_Collection;

    public int level;

    public bool cardIsRotating;
    public bool cardIsInEvaluation;
    public DateTime lastActionTime;
    public VIMETask trainingTask;
    public VIMECardScript roundBtnScript;

    public VIME_LevelAvailable levelAvailable;

    private HA_DataID LastPatientID;

    /// <summary>
    /// When true, VIMETask gives every card beyond numCardsOnDeck category -1.
    /// </summary>
    public readonly bool WITH_EMPTY_CARDS = true;

    public int NumRows = 3;

    /// <summary>
    /// Builds a new description on each read, so level must be a valid index into VIMEConst.Levels;
    /// the reset value -1 is not.
    /// </summary>
    public VIME_LevelDescription LevelDescription {
        get { return new VIME_LevelDescription(VIMEConst.Levels[level]); }
    }

    public int NumCols {
        get {
            // Example: 14 cards around the deck give 5 columns; any other count gives 3.
            if (LevelDescription.numCardsAroundDeck == 14)
                return 5;
            return 3;
        }
    }
    /// <summary>
    /// Gets the Card at index idx.
    /// </summary>
    /// <param name="idx">Index of the Card in range[0-13](This is just the InitialCards) =gray = -1</param>
    /// <returns>nach Index auszuwaehlende Carte</returns>
    public VIMECard Card(int idx) {

        // idx 0 and up selects a displayed card, -1 selects the top deck card, and anything below
        // -1 yields a new placeholder card (-1, -1).
        if (idx >= 0)
            return trainingTask.cards[idx];
        else if (idx == -1)
            return trainingTask.deck[0];
        else
            return new VIMECard(-1,-1);

    }
	/// <summary>
	/// Valid only for levels with second choices; otherwise secondChoice is null.
	/// </summary>
	public VIMECard SecondCard(int posIdx, int cardIdx) {
		return trainingTask.secondChoice[posIdx][cardIdx];
	}

	public int GiftGamePoints { get; private set; }
	public int GamePoints { get; private set; }

    private void Awake() {
		MakeSingleton();
        // Sets every group color to half transparency. This also runs for a duplicate that
        // MakeSingleton destroys, because Destroy takes effect later; it writes the same value.
        for (int i = 0; i < VIMEConst.GroupColors.Length; ++i) {
            VIMEConst.GroupColors[i].a = 0.5f;

        }
    }
	
	private void MakeSingleton() {
		// A second copy is removed, and the first one survives scene loads, so state persists
		// between scenes.
		if (instance != null) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

    public VIMEDataSaver() {
        levelAvailable = new VIME_LevelAvailable();
        aVIME_Result_Collection = new HA_VIME_Result_Container();
        aVIME_Param_Collection = new HA_VIME_Param_Container();
        LastPatientID = new HA_DataID();
    }

    public IEnumerator InitializeCurrentValues(Action doneCallback) {
        HA_Patient pat = HA_User.GetChoosen.patient;
        HA_DataID newID = pat.patientID;
        // The full reset only happens when the chosen patient differs from the last one
        // initialized.
        if (LastPatientID != newID) {
            LastPatientID = newID;
            aVIME_Result_Collection.OnlyKeepResultsForThisPatient(pat);
            aVIME_Result_Collection.ForceTrainingSessionRestart();
            levelAvailable = new VIME_LevelAvailable();
            // -1 marks "nothing downloaded yet" and is checked after the download.
            GamePoints = -1;
            level = -1;
            showGiftPoints = false;
            GiftGamePoints = -1;
            current_VIME_Param = null;

            Action<HA_VIME_Param, int, VIME_LevelAvailable> processDownloadedStuff = (downloadedParam, downloadedGamePoints, downloadedLevelAvailable) => {
                //1.) Update Param
                aVIME_Param_Collection.Add(downloadedParam);
                current_VIME_Param = downloadedParam;
                //2.) Update LevelAvailable
                GamePoints = downloadedGamePoints / 10;     // bisherige 10fache vom Server holen
                if (GamePoints < 2) GamePoints = 0;
                GiftGamePoints = GamePoints;                // Punkte fuer den Animationsanzeigewerte
                showGiftPoints = GiftGamePoints > 0;        // steuert die Anzeige
                levelAvailable = downloadedLevelAvailable;
            };
            // If the callback was not invoked, GamePoints is still -1 and the block below sets the
            // point values to 0.
            yield return VIME.GetTrainingContinueData(HA_User.GetChoosen.patient, processDownloadedStuff);
            if (GamePoints == -1) {
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }
            if (current_VIME_Param == null) {
                //Don't ask the server if we have no task, if we already have tasks saved on the device use those. (The same a few lines above.)
                current_VIME_Param = aVIME_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);
            }
        }

        //3.) Get Level from Last Session Overview or from the Screening if there were no sessions
        yield return AnyTrain<HA_VIME_Param, HA_VIME_Result, VIMETrainNameReturner, int>.GetSessionsOverview(pat, 1, 0, UserDataSaver.instance.currentTrainModule, 0,
            (numOnServer, sessionList) => {
            //Session Overview laden.
            //evtl gespeicherte Session ueberschreiben.
            if (sessionList != null && sessionList.Count > 0) {
                // The first listed session supplies the level, and that level is unlocked.
                UserDataSaver.instance.lastSessionResult = sessionList[0];
                level = UserDataSaver.instance.lastSessionResult.Level;
                levelAvailable[level] = true;
            }

            // Runs after the session data, so a recommendation replaces both the level and the
            // param chosen above.
            if (UserDataSaver.instance.UseScreeningRecommendation()) {                  // i.e. ANY finished training (multipled cores) aswell as  none at all

                TrainingRecommendation module = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];

                // Sorting ascending by screening date makes the last element the newest reason.
                module.Reasons.Sort((r1, r2) => r1.ScreeningDate.CompareTo(r2.ScreeningDate));

                //Anamnese auslesen und diese Config fuer das erste (und bei eventuellen neuen laden falls schon Param geladen) Param nehmen
                RecommedationReason reason = module.Reasons[module.Reasons.Count - 1];
                if(reason.Param<HA_VIME_Param>()!=null)
                {
                    current_VIME_Param = reason.Param<HA_VIME_Param>();
                    aVIME_Param_Collection.Add(current_VIME_Param);
                }
                else
                {
                    Debug.Log("Warning: lastReason.Param<HA_VIME_Param>() is NULL");
                }
                if (reason.StartLevel != null) {
                    // Only the first entry of StartLevel is used.
                    level = reason.StartLevel[0];
                    levelAvailable[level] = true;
                }
            }
        });

        // Runs on every path once the overview request has finished.
        doneCallback();
    }

    public HA_VIME_Result CreateAndAppendResult() {
        // Passes the shared levelAvailable object, so later unlocks also reach this result.
        return aVIME_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, current_VIME_Param, new VIME_ResultConstructorArgs(level, levelAvailable));
    }

	public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VIME_Result currentResult) {
        // Once past the end time, no level change happens and the kind stays lckStay (unless
        // another branch applies for other reasons).
        bool isOutOfTime = DateTime.Now >= TrainingEndTime;
        bool LvlUP = (currentResult.NumErrors <= LevelDescription.levelUpErrors) && !isOutOfTime;
        bool LvlDN = (currentResult.NumErrors >= LevelDescription.levelDownErrors) && !isOutOfTime;
        HA_LevelChangeKind levelChangeKind = HA_LevelChangeKind.lckStay;
        if (LvlUP) {
			// 23 is the last of the 24 levels. Example: a round at level 5 within levelUpErrors
			// moves level to 6 and unlocks it.
			if (currentResult.CurrentLevel < 23) {
				levelChangeKind = HA_LevelChangeKind.lckDiffUp;
				++level;
                levelAvailable[level] = true;
			} else {
				levelChangeKind = HA_LevelChangeKind.lckMaxReached;
			}
        }
        if (LvlDN) {
			// At level 0 the level stays and lckMinReached is reported.
			if (currentResult.CurrentLevel > 0) {
				levelChangeKind = HA_LevelChangeKind.lckDiffDown;
                --level;
			} else {
				levelChangeKind = HA_LevelChangeKind.lckMinReached;
			}
        }

		// The running total is what Save_VIME_Result sends.
		GamePoints += currentResult.GamePoints;

        if (levelChangeKind != HA_LevelChangeKind.lckStay) {
            if (GlobalConst.IsInternetAvailable) {
                int age = DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;

                const string eventName = "VIMElevelChange";

                var analyticsData = new Dictionary<string, object>();
                analyticsData.Add("language", UserDataSaver.instance.choosenUser.patient.speech);
                analyticsData.Add("gender", UserDataSaver.instance.choosenUser.patient.gender.ToString());
                analyticsData.Add("therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());
                analyticsData.Add("age", age);
                // Example: age 47 is reported as 4.
                analyticsData.Add("age_div10", age / 10);
                analyticsData.Add("level", currentResult.CurrentLevel);
                analyticsData.Add("levelChangeKind", levelChangeKind.ToString());
                analyticsData.Add("numCardsOnDeck", currentResult.NumCardsOnDeck);
                analyticsData.Add("numActions", currentResult.NumActions);
                analyticsData.Add("numErrors", currentResult.NumErrors);
                analyticsData.Add("gamePoints", GamePoints);
                // Seconds since the previous level change.
                analyticsData.Add("duration", Mathf.RoundToInt((float)DateTime.Now.Subtract(lastTimeOfLevelChange).TotalSeconds));
                Analytics.CustomEvent(eventName, analyticsData);
            }
            // Updated even when offline, so the next duration is measured from this change.
            lastTimeOfLevelChange = DateTime.Now;
        }


		// Integer division: with 7 cards on the deck, 3 rotations are enough to mark the round for
		// saving.
		if (currentResult.NumRotates >= currentResult.NumCardsOnDeck / 2) {
			currentResult.DoSave = true;
            // Saves every unsaved result in the container, not only this one.
            StartCoroutine(Save_VIME_Result());
		}

		return levelChangeKind;
    }
    
    public IEnumerator Save_VIME_Result() {
        yield return aVIME_Result_Collection.SaveAlleUnsaved(GamePoints, 0);
    }

    public void UpdateCurrentParam(HA_VIME_Param newParam) {
        aVIME_Param_Collection.Add(newParam);
        current_VIME_Param = newParam;
    }

    public void ForceTrainingSessionRestart() {
        // A fresh unset ID differs from the chosen patient's ID, so the next
        // InitializeCurrentValues reruns the full reset.
        LastPatientID = new HA_DataID();
    }

    public void HandleLogout() {
        ForceTrainingSessionRestart();
    }

    public DateTime FirstStartTime {
        get {
            if (aVIME_Result_Collection == null)
                return DateTime.MinValue;
            // Without any stored result, this is MinValue, and TrainingEndTime then returns
            // MaxValue.
            return aVIME_Result_Collection.FirstStartTime;
        }
    }

    public DateTime TrainingEndTime {
        get {
            DateTime start = FirstStartTime;
            // MaxValue means the session never runs out of time. Example: a first start at 10:00
            // with TrainDuration 20 ends at 10:20.
            if (start == DateTime.MinValue || current_VIME_Param == null || current_VIME_Param.TrainDuration <= 0)
                return DateTime.MaxValue;
            return start.AddMinutes(current_VIME_Param.TrainDuration);
        }
    }
    
    public bool showGiftPoints;

    public DateTime lastTimeOfLevelChange;

}
