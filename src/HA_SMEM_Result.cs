/*
 * Records the outcome of one memory-game session for a patient: turns, wrong turns, points,
 * timing, the level played and a snapshot of star values per game mode, difficulty and level. Each
 * tracked setter acts only on a real change, then stamps EndDT with the current time and raises a
 * dirty flag. NeedsSaving reads that flag, and SetIDAfterSave clears it once the store has
 * assigned IDs. A static LitJson exporter defines the saved JSON shape. SMEM_ResultConstructorArgs
 * and SMEM_ResultFactory let generic container code build results, and HA_SMEM_Result_Container
 * binds the generic types for this game.
 */
using System;
using LitJson;
using UnityEngine;

public class HA_SMEM_Result : TrainingResult<HA_SMEM_Param, SMEM_GameMode> {

	static HA_SMEM_Result() {
        // Only the parameter set's ID is written, not its settings. Dates use the round-trip "o"
        // format, and the stars are written as nested arrays by SMEM_PuzzleLevelStars.ToJson.
        JsonMapper.RegisterExporter<HA_SMEM_Result>((res, writer) => {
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

            writer.WritePropertyName("NumTurns");
            writer.Write(res.numTurns);

            writer.WritePropertyName("NumWrongTurns");
            writer.Write(res.numWrongTurns);

            writer.WritePropertyName("CurrentDifficulty");
            writer.Write(res.CurrentDifficulty);

            writer.WritePropertyName("CurrentLevel");
            writer.Write(res.CurrentLevel);

            writer.WritePropertyName("AcquisitionTime");
            writer.Write(res.acquisitionTime);

            writer.WritePropertyName("TaskImgId");
            writer.Write(res.TaskImgId);

            writer.WritePropertyName("PauseDuration");
            writer.Write(res.pauseDuration);

            writer.WritePropertyName("PuzzleLevelStars");
            res.PuzzleLevelStars.ToJson(writer);
            
            writer.WriteObjectEnd();
        });
	}

    /// <summary>
    /// Raised by the constructor and by every tracked change, and cleared only by SetIDAfterSave.
    /// </summary>
    private bool DataSetChanged = false;

    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID) {
        ResultID = newResultID;
        SessionID = sessionID;
        DataSetChanged = false;
    }

    public void SetSessionID(HA_DataID _sessionID) {
        // Moving the result to another session counts as a change: it extends EndDT and marks the
        // result for saving again, provided it has turns.
        if (SessionID != _sessionID) {
            SessionID = _sessionID;
            this.EndDT = DateTime.Now;
            DataSetChanged = true;
        }
    }

    private HA_DataID ResultID;
    private HA_DataID SessionID;
    private HA_DataID PatientID;
    private HA_SMEM_Param Param;

    public int pauseDuration;


    public HA_DataID GetPatientID() {
        return PatientID;
    }

    public HA_SMEM_Param GetParam() {
        return Param;
    }

    private System.DateTime startDT;
	public System.DateTime StartDT {
        get { return startDT; } set {
            // A new start time also stamps EndDT with the current time, so EndDT stays at or after
            // the latest edit.
            if (startDT != value) {
                startDT = value;
                this.EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }
    public System.DateTime GetStartDT() {
        return StartDT;
    }

    private System.DateTime endDT;
    public System.DateTime EndDT {
        get { return endDT; } set {
            // EndDT only moves forward: an earlier or equal value is ignored and leaves the dirty
            // flag untouched. The constructor sets it to DateTime.MinValue, so the first
            // assignment always takes effect.
            if (endDT < value) {
                endDT = value;
                DataSetChanged = true;
            }
        }
    }
    public System.DateTime GetEndDT() {
        return endDT;
    }
    
    private int gamePoints;
    public int GamePoints {
        get { return gamePoints; } set {
            if (gamePoints != value) {
                gamePoints = value;
                this.EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }
    public int GetGamePoints() {
        return gamePoints;
    }

    private int numTurns;
    public int NumTurns {
        get { return numTurns; } set {
            if (numTurns != value) {
                numTurns = value;
                this.EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    private int numWrongTurns;
    public int NumWrongTurns {
        get { return numWrongTurns; } 
        set {
            if (numWrongTurns != value) {
                numWrongTurns = value;
                this.EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    public int GetLevel() {
        return CurrentLevel;
    }

    private int acquisitionTime;
	public int AcquisitionTime {
        get { return acquisitionTime; } 
        set {
            if (acquisitionTime != value) {
                acquisitionTime = value;
                this.EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    public string TaskImgId { get; private set; }
    public SMEM_PuzzleLevelStars PuzzleLevelStars { get; private set; }
    /// <summary>
    /// Two puzzle difficulty counts are possible: amImageImage gives 4, and every other mode gives 2.
    /// </summary>
    public int numPuzzDiff { get {
            return ((Param.AphasiaMode == SMEM_AphasiaMode.amImageImage) ? 4 : 2);
        }
    }

    /// <summary>
    /// Fields are assigned directly, bypassing the tracked setters, so EndDT stays at MinValue
    /// until the first real change. DataSetChanged is raised at the end so a fresh result counts as
    /// unsaved. aPatient and aTaskImg are dereferenced here.
    /// </summary>
    public HA_SMEM_Result(HA_Patient aPatient, HA_SMEM_Param aParam, int aCurrentDifficulty,  int aCurrentLevel, ObdaRo.IImgSet aTaskImg, SMEM_PuzzleLevelStars aPuzzleLevelStars) {
        this.ResultID = new HA_DataID();
        this.SessionID = new HA_DataID();
        this.PatientID = aPatient.patientID;
        this.Param = aParam;
        this.startDT = System.DateTime.MinValue;
        this.endDT = System.DateTime.MinValue;
        this.gamePoints = 0;
        this.numTurns = 0;
        this.numWrongTurns = 0;
        this.CurrentDifficulty = aCurrentDifficulty;
        this.CurrentLevel = aCurrentLevel;
        this.acquisitionTime = 0;
        this.TaskImgId = aTaskImg.GetId();
        this.pauseDuration = 0;
        // Each result keeps its own copy, so a queued result still serializes its own stars.
        this.PuzzleLevelStars = new SMEM_PuzzleLevelStars();
        this.PuzzleLevelStars.SetAllValues(aPuzzleLevelStars);
        
        DataSetChanged = true;
    }

    

    public int GetPuzzleLevelStar(SMEM_GameMode aGame_Mode, int aPuzzDiff, int aLevel) {
        // The valid ranges are game mode 0 to NUM_GAME_MODES-1, difficulty 0 to 3 and level 0 to
        // 7, which matches the star array's shape. Out-of-range indices return 0 instead of
        // throwing, and 0 is also a valid star value.
        if(aGame_Mode >= 0 && aPuzzDiff >= 0 && aLevel >= 0 && (int)aGame_Mode < SMEMConst.NUM_GAME_MODES && aPuzzDiff < 4 && aLevel < 8) {
            return PuzzleLevelStars[(int)aGame_Mode, aPuzzDiff, aLevel];
        }
        return 0;
    }

    public int CurrentPuzzleLevelStarCount {
        get {
            // Reads the star cell for the parameter set's game mode at this result's difficulty
            // and level.
            return GetPuzzleLevelStar(Param.GameMode, CurrentDifficulty, CurrentLevel);
        }
    }



    /// <summary>
    /// toValue: needs to be -1, 0 , 1, 2, 3
    /// </summary>
    public void SetPuzzleLevelStar(SMEM_GameMode aGame_Mode, int aPuzzDiff, int aLevel, int toValue) {
        // Out-of-range indices are silently ignored. SetValue reports whether the cell actually
        // changed, and only then are EndDT and the dirty flag updated.
        if (aGame_Mode >= 0 && aPuzzDiff >= 0 && aLevel >= 0 && (int)aGame_Mode < SMEMConst.NUM_GAME_MODES && aPuzzDiff < 4 && aLevel < 8) {
            bool changed = PuzzleLevelStars.SetValue((int)aGame_Mode, aPuzzDiff, aLevel, toValue);
            if (changed) {
                EndDT = System.DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    public float GetCorrectPercent() {
        float correctPercent = 0;
        if(NumTurns > 0) {
            // Example: 10 turns with 3 wrong gives 100 - 30 = 70. With no turns the result stays
            // 0. More wrong turns than turns would give a negative percentage, which is clamped to
            // 0 below.
            correctPercent = 100 - ((float)NumWrongTurns * 100 / NumTurns);
        }
        if (correctPercent < 0) { correctPercent = 0; }
        
        return correctPercent;
    }

    public bool NeedsSaving() {
        // A result with no turns is never saved, even if other fields changed.
        return DataSetChanged && numTurns > 0;
    }

    public bool IsAssociatedWithPatient(HA_Patient patient) {
        return (this.PatientID == patient.patientID);
    }
	
    public int GetSessionLevel() {
        // Flattens difficulty and level into one index with 8 levels per difficulty: difficulty 2,
        // level 5 gives 21. Difficulties 0 to 3 cover indices 0 to 31, the
        // SMEMConst.NUM_RESULT_LEVELS count.
        return CurrentDifficulty * 8 + CurrentLevel;
    }
}
/*   END ==== HA_SMEM_Result  */


/*
 * BEGIN === SMEM_ResultConstructorArgs
 */
public class SMEM_ResultConstructorArgs {
    /// <summary>
    /// Bundles the extra constructor values for the generic factory signature. The star object is
    /// held by reference here and copied only when the result is built.
    /// </summary>
    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    public ObdaRo.IImgSet TaskImg { get; private set; }
    public SMEM_PuzzleLevelStars PuzzleLevelStars { get; private set; }

    public SMEM_ResultConstructorArgs(int _CurrentDifficulty, int _CurrentLevel, ObdaRo.IImgSet _TaskImg, SMEM_PuzzleLevelStars _PuzzleLevelStars) {
        this.CurrentDifficulty = _CurrentDifficulty;
        this.CurrentLevel = _CurrentLevel;
        this.TaskImg = _TaskImg;
        this.PuzzleLevelStars = _PuzzleLevelStars;
    }
}
/*
 * END === SMEM_ResultConstructorArgs
 */


/*
 * BEGIN === SMEM_ResultFactory
 */
public class SMEM_ResultFactory : TrainingResultFactory<HA_SMEM_Result, HA_SMEM_Param, SMEM_ResultConstructorArgs, SMEM_GameMode> {

    public HA_SMEM_Result BuildResult(HA_Patient aPatient, HA_SMEM_Param aParam, SMEM_ResultConstructorArgs extraArgs) {
        // The result copies the stars in its constructor, so later changes to the args' star
        // object do not reach it.
        return new HA_SMEM_Result(aPatient, aParam, extraArgs.CurrentDifficulty, extraArgs.CurrentLevel, extraArgs.TaskImg, extraArgs.PuzzleLevelStars);
    }
}
/*
 * END === SMEM_ResultFactory
 */

public class HA_SMEM_Result_Container : TrainingResultContainer<HA_SMEM_Result, HA_SMEM_Param, SMEM_ResultConstructorArgs, SMEM_ResultFactory, ObdaRo.SMEM_CMEM, SMEM_GameMode, ObdaRo.SMEM_CMEMTrainNameReturner, SMEM_GameMode> {
    
}
