/*
 * Records the counts of one VIME round: card rotations, second choices, errors by kind, game
 * points and pause time, along with the level and level availability it was played with. Most
 * mutable values are Property fields created from one ObjectHandle. Its change state and
 * LastChangedTime supply NeedsSaving and EndDT. Saving is gated three ways: the handle must report
 * a change, rotations must be above 0, and DoSave must be true. DoSave can only switch on once
 * rotations exist, and afterwards rotations can't fall back to 0. A static constructor registers
 * the LitJson exporter used when results are sent.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ChangeTracked;
using LitJson;

[SuppressMessage("ReSharper", "CheckNamespace")]
public class HA_VIME_Result : TrainingResult<HA_VIME_Param, int> {

    /// <summary>
    /// Owns every Property field below; its state is what NeedsSaving and SetLevelAvailableValues
    /// check.
    /// </summary>
    private ObjectHandle ChangeTracker;

    private Property<HA_DataID> ResultID;
    private Property<HA_DataID> SessionID;
    private readonly HA_DataID PatientID;
    private readonly HA_VIME_Param Param;
    private Property<DateTime> startDT;
    private Property<int> gamePoints;
    private Property<int> numCardsOnDeck;
    private Property<int> numRotates;
    private Property<int> numSecondChoices;
    private Property<int> numErrorsCategoryMatch;
    private Property<int> numErrorsSecondChoice;
    private Property<int> numErrorsPlaceholder;
    private readonly int currentLevel;
    /// <summary>
    /// The constructor stores the caller's object itself, not a copy. Later changes the caller
    /// makes to that object, such as VIMEDataSaver unlocking a level, also appear in this result's
    /// exported array.
    /// </summary>
    private VIME_LevelAvailable LevelAvailable;
    private Property<int> pauseDuration;
        
    /// <summary>
    /// A plain bool outside the tracker, guarded by the DoSave setter so it can only go from false
    /// to true.
    /// </summary>
    private bool doSave;

    static HA_VIME_Result() {
        // JSON Serialization for HA_VIME_Result class
        // Used in VIMEDataSaver.Save_VIME_Result()
        JsonMapper.RegisterExporter<HA_VIME_Result>((res, writer) => {
            writer.WriteObjectStart();
            writer.WritePropertyName("ResultID");
            writer.Write(res.ResultID.Get().ToJsonValue());
            writer.WritePropertyName("SessionID");
            writer.Write(res.SessionID.Get().ToJsonValue());
            writer.WritePropertyName("ParamID");
            writer.Write(res.Param.ParamID.ToJsonValue());
            writer.WritePropertyName("StartDT");
            // Dates use the round-trip "o" format.
            writer.Write(res.startDT.Get().ToString("o"));
            writer.WritePropertyName("EndDT");
            // EndDT is not stored; it is the tracker's last change time at the moment of export.
            writer.Write(res.EndDT.ToString("o"));
            writer.WritePropertyName("GamePoints");
            writer.Write(res.gamePoints.Get());
            writer.WritePropertyName("CurrentLevel");
            writer.Write(res.CurrentLevel);
            writer.WritePropertyName("PauseDuration");
            writer.Write(res.pauseDuration.Get());
            writer.WritePropertyName("NumCardsOnDeck");
            writer.Write(res.NumCardsOnDeck);
            
            writer.WritePropertyName("NumRotates");
            writer.Write(res.NumRotates);
            writer.WritePropertyName("NumSecondChoices");
            writer.Write(res.NumSecondChoices);
            
            writer.WritePropertyName("NumErrorsCategoryMatch");
            writer.Write(res.NumErrorsCategoryMatch);
            writer.WritePropertyName("NumErrorsSecondChoice");
            writer.Write(res.numErrorsSecondChoice.Get());
            writer.WritePropertyName("NumErrorsPlaceholder");
            writer.Write(res.numErrorsPlaceholder.Get());
            
            writer.WritePropertyName("LevelAvailable");
            // Writes the 24 availability flags as a JSON array directly as this property's value.
            res.LevelAvailable.ToJson(writer);

            writer.WriteObjectEnd();
        });
    }

    /// <summary>
    /// Called once the result has been stored. MarkAsSaved runs after both ID updates, so the saved
    /// state is the last one recorded.
    /// </summary>
    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID _sessionID) {
        ResultID.Set(newResultID);
        SessionID.Set(_sessionID);
        ChangeTracker.MarkAsSaved();
    }

    public void SetSessionID(HA_DataID _sessionID) {
        SessionID.Set(_sessionID);
    }

    public HA_DataID GetPatientID() {
        return PatientID;
    }
    public HA_VIME_Param GetParam() {
        return Param;
    }

    public DateTime StartDT {
        get { return startDT.Get(); }
        set { startDT.Set(value); }
    }

    public DateTime GetStartDT() => startDT.Get();

    /// <summary>
    /// Moves forward whenever a tracked property changes, so it reflects the last update to the
    /// round.
    /// </summary>
    public DateTime EndDT => GetEndDT();

    public DateTime GetEndDT() {
        return ChangeTracker.LastChangedTime;
    }

    public int GamePoints {
        get { return gamePoints.Get(); }
        set { gamePoints.Set(value); }
    }
    public int GetGamePoints() {
        return gamePoints.Get();
    }

    public int NumCardsOnDeck {
        get { return numCardsOnDeck.Get(); }
        set { numCardsOnDeck.Set(value); }
    }

    public int NumRotates {
        get { return numRotates.Get(); }
        set
        {
            // Keeps the rotations condition of NeedsSaving true once a result has been marked for
            // saving.
            if (value <= 0 && doSave)
                throw new Exception("Can't set this to 0 once a result it marked for saving.");
            numRotates.Set(value);
        }
    }
    public int NumSecondChoices {
        get { return numSecondChoices.Get();}
        set { numSecondChoices.Set(value); }
    }

    public int NumErrorsCategoryMatch {
        get { return numErrorsCategoryMatch.Get(); }
        set { numErrorsCategoryMatch.Set(value); }
    }
    public int NumErrorsSecondChoice {
        get { return numErrorsSecondChoice.Get(); }
        set { numErrorsSecondChoice.Set(value); }
    }
    public int NumErrorsPlaceholder {
        get { return numErrorsPlaceholder.Get(); }
        set { numErrorsPlaceholder.Set(value); }
    }
    /// <summary>
    /// Example: 2 category errors, 1 second-choice error and 0 placeholder errors give 3.
    /// </summary>
    public int NumErrors => NumErrorsCategoryMatch + NumErrorsSecondChoice + NumErrorsPlaceholder;

    /// <summary>
    /// contains the number of grey cards (from deck or No-More-Match) turned around, plus the number of primary cards turned around for choosing the second alternative if requested
    /// </summary>
    public int NumActions => NumRotates + NumSecondChoices;

    public int CurrentLevel => currentLevel;

    public int GetLevel() => currentLevel;

    public void SetLevelAvailableValues(VIME_LevelAvailable other) {
        // Blocks changes after MarkAsSaved; before that, the values of other are copied into the
        // shared LevelAvailable object.
        if (ChangeTracker.ParentObjectChangedState == State.Saved)
            throw new Exception("Changing a saved object is not allowed.");
        LevelAvailable.SetAllValues(other);
    }

    public int PauseDuration {
        get { return pauseDuration.Get(); }
        set { pauseDuration.Set(value); }
    }

    // ReSharper disable once InconsistentNaming
    public bool DoSave {
        get { return doSave; }
        set {
            // Setting the current value again is a no-op, so assigning false while still false
            // does not throw.
            if (doSave == value)
                return;
            if (value == false)
                throw new Exception("Can't set this to false once it was set to true.");
            // Enforces the same rule as NumRotates from the other side: a round with no rotations
            // can never be marked for saving.
            if (numRotates.Get() <= 0)
                throw new Exception("Can't set this to true for a task that has 0 rotations.");
            doSave = value;
        }
    }

    public HA_VIME_Result(HA_Patient aPatient, HA_VIME_Param aParam, int aCurrentLevel, VIME_LevelAvailable aLevelAvailable) {

        ChangeTracker = new ObjectHandle();
        ResultID = ChangeTracker.CreateProperty(new HA_DataID());
        SessionID = ChangeTracker.CreateProperty(new HA_DataID());
        PatientID = aPatient.patientID;
        Param = aParam;
        // StartDT stays at MinValue until the caller sets it.
        startDT = ChangeTracker.CreateProperty(DateTime.MinValue);
        gamePoints = ChangeTracker.CreateProperty(0);
        currentLevel = aCurrentLevel;
        pauseDuration = ChangeTracker.CreateProperty(0);
        LevelAvailable = aLevelAvailable;

        numCardsOnDeck = ChangeTracker.CreateProperty(0);
        numRotates = ChangeTracker.CreateProperty(0);
        numSecondChoices = ChangeTracker.CreateProperty(0);

        numErrorsCategoryMatch = ChangeTracker.CreateProperty(0);
        numErrorsSecondChoice = ChangeTracker.CreateProperty(0);
        numErrorsPlaceholder = ChangeTracker.CreateProperty(0);

        doSave = false;
    }

    /// <summary>
    /// Example: 10 rotations and 3 errors give 100 - 300/10 = 70. With 12 errors the result is -20,
    /// which is clamped to 0. With 0 rotations the result is 0. The float math keeps fractions: 3
    /// errors in 7 rotations give about 57.14.
    /// </summary>
    public float GetCorrectPercent() {
        float result = 0;
        // Prevent division by 0
        if (NumRotates > 0) result = 100f - 100f * NumErrors / NumRotates;

        // Clamp result to minimum of 0
        if (result < 0) result = 0;

        return result;
    }

    public bool NeedsSaving() {
        // All three are needed: unsaved changes, at least one rotation, and the DoSave flag.
        return ChangeTracker.ParentObjectChangedState == State.IsChanged && numRotates.Get() > 0 && doSave;
    }

    public bool IsAssociatedWithPatient(HA_Patient patient) {
        return PatientID == patient.patientID;
    }

    /// <summary>
    /// The level fixed at construction, not any level the saver moves to afterwards.
    /// </summary>
    public int GetSessionLevel() => CurrentLevel;

}
