/*
 * Records one training round's counters and derives error percentages from them, with every
 * mutable value held in a Property created by one ObjectHandle. Because writes go through that
 * handle, NeedsSaving reads the handle's state, EndDT is its last change time, and SetIDAfterSave
 * marks it saved. The patient ID, parameter set, level and LevelAvailable object are fixed at
 * construction and are not tracked properties. The static constructor registers a JSON exporter
 * writing the IDs, round-trip timestamps, all counters and the 16-entry availability array.
 */
using System;
using LitJson;
using ChangeTracked; // Import child classes here
using UnityEngine;

public class HA_VISA_Result : TrainingResult<HA_VISA_Param, int>
{
    /// <summary>
    /// Owns every Property below; its state and LastChangedTime drive NeedsSaving, EndDT and the
    /// saved-object check in SetLevelAvailableValues.
    /// </summary>
    private ObjectHandle ChangeTracker;
    private Property<HA_DataID> ResultID;
    private Property<HA_DataID> SessionID;
    private readonly HA_DataID PatientID;
    private readonly HA_VISA_Param Param;
    private Property<DateTime> startDT;
    private Property<int> gamePoints;
    private Property<int> cardsOnMap;
    private Property<int> numCardsToInsert;
    private Property<int> numWrongInsertedCards;
    private Property<int> numWrongRotatedCards;
    private Property<int> numInsertChecks;
    private Property<int> numStepsShortestWay;
    private Property<int> numStepsUserNeeded;
    private Property<int> numWayChecks;

    private readonly int currentLevel;
    /// <summary>
    /// Not a tracked property. The constructor stores the caller's object by reference, so later
    /// changes made through that reference show up here, and SetLevelAvailableValues copies values
    /// into it rather than replacing it.
    /// </summary>
    private VISA_LevelAvailable LevelAvailable;
    private Property<int> pauseDuration;

    static HA_VISA_Result()
    {
        JsonMapper.RegisterExporter<HA_VISA_Result>((res, writer) =>
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("ResultID");
            writer.Write(res.ResultID.Get().ToJsonValue());
            writer.WritePropertyName("SessionID");
            writer.Write(res.SessionID.Get().ToJsonValue());
            writer.WritePropertyName("ParamID");
            writer.Write(res.Param.ParamID.ToJsonValue());
            writer.WritePropertyName("StartDT");
            writer.Write(res.startDT.Get().ToString("o"));
            writer.WritePropertyName("EndDT");
            writer.Write(res.GetEndDT().ToString("o"));
            writer.WritePropertyName("GamePoints");
            writer.Write(res.gamePoints.Get());
            writer.WritePropertyName("CurrentLevel");
            writer.Write(res.CurrentLevel);
            writer.WritePropertyName("PauseDuration");
            writer.Write(res.pauseDuration.Get());
            writer.WritePropertyName("CardsOnMap");
            writer.Write(res.CardsOnMap);
            writer.WritePropertyName("NumCardsToInsert");
            writer.Write(res.NumCardsToInsert);
            writer.WritePropertyName("NumWrongInsertedCards");
            writer.Write(res.NumWrongInsertedCards);
            writer.WritePropertyName("NumWrongRotatedCards");
            writer.Write(res.NumWrongRotatedCards);
            writer.WritePropertyName("NumInsertChecks");
            writer.Write(res.NumInsertChecks);
            writer.WritePropertyName("NumStepsShortestWay");
            writer.Write(res.NumStepsShortestWay);
            writer.WritePropertyName("NumStepsUserNeeded");
            writer.Write(res.NumStepsUserNeeded);
            writer.WritePropertyName("NumWayChecks");
            writer.Write(res.NumWayChecks);
            writer.WritePropertyName("LevelAvailable");
            res.LevelAvailable.ToJson(writer);
            
            writer.WriteObjectEnd();
        });
    }

    /// <summary>
    /// Sets both IDs before MarkAsSaved, so the saved mark comes after these two property writes.
    /// </summary>
    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID _sessionID)
    {
        ResultID.Set(newResultID);
        SessionID.Set(_sessionID);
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
    
    public HA_VISA_Param GetParam()
    {
        return Param;
    }
    
    public DateTime StartDT
    {
        get => startDT.Get();
        set => startDT.Set(value);
    }
    
    public DateTime GetStartDT()
    {
        return startDT.Get();
    }

    /// <summary>
    /// No separate end time is stored; the end is the moment any tracked property last changed.
    /// </summary>
    public DateTime EndDT => ChangeTracker.LastChangedTime;
    
    public DateTime GetEndDT()
    {
        return ChangeTracker.LastChangedTime;
    }

    public int GamePoints
    {
        get => gamePoints.Get();
        set => gamePoints.Set(value);
    }

    public int GetGamePoints()
    {
        return gamePoints.Get();
    }

    public int CardsOnMap
    {
        get => cardsOnMap.Get();
        set => cardsOnMap.Set(value);
    }

    public int NumCardsToInsert
    {
        get => numCardsToInsert.Get();
        set => numCardsToInsert.Set(value);
    }

    public int NumWrongInsertedCards
    {
        get => numWrongInsertedCards.Get();
        set => numWrongInsertedCards.Set(value);
    }

    public int NumWrongRotatedCards
    {
        get => numWrongRotatedCards.Get();
        set => numWrongRotatedCards.Set(value);
    }

    public int NumInsertChecks
    {
        get => numInsertChecks.Get();
        set => numInsertChecks.Set(value);
    }

    public int NumStepsShortestWay
    {
        get => numStepsShortestWay.Get();
        set => numStepsShortestWay.Set(value);
    }

    public int NumStepsUserNeeded
    {
        get => numStepsUserNeeded.Get();
        set => numStepsUserNeeded.Set(value);
    }

    public int NumWayChecks
    {
        get => numWayChecks.Get();
        set => numWayChecks.Set(value);
    }

    public int CurrentLevel => currentLevel;

    public int GetLevel()
    {
        return CurrentLevel;
    }

    /// <summary>
    /// Throws once the handle reports Saved. Otherwise it copies all 16 entries into the existing
    /// availability object and discards the changed-or-not result.
    /// </summary>
    public void SetLevelAvailableValues(VISA_LevelAvailable other)
    {
        if (ChangeTracker.ParentObjectChangedState == State.Saved)
        {
            throw new Exception("Changing a saved object is not allowed.");
        }
        
        LevelAvailable.SetAllValues(other);
    }

    public int PauseDuration
    {
        get => pauseDuration.Get();
        set => pauseDuration.Set(value);
    }

    public HA_VISA_Result(
        HA_Patient aPatient,
        HA_VISA_Param aParam,
        int aCurrentLevel,
        VISA_LevelAvailable aLevelAvailable
    )
    {
        ChangeTracker = new ObjectHandle();
        
        // Every tracked value starts from a fixed default: default-constructed IDs,
        // DateTime.MinValue for the start, and zero for all counters.
        ResultID = ChangeTracker.CreateProperty(new HA_DataID());
        SessionID = ChangeTracker.CreateProperty(new HA_DataID());

        PatientID = aPatient.patientID;
        Param = aParam;

        startDT = ChangeTracker.CreateProperty(DateTime.MinValue);
        gamePoints = ChangeTracker.CreateProperty(0);

        currentLevel = aCurrentLevel;
        pauseDuration = ChangeTracker.CreateProperty(0);

        LevelAvailable = aLevelAvailable;
        cardsOnMap = ChangeTracker.CreateProperty(0);
        numCardsToInsert = ChangeTracker.CreateProperty(0);
        numWrongInsertedCards = ChangeTracker.CreateProperty(0);
        numWrongRotatedCards = ChangeTracker.CreateProperty(0);
        numInsertChecks = ChangeTracker.CreateProperty(0);
        numStepsShortestWay = ChangeTracker.CreateProperty(0);
        numStepsUserNeeded = ChangeTracker.CreateProperty(0);
        numWayChecks = ChangeTracker.CreateProperty(0);
    }
    
    // ------------ TrainingResult 

    public float GetCorrectPercent()
    {
        return 100 - ErrorPercent;
    }

    /// <summary>
    /// Adds wrong insertions and wrong rotations, capped at the number of cards to insert so the
    /// percentage stays at or under 100. For example, 3 wrong insertions plus 2 wrong rotations
    /// with 4 cards gives 4.
    /// </summary>
    private int InsertErrors
    {
        get
        {
            int insertErrors = NumWrongInsertedCards + NumWrongRotatedCards;
            if (insertErrors > NumCardsToInsert)
            {
                insertErrors = NumCardsToInsert;
            }

            return insertErrors;
        }
    }

    /// <summary>
    /// Zero cards to insert yields 0 instead of dividing by zero; 3 errors with 10 cards gives 30.
    /// </summary>
    public float InsertErrorsPercent
    {
        get
        {
            if (NumCardsToInsert == 0)
            {
                return 0;
            }

            return (100.0f * InsertErrors) / NumCardsToInsert;
        }
    }

    /// <summary>
    /// Counts extra steps beyond the shortest path, floored at 0 when the user needed fewer. Unlike
    /// insert errors, it has no upper cap.
    /// </summary>
    private int StepsErrors
    {
        get
        {
            int stepsErrors = NumStepsUserNeeded - NumStepsShortestWay;
            if (stepsErrors < 0)
            {
                stepsErrors = 0;
            }

            return stepsErrors;
        }
    }

    /// <summary>
    /// Zero shortest-way steps yields 0. Taking 25 steps against 20 gives 25, and 35 against 10
    /// gives 250, which is above 100.
    /// </summary>
    public float StepsErrorsPercent
    {
        get
        {
            if (NumStepsShortestWay == 0)
            {
                return 0;
            }

            return (100.0f * StepsErrors) / NumStepsShortestWay;
        }
    }

    /// <summary>
    /// Takes the worse of the two rates and caps it at 100. With 30 and 250 this is 100, so
    /// GetCorrectPercent returns 0; with 30 and 25 it is 30, so GetCorrectPercent returns 70.
    /// </summary>
    public float ErrorPercent => Mathf.Min(Mathf.Max(InsertErrorsPercent, StepsErrorsPercent), 100);

    /// <summary>
    /// Compares only against IsChanged, so any other handle state, including Saved, reports no need
    /// to save.
    /// </summary>
    public bool NeedsSaving()
    {
        return ChangeTracker.ParentObjectChangedState == State.IsChanged;
    }
    
    // ------------ Own stuff

    public bool IsAssociatedWithPatient(HA_Patient patient)
    {
        return PatientID == patient.patientID;
    }

    /// <summary>
    /// Same value as GetLevel and CurrentLevel: the level passed at construction.
    /// </summary>
    public int GetSessionLevel()
    {
        return CurrentLevel;
    }
}
