/*
 * Records one EYEW scene played by a patient: scene number, seed, repetition count, difficulty,
 * points, and counts of questions seen, correct answers and "don't know" answers, each also
 * counted for questions with sound. Every setter that changes a value moves EndDT forward to now
 * and marks the record as changed. NeedsSaving combines that flag with the question count. After a
 * save, SetIDAfterSave stores the server IDs and clears the flag. The static exporter writes all
 * fields for LitJson, with the parameter written as its ID.
 */
using System;
using UnityEngine;
using LitJson;
using HAExtensionMethods;
using ObdaRo;

//--------------------------------------------------------------------------------------------------

public class HA_EYEW_Result : TrainingResult<HA_EYEW_Param, int>
{
    /// <summary>
    /// Set by the constructor and by every setter that changes a value. Only SetIDAfterSave clears
    /// it.
    /// </summary>
    bool DataSetChanged;
    HA_DataID ResultID;
    HA_DataID SessionID;
    HA_DataID PatientID;
    HA_EYEW_Param Param;
    DateTime startDT;
    DateTime endDT;
    int gamePoints;
    int numQuestionsSeen;
    int numQuestionsWithSoundSeen;
    int numCorrectAnswers;
    int numCorrectAnswersWithSound;
    int numAnswersDontKnow;
    int numAnswersDontKnowWithSound;
    int idSceneUsed;
    public int RandSeed { get; private set; }
    public int repetition { get; private set; }
    public int CurrentDifficulty { get; private set; }

    //--------------------------------------------------------------------------------------------------

    static HA_EYEW_Result()
    {
        // Param must be set, because its ID is written in place of the object. Dates use the
        // round-trip "o" format.
        JsonMapper.RegisterExporter<HA_EYEW_Result>((result, writer) =>
       {
           writer.WriteObjectStart();

           writer.WritePropertyName("ResultID");
           writer.Write(result.ResultID.ToJsonValue());

           writer.WritePropertyName("SessionID");
           writer.Write(result.SessionID.ToJsonValue());

           writer.WritePropertyName("ParamID");
           writer.Write(result.Param.ParamID.ToJsonValue());


           writer.WritePropertyName("StartDT");
           writer.Write(result.startDT.ToString("o"));

           writer.WritePropertyName("EndDT");
           writer.Write(result.endDT.ToString("o"));

           writer.WritePropertyName("GamePoints");
           writer.Write(result.gamePoints);

           writer.WritePropertyName("NumQuestionsSeen");
           writer.Write(result.numQuestionsSeen);


           writer.WritePropertyName("NumQuestionsWithSoundSeen");
           writer.Write(result.numQuestionsWithSoundSeen);


           writer.WritePropertyName("NumCorrectAnswers");
           writer.Write(result.numCorrectAnswers);

           writer.WritePropertyName("NumCorrectAnswersWithSound");
           writer.Write(result.numCorrectAnswersWithSound);


           writer.WritePropertyName("NumAnswersDontKnow");
           writer.Write(result.numAnswersDontKnow);

           writer.WritePropertyName("NumAnswersDontKnowWithSound");
           writer.Write(result.numAnswersDontKnowWithSound);


           writer.WritePropertyName("IdSceneUsed");
           writer.Write(result.idSceneUsed);

           writer.WritePropertyName("RandSeed");
           writer.Write(result.RandSeed);

           writer.WritePropertyName("Repetition");
           writer.Write(result.repetition);

           writer.WritePropertyName("CurrentDifficulty");
           writer.Write(result.CurrentDifficulty);

           writer.WriteObjectEnd();
       });
    }

    //--------------------------------------------------------------------------------------------------

    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID)
    {
        ResultID = newResultID;
        SessionID = sessionID;

        // The stored state now matches what was saved, so NeedsSaving returns false until the next
        // change.
        DataSetChanged = false;
    }

    //--------------------------------------------------------------------------------------------------

    public void SetSessionID(HA_DataID _sessionID)
    {
        // Only an actual change marks the result and updates EndDT.
        if (SessionID != _sessionID)
        {
            SessionID = _sessionID;

            EndDT = DateTime.Now;
            DataSetChanged = true;
        }
    }

    //--------------------------------------------------------------------------------------------------

    public HA_DataID GetPatientID()
    {
        return PatientID;
    }

    //--------------------------------------------------------------------------------------------------

    public HA_EYEW_Param GetParam()
    {
        return Param;
    }

    //--------------------------------------------------------------------------------------------------

    public DateTime StartDT
    {
        get { return startDT; }
        set
        {
            // Setting the start also stamps EndDT with the current time.
            if (startDT != value)
            {
                startDT = value;

                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    //--------------------------------------------------------------------------------------------------

    public DateTime GetStartDT()
    {
        return startDT;
    }

    public DateTime EndDT
    {
        get { return endDT; }
        set
        {
            // EndDT only moves forward: an earlier or equal time is ignored and does not mark a
            // change. Because the constructor sets MinValue, the first real time is always
            // accepted.
            if (endDT < value)
            {
                endDT = value;
                DataSetChanged = true;
            }
        }
    }

    //--------------------------------------------------------------------------------------------------

    public DateTime GetEndDT()
    {
        return endDT;
    }

    //--------------------------------------------------------------------------------------------------

    public int GamePoints
    {
        get { return gamePoints; }
        set
        {
            if (gamePoints != value)
            {
                gamePoints = value;

                // Every counting setter follows this pattern: an unchanged value does nothing,
                // while a change stamps EndDT and marks the result for saving.
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    //--------------------------------------------------------------------------------------------------

    public int GetGamePoints()
    {
        return gamePoints;
    }

    //--------------------------------------------------------------------------------------------------

    public int NumQuestionsSeen
    {
        get { return numQuestionsSeen; }
        set
        {
            if (numQuestionsSeen != value)
            {
                numQuestionsSeen = value;

                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    //--------------------------------------------------------------------------------------------------

    public int NumQuestionsWithSoundSeen
    {
        get { return numQuestionsWithSoundSeen; }
        set
        {
            if (numQuestionsWithSoundSeen != value)
            {
                numQuestionsWithSoundSeen = value;

                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    //--------------------------------------------------------------------------------------------------

    public int NumCorrectAnswers
    {
        get { return numCorrectAnswers; }
        set
        {
            if (numCorrectAnswers != value)
            {
                numCorrectAnswers = value;

                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    //--------------------------------------------------------------------------------------------------

    public int NumCorrectAnswersWithSound
    {
        get { return numCorrectAnswersWithSound; }
        set
        {
            if (numCorrectAnswersWithSound != value)
            {
                numCorrectAnswersWithSound = value;

                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    //--------------------------------------------------------------------------------------------------

    public float GetCorrectPercent()
    {
        // Share of correct answers among all questions seen, with sound and silent questions
        // counted together. For example, 7 of 8 gives 87.5, which CorrectPercent rounds to 88.
        // With no questions seen, the float division gives NaN or infinity.
        return NumCorrectAnswers * 100.0f / NumQuestionsSeen;
    }
    public int CorrectPercent
        { get { return Mathf.RoundToInt(GetCorrectPercent()); } }

    //--------------------------------------------------------------------------------------------------

    public int NumAnswersDontKnow
    {
        get { return numAnswersDontKnow; }
        set
        {
            if (numAnswersDontKnow != value)
            {
                numAnswersDontKnow = value;

                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    //--------------------------------------------------------------------------------------------------

    public int NumAnswersDontKnowWithSound
    {
        get { return numAnswersDontKnowWithSound; }
        set
        {
            if (numAnswersDontKnowWithSound != value)
            {
                numAnswersDontKnowWithSound = value;

                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    //--------------------------------------------------------------------------------------------------

    public int IdSceneUsed
        { get { return idSceneUsed; } }

    //--------------------------------------------------------------------------------------------------

    public HA_EYEW_Result(HA_Patient aPatient, HA_EYEW_Param aParam, 
        int aCurrentDifficulty, EYEWDataSaver.EYEW_Environment_Tuple aIdSceneUsed,
        int aRepetition, int aRandSeed)
    {
        // IDs start unset and both dates start at MinValue. The result is marked as changed from
        // the start, but NeedsSaving stays false until a question is seen.
        ResultID = new HA_DataID();
        SessionID = new HA_DataID();
        PatientID = aPatient.patientID;

        //Param
        this.Param = aParam;

        startDT = DateTime.MinValue;
        endDT = DateTime.MinValue;

        gamePoints = 0;

        numQuestionsSeen = 0;
        numQuestionsWithSoundSeen = 0;
        
        numCorrectAnswers = 0;
        numCorrectAnswersWithSound = 0;

        numAnswersDontKnow = 0;
        numAnswersDontKnowWithSound = 0;
        
        //value from Exercise
        idSceneUsed = aIdSceneUsed.asInt;
        RandSeed = aRandSeed;
        repetition = aRepetition;
        CurrentDifficulty = aCurrentDifficulty;
        DataSetChanged = true;
    }

    //--------------------------------------------------------------------------------------------------

    public bool NeedsSaving()
    {
        // A scene left before any question is never saved, however many other values changed.
        return DataSetChanged && NumQuestionsSeen > 0 ;
    }

    //--------------------------------------------------------------------------------------------------

    public int GetLevel()
    {
        // Always 1. GetSessionLevel reports the difficulty instead.
        return 1;
    }

    //--------------------------------------------------------------------------------------------------
    public bool IsAssociatedWithPatient(HA_Patient patient)
    {
        return PatientID == patient.patientID;
    }

    //--------------------------------------------------------------------------------------------------

    public int GetSessionLevel()
    {
        return CurrentDifficulty;
    }
}
