/*
 * Coroutines that send vision screening and training requests and hand the parsed replies to
 * callers through callbacks. For each request, a private helper object bundles the login token,
 * client version and request-specific fields, and is passed to a JSON call along with a success
 * lambda and an error handler. Every success lambda first passes the reply to
 * General.UpdateLoginDataAfterAPICall, then extracts fields by name. The result-image and e-mail
 * methods chain two requests: they fetch a screening report token, then call a separate server
 * with it. VISE and VISP extend AnyTrain with a fixed API name and add continue-data requests;
 * VISP also checks words against an online dictionary.
 */
using System.Collections;
using LitJson;
using UnityEngine;

namespace ObdaRo
{

    public class VISC
    {
        public static int TotalTouchCount;

        private class SaveParamRequestHelper
        {
            public string LoginToken;
            public HA_VISC_Param Param;

            public string clientVer;

            /// <summary>
            /// The login token and client version are read when this object is built, so the
            /// request carries the values current at that moment.
            /// </summary>
            public SaveParamRequestHelper(HA_VISC_Param _Param)
            {
                LoginToken = General.LoginToken;
                Param = _Param;
                clientVer = ClientVer.v;
            }
        }

        private class SaveResultRequestHelper
        {
            public string LoginToken;
            public string PatientID;
            public HA_VISC_Result Result;

            public string clientVer;

            /// <summary>
            /// The patient ID is converted with ToJsonValue before it is placed in the request.
            /// </summary>
            public SaveResultRequestHelper(HA_Patient patient, HA_VISC_Result _Result)
            {
                LoginToken = General.LoginToken;
                PatientID = patient.patientID.ToJsonValue();
                Result = _Result;
                clientVer = ClientVer.v;
            }
        }

        private class GetVISCContinueDataRequestHelper
        {
            public string LoginToken;
            public string clientVer;
            public string PatientID;

            public GetVISCContinueDataRequestHelper(HA_Patient patient)
            {
                LoginToken = General.LoginToken;
                PatientID = patient.patientID.ToJsonValue();
                clientVer = ClientVer.v;
            }
        }

        /// <summary>
        /// Unlike the other request helpers, this one and the e-mail helper carry no login token.
        /// They identify the report only by its token, and take the language from the patient's
        /// speech setting.
        /// </summary>
        private class GetVISCResultImgRequestHelper
        {
            public string Lang;
            public string ViscScreeningReportToken;

            public string clientVer;

            public GetVISCResultImgRequestHelper(HA_Patient patient, string _ViscScreeningReportToken)
            {
                Lang = patient.speech;
                ViscScreeningReportToken = _ViscScreeningReportToken;
                clientVer = ClientVer.v;
            }
        }

        private class SendVISCResultPDFViaEMailRequestHelper
        {
            public string Lang;
            public string ViscScreeningReportToken;
            public string DstEMail;

            public string clientVer;

            public SendVISCResultPDFViaEMailRequestHelper(HA_Patient patient, string _ViscScreeningReportToken, string _DstEMail)
            {
                Lang = patient.speech;
                ViscScreeningReportToken = _ViscScreeningReportToken;
                DstEMail = _DstEMail;
                clientVer = ClientVer.v;
            }
        }
        /// <summary>
        /// Reads "ParamID" from the reply into an HA_DataID. Failures go to
        /// JSON.DefaultErrorHandler, and the callback is called only from the success lambda.
        /// </summary>
        public static IEnumerator SaveParam(HA_VISC_Param param, System.Action<HA_DataID> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/screening/saveVISCParam",
                new SaveParamRequestHelper(param),
                (JsonData jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    HA_DataID paramID = new HA_DataID(jsonData, "ParamID");
                    callback(paramID);
                },
                JSON.DefaultErrorHandler);
        }
        public static IEnumerator SaveResult(HA_VISC_Result resultToSave, HA_Patient patient, System.Action<HA_DataID> callback)
        {
            // The endpoint depends on the screening in the result: the string form of
            // CurrentScreening is inserted between "saveVISC" and "Result".
            string wwwScriptFilename = APIServerAddrs.UserDataServer() + "api/screening/saveVISC" + resultToSave.CurrentScreening.ToString() + "Result";

            yield return JSON.wwwJSONRequestJSONResponse(
                wwwScriptFilename,
                new SaveResultRequestHelper(patient, resultToSave),
                (JsonData jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    HA_DataID resultID = new HA_DataID(jsonData, "ResultID");
                    callback(resultID);
                },
                JSON.DefaultErrorHandler);
        }

        public static IEnumerator GetSessionsOverview(HA_Patient patient, System.Action<VISC_AllSessionsOverview> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/screening/getVISCSessionsOverview",
                new GetVISCContinueDataRequestHelper(patient),
                (JsonData jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    // The server decides whether the client must sort the sessions. The flag is
                    // passed on to the overview together with the Results and NormNames arrays.
                    bool clientMustSort = (bool)jsonData["ClientMustSort"];
                    VISC_AllSessionsOverview result = new VISC_AllSessionsOverview(jsonData["Results"], jsonData["NormNames"], clientMustSort);
                    callback(result);
                },
                JSON.DefaultErrorHandler);
        }

        public static IEnumerator GetScreeningContinueData(HA_Patient patient, System.Action<HA_VISC_Param> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/screening/getVISCScreeningContinueData",
                new GetVISCContinueDataRequestHelper(patient),
                (JsonData jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    // The patient is passed to the parameter constructor together with the "Param"
                    // part of the reply.
                    HA_VISC_Param param = new HA_VISC_Param(jsonData["Param"], patient);
                    callback(param);
                },
                JSON.DefaultErrorHandler);
        }

        /// <summary>
        /// The callback receives the report URL first and the report token second.
        /// </summary>
        public static IEnumerator GetScreeningReportURL(HA_Patient patient, System.Action<string, string> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/screening/getVISCScreeningReportToken",
                new GetVISCContinueDataRequestHelper(patient),
                (JsonData jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    callback((string)jsonData["URL"], (string)jsonData["VISCScreeningReportToken"]);
                },
                JSON.DefaultErrorHandler);
        }

        public static IEnumerator GetVISCResultImg(HA_Patient patient, System.Action<Texture /*img*/> callback)
        {
            // srt is assigned only inside the token callback. The token request is yielded first
            // so that callback can run before the image request object is built.
            string srt = string.Empty;

            yield return GetScreeningReportURL(patient, (string unused, string screeningReportToken) =>
            {
                srt = screeningReportToken;
            });

            // The image comes from a different server than the user data, and the Texture is
            // passed straight to the caller's callback.
            yield return JSON.wwwJSONRequestImageResponse(
                APIServerAddrs.VISCResultImageServer() + "api/visc/results_image",
                new GetVISCResultImgRequestHelper(patient, srt),
                callback,
                JSON.DefaultErrorHandler);
        }

        public static IEnumerator SendVISCResultPDFViaEMail(HA_Patient patient, string dstEmail, System.Action callback)
        {
            // Follows the same two-step order as GetVISCResultImg. The token must be in srt before
            // the e-mail request object is built.
            string srt = string.Empty;

            yield return GetScreeningReportURL(patient, (string unused, string screeningReportToken) =>
            {
                srt = screeningReportToken;
            });

            // The reply is empty, so the callback takes no arguments.
            yield return JSON.wwwJSONRequestEmptyResponse(
                APIServerAddrs.VISCResultEMailServer() + "api/visc/send_results_email",
                new SendVISCResultPDFViaEMailRequestHelper(patient, srt, dstEmail),
                callback,
                JSON.DefaultErrorHandler);
        }
    }

    public class VISETrainNameReturner : TrainApiNameReturner<int>
    {
        /// <summary>
        /// The argument is ignored; the name is always "VISE".
        /// </summary>
        public string GetTrainAPIName(int ignored)
        {
            return "VISE";
        }
    }

    public class VISE : AnyTrain<HA_VISE_Param, HA_VISE_Result, VISETrainNameReturner, int>
    {
        public delegate void GetTrainingContinueDataCallback(HA_VISE_Param param, int gamePoints, VISE_PuzzleLevelStars puzzleLevelStars);

        /// <summary>
        /// The error handler here does nothing, so when the request fails the callback is not
        /// called.
        /// </summary>
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, GetTrainingContinueDataCallback callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getVISETrainingContinueData",
                new AnyTrainGetTrainingContinueDataRequestHelper(patient),
                (JsonData jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    int gamePoints = (int)jsonData["GamePoints"];
                    JsonData puzzleLevelStarsJsonData = jsonData["PuzzleLevelStars"];
                    HA_VISE_Param viseParam = new HA_VISE_Param(jsonData["Param"], patient);
                    // The "PuzzleLevelStars" part of the reply is turned into a
                    // VISE_PuzzleLevelStars and passed along with the parameters and game points.
                    VISE_PuzzleLevelStars puzzleLevelStars = new VISE_PuzzleLevelStars(puzzleLevelStarsJsonData);
                    callback(viseParam, gamePoints, puzzleLevelStars);
                },
                (long ignoredA, string ignoredB) =>
                {
                    // error
                });
        }
    }

    public class VISPTrainNameReturner : TrainApiNameReturner<int>
    {
        /// <summary>
        /// The argument is ignored; the name is always "VISP".
        /// </summary>
        public string GetTrainAPIName(int ignored)
        {
            return "VISP";
        }
    }

    public class VISP : AnyTrain<HA_VISP_Param, HA_VISP_Result, VISPTrainNameReturner, int>
    {
        private class OnlineDictionaryLookupRequestHelper
        {
            public string[] Words;
            public string Lang;
            public string LoginToken;

            public string clientVer;

            /// <summary>
            /// The word list is copied into an array, so later changes to the caller's list do not
            /// alter this request.
            /// </summary>
            public OnlineDictionaryLookupRequestHelper(HA_Patient patientWithLang, System.Collections.Generic.List<string> _Words)
            {
                LoginToken = General.LoginToken;
                clientVer = ClientVer.v;
                Lang = patientWithLang.speech;
                Words = _Words.ToArray();
            }
        }

        /// <summary>
        /// Because this is an iterator, the argument check throws when the coroutine is first
        /// advanced, not when the method is called. It throws for a null patient, a null list or an
        /// empty list.
        /// </summary>
        public static IEnumerator OnlineDictionaryLookup(HA_Patient patientWithLang, System.Collections.Generic.List<string> words, System.Action<bool[] /* bool[] of same size as words */> callback)
        {
            if (patientWithLang == null || words == null || words.Count < 1)
            {
                throw new System.Exception();
            }

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/dictionaryLookupVISP",
                new OnlineDictionaryLookupRequestHelper(patientWithLang, words),
                (JsonData jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    // The array has one slot per requested word, and slots not covered by
                    // "WordsAreValid" keep the default false. For example, with three words and
                    // two returned flags, the third entry stays false.
                    bool[] wordsAreValid = new bool[words.Count];
                    JsonData wordsAreValidJsonData = jsonData["WordsAreValid"];
                    for (int j = 0; j < wordsAreValidJsonData.Count; j++)
                    {
                        wordsAreValid[j] = (bool)wordsAreValidJsonData[j];
                    }
                    callback(wordsAreValid);
                },
                JSON.DefaultErrorHandler);
        }

        /// <summary>
        /// Same pattern as the VISE version: the reply gives game points, "LevelAvailable" and
        /// "Param". The error handler does nothing, so the callback runs only on success.
        /// </summary>
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, System.Action<HA_VISP_Param, int, VISP_LevelAvailable> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getVISPTrainingContinueData",
                new AnyTrainGetTrainingContinueDataRequestHelper(patient),
                (JsonData jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    int gamePoints = (int)jsonData["GamePoints"];
                    JsonData LevelAvailableJsonData = jsonData["LevelAvailable"];
                    HA_VISP_Param visePparam = new HA_VISP_Param(jsonData["Param"], patient);
                    VISP_LevelAvailable LevelAvailable = new VISP_LevelAvailable(LevelAvailableJsonData);
                    callback(visePparam, gamePoints, LevelAvailable);
                },
                (long ignoredA, string ignoredB) =>
                {
                    // error
                });
        }
    }
}
