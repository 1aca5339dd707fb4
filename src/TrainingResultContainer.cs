using System.Collections;
using System.Collections.Generic;
using System;
using HAExtensionMethods;
using LitJson;
//generic result container class it takes 
// ResultType - the concrete type of the result class derived from TrainingResult
// ParamType - the concrete type of the param class derived from TrainingParam
// ConstructorExtraArgsType - extra constructing pararmeters for the result (params given to the concrete training module )
// TrainingResultFactoryType - the concrete type of the result factory because c# can't create instances of generics like the result from this container 
// WWWHelperType - the concrete type of the http helper to send results to the server 
// ParamExtraArgsType - extra constructing pararmeters for the param from which the result will be derived (params from the concrete training key provider,menu class)
// TrainApiNameReturnerType - only needed to get the type of the static field of the inherited concrete training calls 
// TrainAPIApiNameHintType - only needed to get the type of the static field of the inherited concrete training calls 
//There is no concrete result container really needed because this generic is just the data 
//the calling functionality is located in the concrete trainings modules (which call ObdaRo for instance).
//The REASON  for this inefficient approach is: 
//some useful functionality for all result sets but these functions needs the concrete type of the result set generic. Of cause its not possible to just build a generic instance of this container, becuase the magic work would be done in the concrete result factory expecting the concrete param factory as well operating on the concrete result generic param.
//I wasn't able to find a nice OOD approach to solve this problem
public class TrainingResultContainer<ResultType,ParamType,ConstructorExtraArgsType,TrainingResultFactoryType,WWWHelperType,ParamExtraArgsType,TrainApiNameReturnerType,TrainAPIApiNameHintType> where ResultType : TrainingResult<ParamType, ParamExtraArgsType> where ParamType :TrainingParam<ParamExtraArgsType> where TrainingResultFactoryType: TrainingResultFactory<ResultType,ParamType,ConstructorExtraArgsType,ParamExtraArgsType>, new() where WWWHelperType : ObdaRo.AnyTrain<ParamType,ResultType,TrainApiNameReturnerType,TrainAPIApiNameHintType>, new() where TrainApiNameReturnerType: ObdaRo.TrainApiNameReturner<TrainAPIApiNameHintType>,new()
{
    /// <summary>
    /// Kept in creation order; Last() and CorrectPercentLastLevel rely on the newest result being
    /// at the end.
    /// </summary>
    protected List<ResultType> Results = new List<ResultType>();

    //the current session ID, which isn't necessarily the id of this container. On the client side a Training session of a specific module and param/game mode isn't saved until the first result of this container gets saved.
    private HA_DataID sessionID = new HA_DataID();

    /// <summary>
    /// Set for the whole length of a save pass, and left true if the pass throws partway.
    /// </summary>
    bool InSaveAll = false;

    /// <summary>
    /// Attempts saving all unsaved Results to the server.
    /// @param currentSessionsTotalGamePoints Gampoints of this Session To create summary at the end of every trainingsession
    /// </summary>
    public IEnumerator SaveAlleUnsaved(int currentSessionsTotalGamePoints,TrainAPIApiNameHintType trainAPIApiNameHint)
    {
        //start of the process indicated by flag to avoid multiple execution by slower server or too fast clients (on slower/faster devices for instance)
        if (InSaveAll)
        {
            // The running pass saves the results added meanwhile too: its loop reads Count anew.
            yield break;
        }
        InSaveAll = true;
     


        //All http stuff has to be made generic, otherwise copy pasting this chunk AND the correcsponding php scripts for each module is necessary. 
        //Because I didn't want to write and maintain 24x*3 scripts I am generifying this.

        //the whole result syncion stuff is magic. the php stuff consists of at least 5 nested levels. 
        //so that, like, so many different errors doing nonsense could currently occure that debugging, testing, error handling and verification is almost impossible.
        //hint: there are two different training session IDs, Training Session IDs, one from client and one from the server.
        //seems like not all data of the sessions are send properly to the server.
        //recursive WWW requests are neccessary, because multiple sessions (aka results) could have happened after a sync.


        for (int i = 0; i < Results.Count; i++)
        {
            ResultType res = Results[i];

            if (res.NeedsSaving())
            {
                HA_Patient patient = UserDataSaver.instance.choosenUser.patient;
                ParamType param = res.GetParam();
                // The param is saved first, so that the result refers to a saved param ID.
                if (param.NeedsSaving())
                {
                    yield return new WWWHelperType().SaveParam(param, trainAPIApiNameHint, param.SetIDAfterSave);
                }
                // The first result saved starts the server session. The server adds the points of
                // the session's results itself, so the session's points beyond them (those carried
                // in) go with it. A failed request leaves the result unsaved for the next pass.
                if (sessionID.IsUnset())
                {
                    int additionalSessionGamePoints = currentSessionsTotalGamePoints;
                    foreach (ResultType unsaved in Results)
                    {
                        if (unsaved.NeedsSaving())
                        {
                            additionalSessionGamePoints -= unsaved.GetGamePoints();
                        }
                    }
                    yield return new WWWHelperType().SaveNewSession(res, additionalSessionGamePoints, patient, trainAPIApiNameHint, (HA_DataID newSessionID, HA_DataID newResultID, bool badParallelSession) =>
                    {
                        sessionID = newSessionID;
                        res.SetIDAfterSave(newResultID, sessionID);
                    });
                }
                else
                {
                    // The result names the running session it belongs to.
                    res.SetSessionID(sessionID);
                    yield return new WWWHelperType().SaveResult(res, patient, trainAPIApiNameHint, (HA_DataID newResultID, bool badParallelSession) =>
                    {
                        res.SetIDAfterSave(newResultID, sessionID);
                    });
                }
            }
            else
            {
                // Saved results still yield once, so each result costs at least one frame.
                yield return null;
            }

        }
        InSaveAll = false;

        yield return null;
}


    /// <summary>
    ///After a result is created from the concrete factory, it should always be added to the result contianer with this function.
    /// </summary>
    public ResultType CreateAndAppendResult( HA_Patient aPatient, ParamType aParam, ConstructorExtraArgsType constructorExtraArgs)
    {

        if (aParam == null)
        {
            //because of now new versions are provided from the server (nope ,Oo) a param is mandatory for every result container 
            throw new NullReferenceException("param can't be null here");
        }
       

        //factories are magic. to wrap the concrete param and construct correctly the concrete result wrt result-container we have no direct instance of the result factory.    
        //However the instance must act like one
        ResultType res= new TrainingResultFactoryType().BuildResult(aPatient, aParam, constructorExtraArgs);        
        Results.Add(res);
        return res;
    }


    public int Count()
    {
        return Results.Count;
    }

    /// <summary>
    /// Throws on an empty container; check Count() first.
    /// </summary>
    public ResultType Last()
    {
        return Results[Results.Count-1];
    }

    /// <summary>
    /// Throws on an empty container, unlike FirstStartTime, which returns DateTime.MinValue.
    /// </summary>
    public ResultType First()
    {
        return Results[0];
    }
    
    /// <summary>
    /// The start time of this session, can be used for EventLogging.
    /// </summary>
    public DateTime FirstStartTime
    {
        get
        {
            if (Results == null || Results.Count == 0)
            {
                return DateTime.MinValue;
            }
            return First().GetStartDT();
        }
    }

    /// <summary>
    /// Calculates the Average percent correctness of all training results which refer to the same level as the most recent/last one.
    /// </summary>
    public float CorrectPercentLastLevel
    {
        // Averages only the trailing run of results at the newest level: levels 1,2,2 with 60% and
        // 80% on the last two give 70%. With no results it returns 0.
        get
        {
            float sum = 0.0f;
            int numItems = 0;
            if (Results.Count > 0)
            {
                int i = Results.Count - 1;
                int levelToProcess = Results[i].GetLevel();
                while (i >= 0 && Results[i].GetLevel()== levelToProcess)
                {
                    sum += Results[i].GetCorrectPercent();
                    ++numItems;
                    --i;
                }
            }
            if (numItems > 0)
            {
                sum /= numItems;
            }
            return sum;
        }
    }

    /// <summary>
    /// Removes all results for patients other than given patient.
    /// </summary>
    public void OnlyKeepResultsForThisPatient(HA_Patient patient)
    {
        // Results for any other patient are removed for good, saved or not.
        Results.RemoveAll(res => !res.IsAssociatedWithPatient(patient));
    }
    

    /// <summary>
    /// Clearing the session ID makes the next save start a new server session.
    /// </summary>
    public void ForceTrainingSessionRestart()
    {
        sessionID = new HA_DataID();
    }   
    
}
