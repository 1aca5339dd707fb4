/*
 * Holds one VIPL training result: the patient ID, the parameter set, the level played, game
 * points, pause time, counters for dates, trials and three kinds of wrong placement, and a
 * per-level VIPL_FinishedLevel record. Most values sit in Property<T> fields created through one
 * ObjectHandle, and the saving state, the end time and the edit lock are all read from that
 * handle. SetIDAfterSave stores the two IDs and then marks the handle saved. A static LitJson
 * exporter turns an instance into one JSON object with fixed property names.
 */
using System;
using UnityEngine;
using LitJson;
using ChangeTracked;

// VIPs Training in HA Vital
// -------------------------

public class HA_VIPL_Result : TrainingResult<HA_VIPL_Param, int>
{
	/// <summary>
	/// Every Property&lt;T&gt; field below is created from this handle in the constructor; the
	/// readonly fields, currentLevel and FinishedLevel are not. NeedsSaving, EndDT and the lock in
	/// SetFinishedLevelValues all read this handle's state.
	/// </summary>
	private ObjectHandle ChangeTracker = new ObjectHandle();

	private Property<HA_DataID> ResultID;
    private Property<HA_DataID> SessionID;
	/// <summary>
	/// Fixed at construction from the patient's patientID; IsAssociatedWithPatient compares against
	/// it with ==.
	/// </summary>
	private readonly HA_DataID PatientID;
	private readonly HA_VIPL_Param Param;

	private Property<DateTime> startDT;

	private Property<int> gamePoints;
    private Property<int> numDates;
    private Property<int> numWrongTimeErrors;
    private Property<int> numWrongDurationErrors;
    private Property<int> numWrongConnectionErrors;
    private Property<int> trialNo;

    private readonly int currentLevel;
    /// <summary>
    /// Not a tracked property, so changes to it do not go through ChangeTracker. Only
    /// SetFinishedLevelValues updates it, in place, and JSON export writes it as a 14-element
    /// array.
    /// </summary>
    private VIPL_FinishedLevel FinishedLevel;

    private Property<int> pauseDuration;

	/// <summary>
	/// Registers the exporter once for the type, before its first use, so any JsonMapper export of
	/// an HA_VIPL_Result uses this layout. FinishedLevel writes its own array after the last key,
	/// so WriteObjectEnd must come after that call.
	/// </summary>
	static HA_VIPL_Result()
	{
		JsonMapper.RegisterExporter<HA_VIPL_Result>(
			(res, writer) =>
				{
					writer.WriteObjectStart();
					writer.WritePropertyName("ResultID");
					writer.Write(res.ResultID.Get().ToJsonValue());
                    writer.WritePropertyName("SessionID");
                    writer.Write(res.SessionID.Get().ToJsonValue());
					writer.WritePropertyName("ParamID");
					writer.Write(res.Param.ParamID.ToJsonValue());
					writer.WritePropertyName("StartDT");
					// StartDT and EndDT use the round-trip "o" format.
					writer.Write(res.startDT.Get().ToString("o"));
					writer.WritePropertyName("EndDT");
					// EndDT is not stored; it is the tracker's last change time at the moment of
					// export.
					writer.Write(res.GetEndDT().ToString("o"));
					writer.WritePropertyName("GamePoints");
					writer.Write(res.gamePoints.Get());
                    writer.WritePropertyName("CurrentLevel");
                    writer.Write(res.CurrentLevel);
					writer.WritePropertyName("PauseDuration");
					writer.Write(res.pauseDuration.Get());
                    writer.WritePropertyName("NumDates");
                    writer.Write(res.NumDates);
                    writer.WritePropertyName("TrialNo");
                    writer.Write(res.TrialNo);
                    writer.WritePropertyName("NumWrongTimeErrors");
                    writer.Write(res.NumWrongTimeErrors);
                    writer.WritePropertyName("NumWrongDurationErrors");
                    writer.Write(res.NumWrongDurationErrors);
                    writer.WritePropertyName("NumWrongConnectionErrors");
                    writer.Write(res.NumWrongConnectionErrors);
                    writer.WritePropertyName("FinishedLevel");
                    res.FinishedLevel.ToJson(writer);
					writer.WriteObjectEnd();
				});
	}

	/// <summary>
	/// Both IDs are written before MarkAsSaved, so marking saved is the last step. After it,
	/// SetFinishedLevelValues throws while the handle reports State.Saved.
	/// </summary>
	public void SetIDAfterSave(HA_DataID newResultID, HA_DataID _sessionID)
	{
		ResultID.Set(newResultID);
        SessionID.Set(_sessionID);
        
		ChangeTracker.MarkAsSaved();
	}
    /// <summary>
    /// Sets only the session ID, without calling MarkAsSaved.
    /// </summary>
    public void SetSessionID(HA_DataID _sessionID)
    {
        SessionID.Set(_sessionID);
    }

	public HA_DataID GetPatientID()
	{
		return PatientID;
	}

	public HA_VIPL_Param GetParam()
	{
		return Param;
	}

	public DateTime StartDT
	{
        get
        {
            return startDT.Get();
        }
        set
        {
            startDT.Set(value);
        }
	}

	public DateTime GetStartDT()
	{
		return startDT.Get();
	}

	/// <summary>
	/// Derived rather than set: it returns ChangeTracker.LastChangedTime, so it has no setter.
	/// </summary>
	public DateTime EndDT
	{
        get
        {
            return ChangeTracker.LastChangedTime;
        }
	}

	public DateTime GetEndDT()
	{
		return ChangeTracker.LastChangedTime;
	}

	public int GamePoints
	{
        get
        {
            return gamePoints.Get();
        }
        set
        {
            gamePoints.Set(value);
        }
	}

	public int GetGamePoints()
	{
		return gamePoints.Get();
	}

	public int NumDates
	{
        get
        {
            return numDates.Get();
        }
        set
        {
            numDates.Set(value);
        }
	}
    public int NumWrongTimeErrors
    {
        get
        {
            return numWrongTimeErrors.Get();
        }
        set
        {
            numWrongTimeErrors.Set(value);
        }
    }
    public int NumWrongDurationErrors
    {
        get
        {
            return numWrongDurationErrors.Get();
        }
        set
        {
            numWrongDurationErrors.Set(value);
        }
    }
    public int NumWrongConnectionErrors
    {
        get
        {
            return numWrongConnectionErrors.Get();
        }
        set
        {
            numWrongConnectionErrors.Set(value);
        }
    }
    public int TrialNo
    {
        get
        {
            return trialNo.Get();
        }
        set
        {
            trialNo.Set(value);
        }
    }
    /// <summary>
    /// Recomputed on every read from the three counters; 1 time error, 2 duration errors and 0
    /// connection errors give 3.
    /// </summary>
    public int NumErrors
    {
        get
        {
            return NumWrongTimeErrors + NumWrongDurationErrors + NumWrongConnectionErrors;
        }
    }

	/// <summary>
	/// Set once in the constructor; GetLevel and GetSessionLevel return the same value.
	/// </summary>
	public int CurrentLevel
	{
        get
        {
            return currentLevel;
        }
	}

    public int GetLevel()
    {
        return CurrentLevel;
    }

	/// <summary>
	/// Refuses changes once the tracker reports State.Saved. Otherwise it copies all 14 entries of
	/// other into the existing FinishedLevel instance instead of replacing the reference.
	/// </summary>
	public void SetFinishedLevelValues(VIPL_FinishedLevel other)
	{
		if (ChangeTracker.ParentObjectChangedState == State.Saved)
		{
			throw new Exception("Changing a saved object is not allowed.");
		}
		FinishedLevel.SetAllValues(other);
	}

    public int PauseDuration
    {
        set
        {
            pauseDuration.Set(value);
        }
        get
        {
            return pauseDuration.Get();
        }
    }

    /// <summary>
    /// Creates every tracked property with its start value: a new HA_DataID for both IDs,
    /// DateTime.MinValue for the start time and 0 for all counters. aPatient must not be null
    /// because its patientID is read here; aFinishedLevel is kept by reference.
    /// </summary>
    public HA_VIPL_Result(HA_Patient aPatient,
		   HA_VIPL_Param aParam,
           int aCurrentLevel,
           VIPL_FinishedLevel aFinishedLevel)
	{
		PatientID = aPatient.patientID;
		Param = aParam;

		ResultID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());
        SessionID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());
        startDT = ChangeTracker.CreateProperty<DateTime>(DateTime.MinValue);
		gamePoints = ChangeTracker.CreateProperty<int>(0);
        currentLevel = aCurrentLevel;
        pauseDuration = ChangeTracker.CreateProperty<int>(0);
        FinishedLevel = aFinishedLevel;
        numDates = ChangeTracker.CreateProperty<int>(0);
        trialNo = ChangeTracker.CreateProperty<int>(0);
        numWrongTimeErrors = ChangeTracker.CreateProperty<int>(0);
        numWrongDurationErrors = ChangeTracker.CreateProperty<int>(0);
        numWrongConnectionErrors = ChangeTracker.CreateProperty<int>(0);
	}

    /// <summary>
    /// Percentage of dates without errors, computed in float as 100 minus errors times 100 over
    /// dates. With 6 dates and 2 errors this is 100 - 200/6, about 66.7. More errors than dates
    /// give a negative value, which is clamped to 0, and zero dates return 0 without dividing.
    /// </summary>
    public float GetCorrectPercent()
    {
        float retValue = 0;
        if (numDates.Get() > 0)
        {
           retValue = 100f - (100f * NumErrors / numDates.Get());
        }
        if (retValue < 0)
            retValue = 0;
        return retValue;
    }

    /// <summary>
    /// True only in the IsChanged state; State.Saved and any other state report false.
    /// </summary>
    public bool NeedsSaving()
	{
		return ChangeTracker.ParentObjectChangedState == State.IsChanged;
	}

	public bool IsAssociatedWithPatient(HA_Patient patient)
	{
		return this.PatientID == patient.patientID;
	}

	public int GetSessionLevel()
	{
		return CurrentLevel;
	}
}
