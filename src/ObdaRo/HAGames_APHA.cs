/*
 * Gives the APHA training three server calls: loading the state needed to continue one module,
 * listing one module's sessions, and reporting a problem with a task. Each request sends a helper
 * object carrying the login token, the client version and a patient or user id. Each success
 * handler first passes the response to General.UpdateLoginDataAfterAPICall, and only then reads it
 * or calls back. The two per-module calls share ModuleRequestHelper, while the problem report uses
 * its own body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace ObdaRo
{
    public class APHATrainNameReturner : TrainApiNameReturner<int>
    {
        /// <summary>
        /// No hint changes the name, so requests that concern a single module have to name it in
        /// the request body.
        /// </summary>
        public string GetTrainAPIName(int ignored)
        {
            return "APHA";
        }
    }

    /// <summary>
    /// The four APHA modules share one API name; the requests that concern one module carry it as
    /// "Module" (APH0..APH3), as each result does.
    /// </summary>
    public class APHA : AnyTrain<HA_APHA_Param, HA_APHA_Result, APHATrainNameReturner, int>
    {
        /// <summary>
        /// Body of both per-module requests; GetTrainingContinueData passes 0 and 0 for the session
        /// counts.
        /// </summary>
        private class ModuleRequestHelper
        {
            public string LoginToken;
            public string clientVer;
            public string PatientID;
            public string Module;
            /// <summary>
            /// Passed through unchanged from GetSessionsOverview's arguments, together with
            /// SkipSessions.
            /// </summary>
            public int NumSessions;
            public int SkipSessions;

            public ModuleRequestHelper(HA_Patient patient, GlobalConst.HA_TrainModule module, int numSessions, int skipSessions)
            {
                LoginToken = General.LoginToken;
                clientVer = ClientVer.v;
                PatientID = patient.patientID.ToJsonValue();
                // The enum member's name is what the server receives as the module.
                Module = module.ToString();
                NumSessions = numSessions;
                SkipSessions = skipSessions;
            }
        }

        /// <summary>
        /// Has no constructor; ReportProblemInAPHATask fills every field with an object
        /// initializer, and it carries a user id where the module requests carry a patient id.
        /// </summary>
        private class ReportProblemRequestHelper
        {
            public string LoginToken;
            public string clientVer;
            public string UserID;
            public int ProblemKind;
            public string Area;
            public int ExerciseNo;
            public string VariantText;
            public string Problem;
        }

        /// <summary>
        /// Loads the patient's saved APHA parameters, game points and the group and exercise of the
        /// module's last result (0 and 0 when the server holds none).
        /// </summary>
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, GlobalConst.HA_TrainModule module, Action<HA_APHA_Param, int, int, int> callback)
        {
            // Errors go to an empty handler, so on failure the callback does not run, while the
            // other two requests here use JSON.DefaultErrorHandler.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getAPHATrainingContinueData",
                new ModuleRequestHelper(patient, module, 0, 0),
                (jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    // GamePoints is read without a check, unlike Group and Exercise below.
                    var gamePoints = (int)jsonData["GamePoints"];
                    // Keys.Contains guards the lookup, so a response without the key gives 0
                    // instead of a failed lookup.
                    int group = jsonData.Keys.Contains("Group") ? JSON.GetInt(jsonData, "Group") : 0;
                    int exercise = jsonData.Keys.Contains("Exercise") ? JSON.GetInt(jsonData, "Exercise") : 0;

                    callback(new HA_APHA_Param(jsonData["Param"], patient), gamePoints, group, exercise);
                },
                (ignoredA, ignoredB) =>
                {
                });
        }

        /// <summary>
        /// The sessions of one APHA module, newest first, as AnyTrain.GetSessionsOverview gives them
        /// for the other trainings.
        /// </summary>
        public static IEnumerator GetSessionsOverview(HA_Patient patient, int NumSessions, int SkipSessions, GlobalConst.HA_TrainModule train, Action<int, List<Session_Result_Overview>> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getAPHASessionsOverview",
                new ModuleRequestHelper(patient, train, NumSessions, SkipSessions),
                (jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    List<Session_Result_Overview> sessions = new List<Session_Result_Overview>();
                    // Each entry is built with the requested module, so every overview in the list
                    // belongs to that module.
                    JsonData rawSessions = jsonData["Sessions"];
                    for (int i = 0; i < rawSessions.Count; i++)
                    {
                        sessions.Add(new Session_Result_Overview(rawSessions[i], train));
                    }
                    // Sorting uses Session_Result_Overview's own ordering and only happens when
                    // the response asks for it; otherwise the server's order is kept.
                    if ((bool)jsonData["ClientMustSort"])
                    {
                        sessions.Sort();
                    }
                    // The count passed first is the response's NumSessions, which need not equal
                    // sessions.Count.
                    callback((int)jsonData["NumSessions"], sessions);
                },
                JSON.DefaultErrorHandler);
        }

        /// <summary>
        /// Sends the problem a user reports with the shown task: the kind (the button pressed), the
        /// exercise, its variant and the user's words.
        /// </summary>
        public static IEnumerator ReportProblemInAPHATask(int problemKind, APHAConst.TargetArea area, int exerciseNo, string variantText, string problem, HA_User user)
        {
            var request = new ReportProblemRequestHelper
            {
                LoginToken = General.LoginToken,
                clientVer = ClientVer.v,
                UserID = user.userID.ToJsonValue(),
                ProblemKind = problemKind,
                Area = area.ToString(),
                ExerciseNo = exerciseNo,
                VariantText = variantText,
                Problem = problem,
            };
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/reportProblemInAPHATask",
                request,
                (jsonData) =>
                {
                    // Nothing is handed back on success, since this request takes no callback.
                    General.UpdateLoginDataAfterAPICall(jsonData);
                },
                JSON.DefaultErrorHandler);
        }
    }
}
