/*
 * Records the outcome of one training round: item and error counts, game points, pause time, the
 * level played and the set of unlocked levels. Most values live in Property objects created by one
 * ObjectHandle, which knows whether anything changed since the last save and when. NeedsSaving
 * reads that state, SetIDAfterSave marks the result as saved, and EndDT is simply the time of the
 * last tracked change. ErrorPercent is what VIATDataSaver compares with the level thresholds. A
 * LitJson exporter turns a result into the JSON object that is sent for saving.
 */
using LitJson;
using System;
using ChangeTracked;
using UnityEngine;

public class HA_VIAT_Result : TrainingResult<HA_VIAT_Param, int>
{
    /// <summary>
    /// Every Property below is created from this handle, so setting any of them changes the
    /// handle's state and last-change time.
    /// </summary>
    private ObjectHandle ChangeTracker;

    private Property<HA_DataID> ResultID;
    private Property<HA_DataID> SessionID;
    readonly private HA_DataID PatientID;
    /// <summary>
    /// Exported only through its ParamID, so the param must be saved first or the result refers to
    /// an unset ID.
    /// </summary>
    readonly private HA_VIAT_Param Param;
    private Property<DateTime> startDT;
    private Property<int> gamePoints;

	//new statistics
    private Property<int> numItems;
    private Property<int> numErrorsWrongChoice;
    private Property<int> numErrorsItemMissed;

    /// <summary>
    /// Fixed at construction: a result always describes the level it was created for.
    /// </summary>
    readonly private int currentLevel;
    /// <summary>
    /// This is a plain field, not a tracked Property, so changes to it do not move the change state
    /// or EndDT.
    /// </summary>
    private VIAT_LevelAvailable LevelAvailable;

    private Property<int> pauseDuration;

    static HA_VIAT_Result()
    {
        JsonMapper.RegisterExporter<HA_VIAT_Result>((res, writer) =>
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("ResultID");
            writer.Write(res.ResultID.Get().ToJsonValue());
            writer.WritePropertyName("SessionID");
            writer.Write(res.SessionID.Get().ToJsonValue());
            writer.WritePropertyName("ParamID");
            writer.Write(res.Param.ParamID.ToJsonValue());
            writer.WritePropertyName("StartDT");
            // The "o" format is the round-trip ISO 8601 form, so the date keeps its full precision
            // and kind.
            writer.Write(res.startDT.Get().ToString("o"));
            writer.WritePropertyName("EndDT");
            writer.Write(res.EndDT.ToString("o"));
            writer.WritePropertyName("GamePoints");
            writer.Write(res.gamePoints.Get());
            writer.WritePropertyName("CurrentLevel");
            writer.Write(res.CurrentLevel);
            writer.WritePropertyName("PauseDuration");
            writer.Write(res.pauseDuration.Get());

            writer.WritePropertyName("NumItems");
            writer.Write(res.NumItems);
            writer.WritePropertyName("NumErrorsWrongChoice");
            writer.Write(res.NumErrorsWrongChoice);
            writer.WritePropertyName("NumErrorsItemMissed");
            writer.Write(res.NumErrorsItemMissed);

            writer.WritePropertyName("LevelAvailable");
            // Writes the availability as a nested array of 14 bools inside the result object.
            res.LevelAvailable.ToJson(writer);


            writer.WriteObjectEnd();
        });
    }

    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID _sessionID)
    {
		ResultID.Set(newResultID);
        SessionID.Set(_sessionID);
        // After this, NeedsSaving is false until a tracked property changes again.
        ChangeTracker.MarkAsSaved();
    }
    public void SetSessionID(HA_DataID _sessionID)
    {
        SessionID.Set(_sessionID);
    }
    public HA_DataID GetPatientID()
    {
        return PatientID;
    }
    public HA_VIAT_Param GetParam()
    {
        return Param;
    }
    public DateTime StartDT { get { return startDT.Get(); } set { startDT.Set(value); } }
    public DateTime GetStartDT()
    {
        return startDT.Get();
    }
    /// <summary>
    /// There is no separate end field: the end is whenever the last tracked value was set.
    /// </summary>
    public DateTime EndDT { get { return GetEndDT(); } }
    public DateTime GetEndDT()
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
    public int NumErrorsWrongChoice
    {
        get { return numErrorsWrongChoice.Get(); }
        set { numErrorsWrongChoice.Set(value); }
    }
    public int NumErrorsItemMissed
    {
        get { return numErrorsItemMissed.Get(); }
        set { numErrorsItemMissed.Set(value); }
    }
    public int NumErrors
    {
        // Total errors are the wrong picks plus the missed items, for example 2 + 1 = 3.
        get { return numErrorsWrongChoice.Get() + numErrorsItemMissed.Get(); }
    }
    public int CurrentLevel
    {
        get { return currentLevel; }
    }
    public int GetLevel()
    {
        return currentLevel;
    }

    // This is an interface method - so don't remove
    public void SetLevelAvailableValues(VIAT_LevelAvailable other)
    {
        // Throws once the result has been saved, because the availability would otherwise drift
        // from what was stored.
        if (ChangeTracker.ParentObjectChangedState == State.Saved)
            throw new Exception("Changing a saved object is not allowed.");
        LevelAvailable.SetAllValues(other);

    }
    public int PauseDuration
    {
        get
        {
            return pauseDuration.Get();
        }
        set
        {
            pauseDuration.Set(value);
        }
    }
    public HA_VIAT_Result(global::HA_Patient aPatient, HA_VIAT_Param aParam, int aCurrentLevel, VIAT_LevelAvailable aLevelAvailable)
    {
        // The handle must exist first, because every Property is created through it.
        ChangeTracker = new ObjectHandle();
        ResultID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());
        SessionID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());
        PatientID = aPatient.patientID;
        Param = aParam;
        // The start stays at DateTime.MinValue until a caller sets StartDT.
        startDT = ChangeTracker.CreateProperty<DateTime>(DateTime.MinValue);
        gamePoints = ChangeTracker.CreateProperty<int>(0);

        // new values
        currentLevel = aCurrentLevel;
        pauseDuration = ChangeTracker.CreateProperty<int>(0);
        LevelAvailable = aLevelAvailable;
        numItems = ChangeTracker.CreateProperty<int>(0);
        numErrorsWrongChoice = ChangeTracker.CreateProperty<int>(0);
        numErrorsItemMissed = ChangeTracker.CreateProperty<int>(0);

    }

    public float GetCorrectPercent()
    {
        // With 20 items and 3 errors, ErrorPercent is 15 and this gives 85. If errors exceed items
        // the result would be negative, so it is clamped to 0.
        float correct = 100 - ErrorPercent;
        if (correct < 0f)
            correct = 0f;

        return correct;
    }

    public float ErrorPercent
    {
        get
        {
            var perc = 0f;
            // With no items the error rate counts as 0%, which also avoids dividing by zero. The
            // 100f makes the division float, so 3 of 20 gives 15, not 0.
            if (NumItems > 0)
                perc = 100f * NumErrors / NumItems;
            return perc;
        }
    }

    public bool NeedsSaving()
    {
        // Only the IsChanged state needs saving; a freshly built or already saved result does not.
        return ChangeTracker.ParentObjectChangedState == State.IsChanged;
    }

    public bool IsAssociatedWithPatient(HA_Patient patient)
    {
        return PatientID == patient.patientID;
    }

    public int GetSessionLevel()
    {
        return CurrentLevel;
    }

}
