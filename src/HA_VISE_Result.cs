/*
 * Records one VISE puzzle attempt for a patient and exports it as JSON through a LitJson exporter
 * registered in the static constructor. The constructor fixes patient, param, difficulty, level
 * and task image, copies the star table and marks the new result changed. Most setters mark it
 * changed only when the value really differs, and they push EndDT forward, which never moves back.
 * SetIDAfterSave stores the server IDs and clears the change mark.
 */
using System;
using LitJson;

/// <summary>
/// The result of one VISE puzzle (pairs, or the Basics dots). Setters track changes so that
/// NeedsSaving can report them; a result is saved only once the patient made a choice.
/// </summary>
public class HA_VISE_Result : TrainingResult<HA_VISE_Param, int> {

    static HA_VISE_Result() {
        JsonMapper.RegisterExporter<HA_VISE_Result>((res, writer) => {
            writer.WriteObjectStart();
            writer.WritePropertyName("ResultID");
            writer.Write(res.ResultID.ToJsonValue());
            writer.WritePropertyName("SessionID");
            writer.Write(res.SessionID.ToJsonValue());
            writer.WritePropertyName("ParamID");
            writer.Write(res.Param.ParamID.ToJsonValue());
            writer.WritePropertyName("StartDT");
            // Unset dates are exported as DateTime.MinValue in round-trip format.
            writer.Write(res.startDT.ToString("o"));
            writer.WritePropertyName("EndDT");
            writer.Write(res.endDT.ToString("o"));
            writer.WritePropertyName("GamePoints");
            writer.Write(res.gamePoints);
            writer.WritePropertyName("CurrentDifficulty");
            // Written as the enum's int value, not its name.
            writer.Write((int)res.CurrentDifficulty);
            writer.WritePropertyName("CurrentLevel");
            writer.Write(res.CurrentLevel);
            writer.WritePropertyName("Level");
            writer.Write(res.GetSessionLevel());
            writer.WritePropertyName("CorrectPercent");
            writer.Write(res.GetCorrectPercent());
            writer.WritePropertyName("TaskImgId");
            writer.Write(res.TaskImgId);
            writer.WritePropertyName("NumWrongChoices");
            writer.WriteArrayStart();
            // These are the per-mode counts, not the sum that NumWrongChoices returns.
            foreach (int num in res.numWrongChoices) writer.Write(num);
            writer.WriteArrayEnd();
            writer.WritePropertyName("BasicsNumDots");
            writer.Write(res.BasicsNumDots);
            writer.WritePropertyName("BasicsNumWrongChoicesMemorize");
            writer.Write(res.BasicsNumWrongChoicesMemorize);
            writer.WritePropertyName("BasicsNumWrongChoicesNormal");
            writer.Write(res.BasicsNumWrongChoicesNormal);
            writer.WritePropertyName("BasicsSolutionTimeMemorize");
            writer.Write(res.BasicsSolutionTimeMemorize);
            writer.WritePropertyName("BasicsSolutionTimeNormal");
            writer.Write(res.BasicsSolutionTimeNormal);
            writer.WritePropertyName("PauseDuration");
            writer.Write(res.pauseDuration);
            writer.WritePropertyName("PuzzleLevelStars");
            res.PuzzleLevelStars.ToJson(writer);
            writer.WriteObjectEnd();
        });
    }

    private bool DataSetChanged = false;
    private HA_DataID ResultID;
    private HA_DataID SessionID;
    private HA_DataID PatientID;
    private HA_VISE_Param Param;

    /// <summary>
    /// A plain field: assigning it neither marks the result changed nor moves EndDT.
    /// </summary>
    public int pauseDuration;

    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID) {
        ResultID = newResultID;
        SessionID = sessionID;
        DataSetChanged = false;
    }

    public void SetSessionID(HA_DataID _sessionID) {
        // HA_DataID != compares ID strings, so assigning an equal session ID changes nothing.
        if (SessionID != _sessionID) {
            SessionID = _sessionID;
            EndDT = DateTime.Now;
            // A new session ID marks the result changed, so it is saved again once a choice has
            // been made.
            DataSetChanged = true;
        }
    }

    public HA_VISE_Param GetParam() {
        return Param;
    }

    private DateTime startDT;
    public DateTime StartDT {
        get { return startDT; }
        set {
            // Assigning the same start time leaves the result unchanged.
            if (startDT != value) {
                startDT = value;
                // This runs even the first time: endDT starts at MinValue, so now is always later
                // and the EndDT setter takes it.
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
            // An equal time is dropped too and leaves the change mark untouched.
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
                // Example: setting 10 points twice marks the result only the first time.
                gamePoints = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    private bool userDidMakeChoice;
    public bool UserDidMakeChoice {
        get { return userDidMakeChoice; }
        set {
            // Unlike the other setters this assigns and marks even an unchanged value, and setting
            // false also marks it, though NeedsSaving then still refuses.
            userDidMakeChoice = value;
            EndDT = DateTime.Now;
            DataSetChanged = true;
        }
    }

    /// <summary>
    /// Wrong pairs, counted per play mode (VISE_Playmode order).
    /// </summary>
    private int[] numWrongChoices = new int[4];
    public int NumWrongChoices {
        get {
            int sum = 0;
            // Example: counts {1, 0, 2, 0} give 3.
            foreach (int num in numWrongChoices) sum += num;
            return sum;
        }
    }
    public void IncNumWrongChoices(VISEConst.VISE_Playmode mode) {
        // The mode's int value indexes a four-slot array, so values 0 to 3 work and higher ones
        // throw IndexOutOfRangeException.
        numWrongChoices[(int)mode]++;
        EndDT = DateTime.Now;
        DataSetChanged = true;
    }

    /// <summary>
    /// Auto-properties: writing them does not mark the result changed or move EndDT, so they are
    /// saved with the next marked change.
    /// </summary>
    public int BasicsNumDots { get; set; }
    public int BasicsNumWrongChoicesMemorize { get; set; }
    public int BasicsNumWrongChoicesNormal { get; set; }
    public int BasicsSolutionTimeMemorize { get; set; }
    public int BasicsSolutionTimeNormal { get; set; }

    public VISEConst.VISE_Difficulty CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    /// <summary>
    /// The level within the difficulty; GetSessionLevel gives the number across difficulties.
    /// </summary>
    public int GetLevel() {
        return CurrentLevel;
    }

    public int GetGamePoints() {
        return GamePoints;
    }

    public string TaskImgId { get; private set; }
    public VISE_PuzzleLevelStars PuzzleLevelStars { get; private set; }

    public HA_VISE_Result(HA_Patient aPatient, HA_VISE_Param aParam, VISEConst.VISE_Difficulty aCurrentDifficulty, int aCurrentLevel, ObdaRo.IImgSet aTaskImg, VISE_PuzzleLevelStars aPuzzleLevelStars) {
        ResultID = new HA_DataID();
        SessionID = new HA_DataID();
        PatientID = aPatient.patientID;
        Param = aParam;
        startDT = DateTime.MinValue;
        endDT = DateTime.MinValue;
        CurrentDifficulty = aCurrentDifficulty;
        CurrentLevel = aCurrentLevel;
        // Math, money and Basics puzzles have no image set.
        TaskImgId = (aTaskImg != null) ? aTaskImg.GetId() : "";
        // Each result keeps its own copy, so a queued result still serializes its own stars.
        PuzzleLevelStars = new VISE_PuzzleLevelStars();
        PuzzleLevelStars.SetAllValues(aPuzzleLevelStars);
        // A new result counts as changed at once, so it is saved as soon as the patient makes a
        // choice.
        DataSetChanged = true;
    }

    public int CurrentPuzzleLevelStarCount {
        get { return PuzzleLevelStars[(int)CurrentDifficulty, CurrentLevel]; }
    }

    public void SetPuzzleLevelStar(VISEConst.VISE_Difficulty aDifficulty, int aLevel, int toValue) {
        // Writes only into this result's copy; an equal value leaves everything unchanged.
        if (PuzzleLevelStars[(int)aDifficulty, aLevel] != toValue) {
            PuzzleLevelStars[(int)aDifficulty, aLevel] = toValue;
            EndDT = DateTime.Now;
            DataSetChanged = true;
        }
    }

    /// <summary>
    /// Correct choices against all choices: the pairs (or dots) of the puzzle against the pairs plus
    /// the wrong choices. For example, 4 pairs with 1 wrong pair give 80.
    /// </summary>
    public float GetCorrectPercent() {
        int numCorrect;
        int numWrong;
        if (CurrentDifficulty == VISEConst.VISE_Difficulty.Basics) {
            numCorrect = BasicsNumDots;
            // Example: 5 dots with 1 wrong memorize choice and 1 wrong normal choice give 5 * 100
            // / 7, about 71.4.
            numWrong = BasicsNumWrongChoicesMemorize + BasicsNumWrongChoicesNormal;
        } else {
            // Half the button count, by integer division, gives the number of pairs.
            numCorrect = VISEConst.PUZZLE_GAME_BTN_COUNT[CurrentLevel] / 2;
            numWrong = NumWrongChoices;
        }
        // With no choices counted at all, the result is 0 rather than a division by zero.
        if (numCorrect + numWrong <= 0) return 0;
        // The float cast comes before the multiplication, so the quotient keeps its fraction.
        return (float)numCorrect * 100 / (numCorrect + numWrong);
    }

    public bool NeedsSaving() {
        // Both conditions are needed: changes made before the first choice stay pending until
        // UserDidMakeChoice becomes true.
        return DataSetChanged && userDidMakeChoice;
    }

    public bool IsAssociatedWithPatient(HA_Patient patient) {
        // Compares ID strings through HA_DataID ==.
        return PatientID == patient.patientID;
    }

    /// <summary>
    /// 8 levels per difficulty, Basics first: Easy level 3 gives 11.
    /// </summary>
    public int GetSessionLevel() {
        return (int)CurrentDifficulty * VISEConst.NUM_LEVELS_PER_DIFF + CurrentLevel;
    }
}

public class VISE_ResultConstructorArgs {
    public VISEConst.VISE_Difficulty CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    public ObdaRo.IImgSet TaskImg { get; private set; }
    public VISE_PuzzleLevelStars PuzzleLevelStars { get; private set; }

    public VISE_ResultConstructorArgs(VISEConst.VISE_Difficulty _CurrentDifficulty, int _CurrentLevel, ObdaRo.IImgSet _TaskImg, VISE_PuzzleLevelStars _PuzzleLevelStars) {
        CurrentDifficulty = _CurrentDifficulty;
        CurrentLevel = _CurrentLevel;
        TaskImg = _TaskImg;
        // Keeps the caller's star object; the result constructor copies its values.
        PuzzleLevelStars = _PuzzleLevelStars;
    }
}

public class VISE_ResultFactory : TrainingResultFactory<HA_VISE_Result, HA_VISE_Param, VISE_ResultConstructorArgs, int> {
    public HA_VISE_Result BuildResult(HA_Patient aPatient, HA_VISE_Param aParam, VISE_ResultConstructorArgs extraArgs) {
        return new HA_VISE_Result(aPatient, aParam, extraArgs.CurrentDifficulty, extraArgs.CurrentLevel, extraArgs.TaskImg, extraArgs.PuzzleLevelStars);
    }
}

/// <summary>
/// Binds the VISE result, param, factory and training types into one container.
/// </summary>
public class HA_VISE_Result_Container : TrainingResultContainer<HA_VISE_Result, HA_VISE_Param, VISE_ResultConstructorArgs, VISE_ResultFactory, ObdaRo.VISE, int, ObdaRo.VISETrainNameReturner, int> {
}
