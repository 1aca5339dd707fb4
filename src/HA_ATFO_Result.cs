/*
 * Records one ATFO puzzle and writes it as JSON through a LitJson exporter registered in the
 * static constructor. It holds the wrong picks, find time, points, dates and the result's own
 * stars object. Most setters skip an unchanged value; on a change they move EndDT to now and set
 * DataSetChanged. A save needs both that flag and UserDidMakeChoice, and SetIDAfterSave stores the
 * IDs and clears the flag. The factory and container bind these types into the generic result
 * machinery.
 */
using System;
using LitJson;

/// <summary>
/// The result of one ATFO puzzle: one correct pick, after any number of wrong picks. Setters track
/// changes so that NeedsSaving can report them; a result is saved only once a pick was made.
/// </summary>
public class HA_ATFO_Result : TrainingResult<HA_ATFO_Param, int> {

    static HA_ATFO_Result() {
        JsonMapper.RegisterExporter<HA_ATFO_Result>((res, writer) => {
            writer.WriteObjectStart();
            writer.WritePropertyName("ResultID");
            writer.Write(res.ResultID.ToJsonValue());
            writer.WritePropertyName("SessionID");
            writer.Write(res.SessionID.ToJsonValue());
            writer.WritePropertyName("ParamID");
            writer.Write(res.Param.ParamID.ToJsonValue());
            writer.WritePropertyName("StartDT");
            writer.Write(res.startDT.ToString("o"));
            writer.WritePropertyName("EndDT");
            writer.Write(res.endDT.ToString("o"));
            writer.WritePropertyName("GamePoints");
            writer.Write(res.gamePoints);
            writer.WritePropertyName("NumWrongChoices");
            writer.Write(res.numWrongChoices);
            writer.WritePropertyName("FindtimeMS");
            writer.Write(res.findtimeMS);
            writer.WritePropertyName("WantedFindtimeMS");
            writer.Write(res.WantedFindtimeMS);
            writer.WritePropertyName("CurrentDifficulty");
            writer.Write(res.CurrentDifficulty);
            writer.WritePropertyName("CurrentLevel");
            writer.Write(res.CurrentLevel);
            writer.WritePropertyName("Level");
            // Level is the combined number from GetSessionLevel, written beside the raw difficulty
            // and level.
            writer.Write(res.GetSessionLevel());
            writer.WritePropertyName("CorrectPercent");
            writer.Write(res.GetCorrectPercent());
            writer.WritePropertyName("TaskImgId");
            writer.Write(res.TaskImgId);
            writer.WritePropertyName("PauseDuration");
            writer.Write(res.pauseDuration);
            writer.WritePropertyName("PuzzleLevelStars");
            // The stars write their own JSON into the same writer, as the value of this property.
            res.puzzleLevelStars.ToJson(writer);
            writer.WriteObjectEnd();
        });
    }

    /// <summary>
    /// Set by the constructor and by every tracked setter; only SetIDAfterSave clears it.
    /// </summary>
    private bool DataSetChanged = false;
    private HA_DataID ResultID;
    private HA_DataID SessionID;
    private HA_DataID PatientID;
    private HA_ATFO_Param Param;

    /// <summary>
    /// A plain public field: assigning it neither moves EndDT nor marks the result as changed.
    /// </summary>
    public int pauseDuration;

    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID) {
        ResultID = newResultID;
        SessionID = sessionID;
        DataSetChanged = false;
    }

    public void SetSessionID(HA_DataID _sessionID) {
        // An equal ID leaves the dates and the flag as they are, while a new ID counts as a change
        // to save.
        if (SessionID != _sessionID) {
            SessionID = _sessionID;
            EndDT = DateTime.Now;
            DataSetChanged = true;
        }
    }

    public HA_ATFO_Param GetParam() {
        return Param;
    }

    private DateTime startDT;
    public DateTime StartDT {
        get { return startDT; }
        set {
            // Setting the same start time again marks nothing.
            if (startDT != value) {
                startDT = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }
    public DateTime GetStartDT() {
        return startDT;
    }

    private DateTime endDT;
    /// <summary>
    /// Only moves forward; an earlier value is ignored.
    /// </summary>
    public DateTime EndDT {
        get { return endDT; }
        set {
            // Only a later time marks a change here. Each setter also sets the flag itself, so a
            // change is marked even when endDT does not move.
            if (endDT < value) {
                endDT = value;
                DataSetChanged = true;
            }
        }
    }

    private int gamePoints;
    public int GamePoints {
        get { return gamePoints; }
        set {
            if (gamePoints != value) {
                gamePoints = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    private int numWrongChoices;
    public int NumWrongChoices {
        get { return numWrongChoices; }
        set {
            if (numWrongChoices != value) {
                numWrongChoices = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    private int findtimeMS;
    public int FindtimeMS {
        get { return findtimeMS; }
        set {
            if (findtimeMS != value) {
                findtimeMS = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    /// <summary>
    /// The time limit in force when the pick was made; -1 means none.
    /// </summary>
    public int WantedFindtimeMS { get; set; }

    private bool userDidMakeChoice;
    public bool UserDidMakeChoice {
        get { return userDidMakeChoice; }
        set {
            // Unlike the other setters, this one has no equality check. Any assignment, even
            // false, stamps EndDT and sets the flag, but NeedsSaving still needs the value to be
            // true.
            userDidMakeChoice = value;
            EndDT = DateTime.Now;
            DataSetChanged = true;
        }
    }

    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    /// <summary>
    /// GetLevel gives the level within the difficulty, while GetSessionLevel gives the combined
    /// number.
    /// </summary>
    public int GetLevel() {
        return CurrentLevel;
    }

    public int GetGamePoints() {
        return GamePoints;
    }

    public string TaskImgId { get; private set; }
    public ATFO_PuzzleLevelStars puzzleLevelStars { get; private set; }

    /// <summary>
    /// Word modes stop after difficulty 1, image mode has 4 difficulties.
    /// </summary>
    public int numPuzzDiff {
        get { return (Param.AphasiaMode == ATFO_AphasiaMode.amImageImage) ? 4 : 2; }
    }

    public HA_ATFO_Result(HA_Patient aPatient, HA_ATFO_Param aParam, int aCurrentDifficulty, int aCurrentLevel, ObdaRo.IImgSet aTaskImg, ATFO_PuzzleLevelStars aPuzzleLevelStars) {
        ResultID = new HA_DataID();
        SessionID = new HA_DataID();
        PatientID = aPatient.patientID;
        Param = aParam;
        // Both dates start at DateTime.MinValue, so the first assignment to EndDT always moves it
        // forward.
        startDT = DateTime.MinValue;
        endDT = DateTime.MinValue;
        CurrentDifficulty = aCurrentDifficulty;
        CurrentLevel = aCurrentLevel;
        // aTaskImg must not be null; only its ID is kept.
        TaskImgId = aTaskImg.GetId();
        WantedFindtimeMS = -1;
        // Each result keeps its own copy, so a queued result still serializes its own stars.
        puzzleLevelStars = new ATFO_PuzzleLevelStars(aPuzzleLevelStars);
        // Flagged from the start, but NeedsSaving stays false until UserDidMakeChoice is true.
        DataSetChanged = true;
    }

    public int CurrentPuzzleLevelStarCount {
        // Reads and writes the stars at the result's own difficulty and level. Writing goes
        // through SetPuzzleLevelStar, so an equal count marks nothing.
        get { return puzzleLevelStars[CurrentDifficulty, CurrentLevel]; }
        set { SetPuzzleLevelStar(CurrentDifficulty, CurrentLevel, value); }
    }

    /// <summary>
    /// Any difficulty and level may be set here, not only the current ones.
    /// </summary>
    public void SetPuzzleLevelStar(int aDifficulty, int aLevel, int toValue) {
        if (puzzleLevelStars[aDifficulty, aLevel] != toValue) {
            puzzleLevelStars[aDifficulty, aLevel] = toValue;
            EndDT = DateTime.Now;
            DataSetChanged = true;
        }
    }

    /// <summary>
    /// One correct pick against all picks: no wrong pick gives 100, one gives 50.
    /// </summary>
    public float GetCorrectPercent() {
        // Three wrong picks give 100 / 4 = 25.
        return 100f / (1 + numWrongChoices);
    }

    public bool NeedsSaving() {
        return DataSetChanged && userDidMakeChoice;
    }

    public bool IsAssociatedWithPatient(HA_Patient patient) {
        return PatientID == patient.patientID;
    }

    /// <summary>
    /// 8 levels per difficulty: difficulty 2, level 3 gives 19.
    /// </summary>
    public int GetSessionLevel() {
        return CurrentDifficulty * ATFOConst.NUM_LEVELS_PER_DIFFICULTY + CurrentLevel;
    }
}

/// <summary>
/// The values a new ATFO result needs beyond the patient and the param; the factory passes them on
/// unchanged.
/// </summary>
public class ATFO_ResultConstructorArgs {
    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    public ObdaRo.IImgSet TaskImg { get; private set; }
    public ATFO_PuzzleLevelStars PuzzleLevelStars { get; private set; }

    public ATFO_ResultConstructorArgs(int _CurrentDifficulty, int _CurrentLevel, ObdaRo.IImgSet _TaskImg, ATFO_PuzzleLevelStars _PuzzleLevelStars) {
        CurrentDifficulty = _CurrentDifficulty;
        CurrentLevel = _CurrentLevel;
        TaskImg = _TaskImg;
        PuzzleLevelStars = _PuzzleLevelStars;
    }
}

/// <summary>
/// Unpacks the args into the result constructor, which builds its own stars object and keeps only
/// the image ID.
/// </summary>
public class ATFO_ResultFactory : TrainingResultFactory<HA_ATFO_Result, HA_ATFO_Param, ATFO_ResultConstructorArgs, int> {
    public HA_ATFO_Result BuildResult(HA_Patient aPatient, HA_ATFO_Param aParam, ATFO_ResultConstructorArgs extraArgs) {
        return new HA_ATFO_Result(aPatient, aParam, extraArgs.CurrentDifficulty, extraArgs.CurrentLevel, extraArgs.TaskImg, extraArgs.PuzzleLevelStars);
    }
}

/// <summary>
/// Binds the ATFO result, param, factory and name-returner types to the generic result container.
/// </summary>
public class HA_ATFO_Result_Container : TrainingResultContainer<HA_ATFO_Result, HA_ATFO_Param, ATFO_ResultConstructorArgs, ATFO_ResultFactory, ObdaRo.ATFO, int, ObdaRo.ATFOTrainNameReturner, int> {
}
