/*
 * HA_VISP_Result records one training round for a patient under a given param, level and
 * level-availability object. Its mutable values are ChangeTracked properties created from one
 * ObjectHandle, whose state drives NeedsSaving and whose LastChangedTime serves as the end time.
 * The static constructor registers a LitJson exporter for the round. VISP_ResultFactory builds
 * results from a VISP_ResultConstructorArgs bundle carrying level and availability, and
 * HA_VISP_Result_Container plugs result, param, args and factory into the generic training-result
 * container. After a server save, SetIDAfterSave stores the returned IDs and marks the handle
 * saved.
 */
using System;
using LitJson;


public class HA_VISP_Result
        : TrainingResult<HA_VISP_Param, int>
{
    /// <summary>
    /// Shared tracker for this result. Each ChangeTracked.Property field below is created from it
    /// in the constructor, so one handle state covers all of them.
    /// </summary>
    private ChangeTracked.ObjectHandle ChangeTracker;
    private ChangeTracked.Property<HA_DataID> ResultID, SessionID; //the SessionID is here because all results in a session can share the same session ID. They are no longer used as primary key
    /// <summary>
    /// PatientID and Param are fixed at construction. Param is kept by reference and supplies
    /// ParamID to the exporter, so it must be non-null when the result is serialized.
    /// </summary>
    private readonly HA_DataID PatientID;
    private readonly HA_VISP_Param Param;

    private ChangeTracked.Property<System.DateTime> startDT;
    private ChangeTracked.Property<int> gamePoints;
    private ChangeTracked.Property<int> numItems;
    private ChangeTracked.Property<int> numWrongGroupErrors;
    private ChangeTracked.Property<int> numMissedGroupErrors;
    
    private ChangeTracked.Property<int> numWrongLetters;
    private ChangeTracked.Property<int> numWrongWords;
    private ChangeTracked.Property<int> numUnusedLetters;
    /// <summary>
    /// The level is readonly and not change-tracked, so a round played at another level needs a new
    /// result object.
    /// </summary>
    private readonly int currentLevel;
    /// <summary>
    /// Only the reference passed to the constructor is kept and it is not tracked.
    /// SetLevelAvailableValues overwrites its contents in place, so every other holder of the same
    /// object sees the change.
    /// </summary>
    private VISP_LevelAvailable LevelAvailable;
    private ChangeTracked.Property<int> pauseDuration;

    //====================================
    //Result specific StaticContructor
    static HA_VISP_Result()
    {
        JsonMapper.RegisterExporter<HA_VISP_Result>(
            (HA_VISP_Result res, JsonWriter writer) =>
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("ResultID");     writer.Write(res.ResultID.Get().ToJsonValue());
                writer.WritePropertyName("SessionID");    writer.Write(res.SessionID.Get().ToJsonValue());
                writer.WritePropertyName("ParamID");      writer.Write(res.Param.ParamID.ToJsonValue());
                // "o" is the round-trip ISO 8601 format, so the exported text keeps full
                // precision.
                writer.WritePropertyName("StartDT");      writer.Write(res.startDT.Get().ToString("o"));
                // EndDT is not stored anywhere; it is the tracker's LastChangedTime at the moment
                // of export.
                writer.WritePropertyName("EndDT");        writer.Write(res.GetEndDT().ToString("o"));
                writer.WritePropertyName("GamePoints");   writer.Write(res.gamePoints.Get());
                writer.WritePropertyName("CurrentLevel"); writer.Write(res.CurrentLevel);
                writer.WritePropertyName("PauseDuration"); writer.Write(res.pauseDuration.Get());
                writer.WritePropertyName("NumItems");     writer.Write(res.NumItems);
                writer.WritePropertyName("NumWrongGroupErrors"); writer.Write(res.NumWrongGroupErrors);
                writer.WritePropertyName("NumMissedGroupErrors"); writer.Write(res.NumMissedGroupErrors);
                writer.WritePropertyName("NumWrongLetters");writer.Write(res.NumWrongLetters);
                writer.WritePropertyName("NumWrongWords");  writer.Write(res.NumWrongWords);
                writer.WritePropertyName("NumUnusedLetters");writer.Write(res.NumUnusedLetters);
                // LevelAvailable writes its own JSON straight into the writer, so its value is
                // nested under this property name.
                writer.WritePropertyName("LevelAvailable"); res.LevelAvailable.ToJson(writer);

                writer.WriteObjectEnd();
            });
    }

    /// <summary>
    /// Called once the server has stored the result. MarkAsSaved runs after both Set calls, so it
    /// is the last step and also covers the new IDs.
    /// </summary>
    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID _sessionID)
    {
        ResultID.Set(newResultID);
        SessionID.Set(_sessionID);
        ChangeTracker.MarkAsSaved();
    }
    
    /// <summary>
    /// Updates only the session ID and leaves the saved mark untouched.
    /// </summary>
    public void SetSessionID(HA_DataID _sessionID)
    {
        SessionID.Set(_sessionID);
    }

    public HA_DataID GetPatientID() { return PatientID; }

    public HA_VISP_Param GetParam() { return this.Param; }

    
    /// <summary>
    /// Until a caller sets it, StartDT keeps the DateTime.MinValue given in the constructor.
    /// </summary>
    public System.DateTime StartDT
    {
        get { return startDT.Get(); }
        set { startDT.Set(value); }
    }
    public System.DateTime GetStartDT()
    {
        return startDT.Get();
    }

    public System.DateTime EndDT
    {
        get { return ChangeTracker.LastChangedTime; }
    }
    public System.DateTime GetEndDT()
    {
        return ChangeTracker.LastChangedTime;
    }

    public int GamePoints
    {
        get { return gamePoints.Get(); }
        set { gamePoints.Set(value); }
    }
    public int GetGamePoints()
    {
        return gamePoints.Get();
    }

    public int NumItems
    {
        get { return numItems.Get(); }
        set { numItems.Set(value); }
    }

    public int NumWrongGroupErrors
    {
        get { return numWrongGroupErrors.Get(); }
        set { numWrongGroupErrors.Set(value); }
    }

    public int NumMissedGroupErrors
    {
        get { return numMissedGroupErrors.Get(); }
        set { numMissedGroupErrors.Set(value); }
    }

    public int NumWrongLetters
    {
        get { return numWrongLetters.Get(); }
        set { numWrongLetters.Set(value); }
    }

    public int NumWrongWords
    {
        get { return numWrongWords.Get(); }
        set { numWrongWords.Set(value); }
    }

    
    public int NumUnusedLetters
    {
        get { return numUnusedLetters.Get(); }
        set { numUnusedLetters.Set(value); }
    }

    /// <summary>
    /// The error count adds group errors and wrong words, but counts unused letters at most once
    /// and leaves out wrong letters. Example: 2 wrong-group, 1 missed-group, 0 wrong words and 3
    /// unused letters give 2 + 1 + 0 + 1 = 4.
    /// </summary>
    public int NumErrors
    {
        get
        {
            int unusedChars = (numUnusedLetters.Get() > 0) ? 1 : 0;
            return numWrongGroupErrors.Get() + numMissedGroupErrors.Get() + numWrongWords.Get() + unusedChars;
        }
    }

    public int CurrentLevel
    {
        get { return currentLevel;}
    }
    public int GetLevel()
    {
        return CurrentLevel; //Level is constant
    }

    /// <summary>
    /// Allowed only while the handle is not in the Saved state; a saved result throws instead of
    /// being changed.
    /// </summary>
    public void SetLevelAvailableValues(VISP_LevelAvailable other)
    {
        if (ChangeTracker.ParentObjectChangedState != ChangeTracked.State.Saved)
        {
            LevelAvailable.SetAllValues(other);
        }
        else
        {
            throw new Exception("Changing a saved object is not allowed.");
        }
    }

    public int PauseDuration
    {
        get { return pauseDuration.Get(); }
        set { pauseDuration.Set(value); }
    }

    /// <summary>
    /// aPatient must be non-null because its patientID is read here. Counters and pause start at 0,
    /// both IDs start as new unset HA_DataID values, and the start time starts at
    /// DateTime.MinValue.
    /// </summary>
    public HA_VISP_Result(HA_Patient aPatient, HA_VISP_Param aParam, int aCurrentLevel, VISP_LevelAvailable aLevelAvailable)
    {
        ChangeTracker = new ChangeTracked.ObjectHandle();
        ResultID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());
        SessionID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());
        PatientID = aPatient.patientID;
        Param = aParam;
        startDT = ChangeTracker.CreateProperty<System.DateTime>(DateTime.MinValue);
        gamePoints = ChangeTracker.CreateProperty<int>(0);
        currentLevel = aCurrentLevel;
        pauseDuration = ChangeTracker.CreateProperty<int>(0);
        LevelAvailable = aLevelAvailable; // nur die Referenz wird gespeichert
        numItems = ChangeTracker.CreateProperty<int>(0);
        numWrongGroupErrors = ChangeTracker.CreateProperty<int>(0);
        numMissedGroupErrors = ChangeTracker.CreateProperty<int>(0);
        numWrongLetters = ChangeTracker.CreateProperty<int>(0);
        numWrongWords = ChangeTracker.CreateProperty<int>(0);
        numUnusedLetters = ChangeTracker.CreateProperty<int>(0);
    }

    /// <summary>
    /// Because ErrorPercent stays between 0 and 100, this also stays between 0 and 100.
    /// </summary>
    public float GetCorrectPercent()
    {
        return 100 - ErrorPercent;
    }
    /// <summary>
    /// The result is float, capped at 100, and 0 when there are no items, which also avoids a
    /// division by zero. Example: 3 errors in 12 items give 100 * 3 / 12 = 25; 15 errors in 12
    /// items give 125, which is capped to 100.
    /// </summary>
    public float ErrorPercent
    {
        get
        {
            float errorPercent = 0;
            if (NumItems > 0)
            {
                errorPercent = 100f * NumErrors / NumItems;
                if (errorPercent > 100) { errorPercent = 100; }
            }
            return errorPercent;
        }
    }

    //***** Methods from HANETworkResult
    public bool NeedsSaving() { return ChangeTracker.ParentObjectChangedState == ChangeTracked.State.IsChanged; }
    public bool IsAssociatedWithPatient(HA_Patient patient) { return PatientID == patient.patientID; }
    /// <summary>
    /// The session level is the constructor level, the same value as CurrentLevel and GetLevel.
    /// </summary>
    public int GetSessionLevel()
    {
        return CurrentLevel;
    }
}

//const definitions package into one object
public class VISP_ResultConstructorArgs
{
    /// <summary>
    /// Both values are set only by the constructor. VISPDataSaver passes its live levelAvailable
    /// object, so results share it.
    /// </summary>
    public int CurrentLevel { get; private set; }
    public VISP_LevelAvailable LevelAvailable { get; private set; }

    public VISP_ResultConstructorArgs(int _CurrentLevel, VISP_LevelAvailable _LevelAvailable)
    {
        CurrentLevel = _CurrentLevel;
        LevelAvailable = _LevelAvailable;
    }
}

/// <summary>
/// The factory is used by the generic result container to build each result from the patient, the
/// param and this bundle.
/// </summary>
public class VISP_ResultFactory : TrainingResultFactory<HA_VISP_Result, HA_VISP_Param, VISP_ResultConstructorArgs, int>
{
    public HA_VISP_Result BuildResult(HA_Patient aPatient, HA_VISP_Param aParam, VISP_ResultConstructorArgs extraArgs)
    {
        return new HA_VISP_Result(aPatient, aParam, extraArgs.CurrentLevel, extraArgs.LevelAvailable);
    }
}

/// <summary>
/// The class has no body of its own; its generic arguments bind the VISP result, param, args and
/// factory types to the shared container logic.
/// </summary>
public class HA_VISP_Result_Container
    : TrainingResultContainer<HA_VISP_Result, HA_VISP_Param, VISP_ResultConstructorArgs, VISP_ResultFactory, ObdaRo.VISP, int, ObdaRo.VISPTrainNameReturner, int>
{
}
