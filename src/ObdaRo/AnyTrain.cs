/*
 * Shared client for training modules. Each method fills a small request object with the login
 * token, the client version and, where needed, the patient ID, then posts it to the user data
 * server and passes the parsed reply to a callback. Endpoint paths are built from a verb, the
 * module name given by TrainApiNameReturnerType and a suffix, for example "api/save" + "EYEW" +
 * "Param". Every success handler first calls General.UpdateLoginDataAfterAPICall with the reply
 * and then reads its fields. The methods are coroutine enumerators, so no request is made until
 * the caller runs them.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObdaRo
{
    /// <summary>
    /// Request body shared by the modules' continue-data calls. The login token and client version
    /// are copied from the global state when it is constructed, so build it just before sending.
    /// </summary>
    public class AnyTrainGetTrainingContinueDataRequestHelper
    {
        public string LoginToken;
        public string clientVer;
        public string PatientID;
        public AnyTrainGetTrainingContinueDataRequestHelper(HA_Patient patient)
        {
            LoginToken = General.LoginToken;
            clientVer = ClientVer.v;
            PatientID = patient.patientID.ToJsonValue();
        }
    }

    /// <summary>
    /// The new() constraint lets each call create a fresh name returner. The hint is passed through
    /// so a returner could vary the module name per call, though the returners for ATFO and EYEW
    /// ignore it.
    /// </summary>
    public abstract class AnyTrain<TrainParamType, TrainResultType, TrainApiNameReturnerType, TrainAPIApiNameHintType>
        where TrainApiNameReturnerType : TrainApiNameReturner<TrainAPIApiNameHintType>, new()
    {
        public IEnumerator SaveParam(TrainParamType param, TrainAPIApiNameHintType trainAPIApiNameHint, System.Action<HA_DataID> callback)
        {
            // Call API.
            SaveParamRequestHelper request = new SaveParamRequestHelper();
            request.LoginToken = General.LoginToken;
            request.Param = param;
            request.clientVer = ClientVer.v;
            // For ATFO the URL is the user data server followed by "api/saveATFOParam". The ID the
            // server assigns is read from the reply's "ParamID" field.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/save" + new TrainApiNameReturnerType().GetTrainAPIName(trainAPIApiNameHint) + "Param",
                request,
                (JsonData jsonData) => {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    HA_DataID assignedParamID = new HA_DataID(jsonData, "ParamID");
                    callback(assignedParamID);
                },
                ObdaRo.JSON.DefaultErrorHandler
            );
        }

        private class SaveParamRequestHelper
        {
            public string LoginToken;
            public TrainParamType Param;
            public string clientVer;
        }

        /// <summary>
        /// Starts a session with its first result and any extra game points. The callback receives
        /// the session ID, the result ID and the server's BadParallelSession flag.
        /// </summary>
        public IEnumerator SaveNewSession(TrainResultType firstResultOfSession, int additionalSessionGamePoints, HA_Patient patient, TrainAPIApiNameHintType trainAPIApiNameHint, System.Action<HA_DataID, HA_DataID, bool> callback)
        {
            // Call API.
            SaveResultRequestHelper request = new SaveResultRequestHelper();
            request.LoginToken = General.LoginToken;
            request.Result = firstResultOfSession;
            request.AdditionalSessionGamePoints = additionalSessionGamePoints;
            request.clientVer = ClientVer.v;
            request.PatientID = patient.patientID.ToJsonValue();
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/startNew" + new TrainApiNameReturnerType().GetTrainAPIName(trainAPIApiNameHint) + "Session",
                request,
                (JsonData jsonData) => {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    HA_DataID assignedSessionID = new HA_DataID(jsonData, "SessionID");
                    HA_DataID assignedResultID = new HA_DataID(jsonData, "ResultID");
                    bool badParallel = (bool)(jsonData["BadParallelSession"]);
                    callback(assignedSessionID, assignedResultID, badParallel);
                },
                ObdaRo.JSON.DefaultErrorHandler
            );
        }

        /// <summary>
        /// Adds another result to the running session. AdditionalSessionGamePoints is fixed at 0
        /// here, so among these methods extra points are sent only through SaveNewSession.
        /// </summary>
        public IEnumerator SaveResult(TrainResultType resultToSave, HA_Patient patient, TrainAPIApiNameHintType trainAPIApiNameHint, System.Action<HA_DataID, bool> callback)
        {
            // Call API.
            SaveResultRequestHelper request = new SaveResultRequestHelper();
            request.LoginToken = General.LoginToken;
            request.Result = resultToSave;
            request.AdditionalSessionGamePoints = 0;
            request.clientVer = ClientVer.v;
            request.PatientID = patient.patientID.ToJsonValue();
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/saveNew" + new TrainApiNameReturnerType().GetTrainAPIName(trainAPIApiNameHint) + "Result",
                request,
                (JsonData jsonData) => {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    HA_DataID assignedResultID = new HA_DataID(jsonData, "ResultID");
                    bool badParallel = (bool)(jsonData["BadParallelSession"]);
                    callback(assignedResultID, badParallel);
                },
                ObdaRo.JSON.DefaultErrorHandler
            );
        }
        /// <summary>
        /// Used by both SaveNewSession and SaveResult, so both send the same body shape.
        /// </summary>
        private class SaveResultRequestHelper
        {
            public string LoginToken;
            public string PatientID;
            public TrainResultType Result;
            public int AdditionalSessionGamePoints;
            public string clientVer;
        }

        /// <summary>
        /// Static, unlike the save methods, so no instance is needed. NumSessions and SkipSessions
        /// are sent to the server unchanged, and train is passed to each parsed
        /// Session_Result_Overview.
        /// </summary>
        public static IEnumerator GetSessionsOverview(HA_Patient patient, int NumSessions, int SkipSessions, GlobalConst.HA_TrainModule train, TrainAPIApiNameHintType trainAPIApiNameHint, System.Action<int, List<Session_Result_Overview>> callback)
        {
            GetSessionsOverviewRequestHelper request = new GetSessionsOverviewRequestHelper();
            request.PatientID = patient.patientID.ToJsonValue();
            request.NumSessions = NumSessions;
            request.SkipSessions = SkipSessions;
            request.LoginToken = General.LoginToken;
            request.clientVer = ClientVer.v;
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/get" + new TrainApiNameReturnerType().GetTrainAPIName(trainAPIApiNameHint) + "SessionsOverview",
                request,
                (JsonData jsonData) => {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    List<Session_Result_Overview> sessions = new List<Session_Result_Overview>();

                    JsonData rawSessions = jsonData["Sessions"];
                    for (int i = 0; i < rawSessions.Count; i++)
                    {
                        sessions.Add(new Session_Result_Overview(rawSessions[i], train));
                    }

                    // Sorts only when the server sets this flag, using Session_Result_Overview's
                    // own ordering; otherwise the server's order is kept.
                    if ((bool)(jsonData["ClientMustSort"]))
                    {
                        sessions.Sort();
                    }

                    // The count comes from the reply's NumSessions field, not from the length of
                    // the list.
                    callback((int)(jsonData["NumSessions"]), sessions);
                },
                ObdaRo.JSON.DefaultErrorHandler
            );
        }
        private class GetSessionsOverviewRequestHelper
        {
            public string PatientID;
            public int NumSessions;
            public int SkipSessions;
            public string LoginToken;
            public string clientVer;
        }
    }
}
