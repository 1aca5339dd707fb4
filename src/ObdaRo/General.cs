/*
 * Wraps the client's calls to the user-data server as Unity coroutines. Each public method fills a
 * small private request object and posts it as JSON through JSON.wwwJSONRequestJSONResponse.
 * Results go to caller-supplied callbacks rather than being returned. The static LoginToken is the
 * shared session state: login flows set it, most requests send it, and most success handlers
 * replace it with the token the server sends back. Login and creating a user without a session run
 * in two stages: a pre-request that returns a proof-of-work challenge, then a follow-up request
 * started on a caller-provided MonoBehaviour once the challenge is solved. Server configuration
 * from pre-login, pre-create and read-user responses is copied into static fields of other
 * classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;

using LitJson;
using UnityEngine;
using UnityEngine.Networking;

namespace ObdaRo
{
    /// <summary>
    /// Holds the session state and all request coroutines. Nothing runs until a returned
    /// IEnumerator is iterated, so callers must start it with StartCoroutine or yield it from
    /// another coroutine.
    /// </summary>
    public static class General
    {
        // the user gets marked as logged out on the client side and his login_token is forgotten
        public static IEnumerator LogoutUser()
        {
            // Only the in-memory token is cleared and no request reaches the server. The method is
            // a coroutine so that the login flows below can yield it in sequence with their other
            // steps.
            LoginToken = null;
            yield return null;
        }

        // asks the server to send a password reset token to the given email address
        public static IEnumerator SendPasswordResetEmail(string email, Action<bool, String, bool, String> callback, Action unknownEMailCallback)
        {
            // An empty or null address ends the coroutine without calling either callback, so a
            // caller waiting for a callback hears nothing.
            if (string.IsNullOrEmpty(email))
            {
                yield break;
            }

            var initialPostData = new PasswordResetRequestHelper
            {
                clientVer = ClientVer.v,
                Lang = GlobalConst.GetSystemUnityLocale(),
                UserEmail = email
            };

            // The request carries no LoginToken, and the success handler does not refresh the
            // session token, unlike most calls in this class.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/sendPasswordResetToken",
                initialPostData,
                (JsonData jsonData) =>
                {
                    // All four keys must be present with the cast types; the server decides
                    // whether a custom message is shown and whether a browser opens on the given
                    // URL.
                    callback((bool)jsonData["DoDisplayCustomTxtMsg"], (string)jsonData["CustomTxtMsg"],
                             (bool)jsonData["OpenBrowser"], (string)jsonData["URL"]);
                },
                (long httpStatusCode, string url) =>
                {
                    // HTTP 404 means the server does not know the address and maps to
                    // unknownEMailCallback. Every other failure is only logged, and neither
                    // callback runs.
                    if (httpStatusCode == 404)
                    {
                        unknownEMailCallback();
                    }
                    else
                    {
                        Debug.LogError("error: WWWW(/api/sendPasswordResetToken) failed");
                    }
                }
            );
        }

        /// <summary>
        /// Set only when a config response contains ClinicLogoBaseURL; stays null until then.
        /// </summary>
        public static string TherapistLogoImageBaseURL { get; private set; }
        /// <summary>
        /// Session token shared by almost every request below. Login sets it, most successful calls
        /// overwrite it with the token the server returns, and LogoutUser clears it.
        /// </summary>
        public static string LoginToken { get; private set; }

        /// <summary>
        /// Restores a token kept by the caller from an earlier run, without any server round trip.
        /// </summary>
        public static void UseLoginDataFromLastTime(string _loginToken)
        {
            LoginToken = _loginToken;
        }

        /// <summary>
        /// Set only from readUser responses that contain the key; null otherwise.
        /// </summary>
        public static string ServerTestingLabel { get; private set; }

        /// <summary>
        /// The response must contain LoginToken. Its value replaces the current session token, so
        /// the token can change after every call that goes through here.
        /// </summary>
        public static void UpdateLoginDataAfterAPICall(JsonData jsonData)
        {
            LoginToken = (string)jsonData["LoginToken"];
        }

        /// <summary>
        /// Each setting is applied only when its key is present, so an absent key keeps whatever
        /// value the target field already had. The values land in static fields of HA_User and
        /// PatientEditSceneScript, where they affect later behaviour app-wide.
        /// </summary>
        private static void ReadHeadAppConfigFromServer(JsonData jsonData)
        {
            if (jsonData.Keys.Contains("ClinicLogoBaseURL"))
            {
                TherapistLogoImageBaseURL = (string)jsonData["ClinicLogoBaseURL"];
            }

            if (jsonData.Keys.Contains("GraceDaysWithoutEmailConfirm"))
            {
                HA_User.GRACE_DAYS_WITHOUT_EMAIL_CONFIRM = JSON.GetInt(jsonData, "GraceDaysWithoutEmailConfirm");
            }

            if (jsonData.Keys.Contains("GraceDaysWithoutLicense"))
            {
                HA_User.GRACE_DAYS_WITHOUT_LICENSE = JSON.GetInt(jsonData, "GraceDaysWithoutLicense");
            }

            if (jsonData.Keys.Contains("PatientOutOfTherapyDuration"))
            {
                HA_User.PAT_OUT_OF_THERAPY_DURATION = JSON.GetInt(jsonData, "PatientOutOfTherapyDuration");
            }

            if (jsonData.Keys.Contains("AllowTherapistInvite"))
            {
                // Unlike the integer settings above, this value is cast directly and must be a
                // JSON boolean.
                PatientEditSceneScript.allowTherapistInvite = (bool)jsonData["AllowTherapistInvite"];
            }
        }

        /// <summary>
        /// The request helpers are serialized by field name, so their field names, including their
        /// casing, form the JSON keys the server receives.
        /// </summary>
        private class PasswordResetRequestHelper
        {
            public string UserEmail;
            public string Lang;
            public string clientVer;
        }

        private class GetTotalsReportUrlRequestHelper
        {
            public string PatientPatID;
            public string LoginToken;
            public string clientVer;
        }
        // requests a link to the patient's online totals report
        public static IEnumerator GetTotalsReportUrl(HA_Patient patient, Action<string> callback)
        {
            // A null patient ends the coroutine silently, and callback is never called.
            if (patient == null)
            {
                yield break;
            }

            var initialPostData = new GetTotalsReportUrlRequestHelper
            {
                clientVer = ClientVer.v,
                LoginToken = LoginToken,
                PatientPatID = patient.patientID.ToJsonValue()
            };

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getTotalsReportToken",
                initialPostData,
                (JsonData jsonData) =>
                {
                    UpdateLoginDataAfterAPICall(jsonData);
                    // The token is refreshed before callback runs, so any request the callback
                    // starts already uses the new token.
                    callback((string)jsonData["URI"]);
                },
                JSON.DefaultErrorHandler
            );
        }

        private class ResendEMailVerificationMsgRequestHelper
        {
            public string to;
            public string LoginToken;
            public string clientVer;
        }

        // a email verification mail is sent to the current user's email address or to a new one
        public static IEnumerator ResendEMailVerificationMsg(HA_User user, string newEMail)
        {
            if (user == null)
            {
                yield break;
            }

            // A null or empty newEMail falls back to the address stored on the user.
            var initialPostData = new ResendEMailVerificationMsgRequestHelper
            {
                clientVer = ClientVer.v,
                LoginToken = LoginToken,
                to = !String.IsNullOrEmpty(newEMail) ? newEMail : user.userEmail
            };

            // The success handler is the token refresh itself, so the caller receives no
            // notification of success or failure.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/sendEMailVerificationMsg",
                initialPostData,
                UpdateLoginDataAfterAPICall,
                JSON.DefaultErrorHandler
            );
        }

        private class UploadClinicLogoRequestHelper
        {
            public string LoginToken;
            public string clientVer;
        }
        public static IEnumerator UploadClinicLogo(string fileName, Action<String> callback)
        {
            if (!fileName.ToLower().StartsWith("file://"))
            {
                fileName = "file:///" + fileName;
            }

            WWW localFileReader = new WWW(fileName);
            // The file is loaded as a texture and then re-encoded, so the bytes that are uploaded
            // are freshly encoded PNG or JPEG data rather than the file's own bytes.
            yield return localFileReader;
            byte[] imgfileData;
            string mimeType;
            // The format is chosen only by extension: .png in any case gives PNG, and every other
            // name is encoded as JPEG.
            if (fileName.ToLower().EndsWith(".png"))
            {
                imgfileData = localFileReader.texture.EncodeToPNG();
                mimeType = "image/png";
            }
            else  // .jpeg or .jpg
            {
                imgfileData = localFileReader.texture.EncodeToJPG();
                mimeType = "image/jpeg";
            }
            var initialPostData = new UploadClinicLogoRequestHelper
            {
                clientVer = ClientVer.v,
                LoginToken = LoginToken
            };

            // Set only by the success handler; it stays null when the token request fails, which
            // the check below uses to abort.
            string uploadToken = null;

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getClinicLogoUploadToken",
                initialPostData,
                (JsonData jsonData) =>
                {
                    UpdateLoginDataAfterAPICall(jsonData);
                    uploadToken = (string)jsonData["UploadToken"];
                },
                JSON.DefaultErrorHandler
            );

            // Stops before any upload when no token was obtained, so the callback is not called.
            if (string.IsNullOrEmpty(uploadToken))
            {
                Debug.LogError("error: Aborting UploadClinicLogo due to invalid uploadToken");
                yield break;
            }

            // The file goes to a separate logo server as a multipart form, authorised by the
            // upload token instead of LoginToken.
            WWWForm form = new WWWForm();
            form.AddField("UploadToken", uploadToken);
            form.AddBinaryData("ClinicLogoFile", imgfileData, fileName, mimeType);
            WWW formSender = new WWW(APIServerAddrs.ClinicLogoServer() + "api/uploadClinicLogo", form);
            yield return formSender;

            if (!String.IsNullOrEmpty(formSender.error))
            {
                Debug.LogError("error: Aborting UploadClinicLogo due to failed form upload");
                yield break;
            }

            // This response is parsed here directly because the form upload bypasses the shared
            // JSON helper. A parse failure is logged and ends the coroutine without calling
            // callback.
            JsonData jdata = null;
            try
            {
                jdata = JsonMapper.ToObject(formSender.text);
            }
            catch (Exception e)
            {
                Debug.LogError("error: DeJSON(UploadClinicLogo) failed: " + e.Message);
                yield break;
            }

            // Passes back the file name the server assigned to the stored logo.
            callback((string)jdata["Filename"]);
        }

        private class AssociateClientRequestHelper
        {
            public string TherapistID;
            public string ClientUserEmail;
            public string ClientShortUserID;
            public string LoginToken;
            public string clientVer;
        }
        // Client is associated immediately with the therapist who is logged in
        // returns the client's userID;
        // rejects non-existent userEmail's with 404 code
        public static IEnumerator AssociateClientWithTherapist(string clientUserEmail, string clientUserShortID, Action<HA_DataID> successCallback, Action failCallback)
        {
            // TherapistID comes from the logged-in user held by UserDataSaver, so that user must
            // already be loaded; a null user there throws before any request is sent.
            var initialPostData = new AssociateClientRequestHelper
            {
                LoginToken = LoginToken,
                TherapistID = UserDataSaver.instance.loggedinUser.userID.ToJsonValue(),
                ClientUserEmail = clientUserEmail,
                ClientShortUserID = clientUserShortID,
                clientVer = ClientVer.v
            };

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/associateClientWithTherapist",
                initialPostData,
                (JsonData jsonData) =>
                {
                    UpdateLoginDataAfterAPICall(jsonData);
                    // The new client's ID is read from the ClientUserID key of the response.
                    successCallback(new HA_DataID(jsonData, "ClientUserID"));
                },
                (long httpStatusCode, string url) =>
                {
                    // HTTP 404 means no user matches the given email or short ID and maps to
                    // failCallback. Other failures are only logged, so neither callback runs.
                    if (httpStatusCode == 404)
                    {
                        failCallback();
                    }
                    else
                    {
                        Debug.LogError("error: WWWW(/api/associateClientWithTherapist) failed");
                    }
                }
            );
        }

        private class DisassociateClientRequestHelper
        {
            public string TherapistID;
            public string ClientUserID;
            public string LoginToken;
            public string clientVer;
        }
        // removes the association between the given client and the logged in therapist
        public static IEnumerator DisassociateClientFromTherapist(HA_User clientUser, Action callback)
        {
            // Both IDs are serialized with ToJsonValue, so clientUser and the logged-in user must
            // both be non-null.
            var initialPostData = new DisassociateClientRequestHelper
            {
                LoginToken = LoginToken,
                ClientUserID = clientUser.userID.ToJsonValue(),
                TherapistID = UserDataSaver.instance.loggedinUser.userID.ToJsonValue(),
                clientVer = ClientVer.v
            };

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/disassociateClientFromTherapist",
                initialPostData,
                (JsonData jsonData) =>
                {
                    UpdateLoginDataAfterAPICall(jsonData);
                    callback();
                },
                JSON.DefaultErrorHandler
            );
        }

        private class ReadClientsOfLoggedInTherapistRequestHelper
        {
            public string LoginToken;
            public string clientVer;
        }
        // read the list of the currently logged in therapist's clients; login token is neccessary
        public static IEnumerator ReadClientsOfLoggedInTherapist(Action<bool, List<HA_User>> callback)
        {
            var initialPostData = new ReadClientsOfLoggedInTherapistRequestHelper
            {
                LoginToken = LoginToken,
                clientVer = ClientVer.v
            };

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/readClientsOfLoggedInTherapist",
                initialPostData,
                (JsonData jsonData) =>
                {
                    UpdateLoginDataAfterAPICall(jsonData);

                    // Each entry of List holds a User and a Patient object. They are loaded into a
                    // fresh patient-kind user and patient that reference each other.
                    List<HA_User> clients = new List<HA_User>();
                    JsonData list = jsonData["List"];

                    for (int i = 0; i < list.Count; i++)
                    {
                        HA_User u = new HA_User(HA_UserKind.ukPatient);
                        HA_Patient p = new HA_Patient();
                        JsonData sublist = list[i];
                        // The user is loaded first with the still-empty patient, and the patient
                        // is then filled with a reference back to the user.
                        u.LoadFromJSON(sublist["User"], p, false);
                        p.LoadFromJSON(sublist["Patient"], u);

                        clients.Add(u);
                    }

                    // The first argument is an error flag. It is false here and true from the
                    // failure handler, which passes an empty list rather than null, so callers can
                    // iterate in both cases.
                    callback(false, clients);
                },
                (long httpStatusCode, string url) =>
                {
                    Debug.LogError("error: WWWW(/api/readClientsOfLoggedInTherapist) failed");
                    callback(true, new List<HA_User>());
                }
            );
        }

        /// <summary>
        /// UserPass and UserPassSASL are not set in the initializer; HA_User.PasswordHash fills
        /// them from the plain password.
        /// </summary>
        private class PreLoginRequestHelper
        {
            public string UserEmail;
            public string UserPass;
            public string UserPassSASL;
            public string clientVer;
            public string Lang;
        }

        /// <summary>
        /// InnerLoginUser always sends 0 for both StrFieldFormat and PasswordFormat.
        /// </summary>
        private class LoginUserRequestHelper
        {
            public string clientVer;
            public string Lang;
            public string PreLoginToken;
            public ProofOfWork.ProofOfWorkResponseHelper PreLoginChallengeResp;
            public int StrFieldFormat;
            public int PasswordFormat;
        }

        //  The user gets logged in on the client side. The login_token that come back is saved in the client app.
        // userEMAIL is user's email
        // plainTextUserPass is the user's pass in plain text
        // a challenge from the server is solved before the actual login; a wrong password is reported via 403
        public static IEnumerator LoginUser(string userEMail, string plainTextUserPass, MonoBehaviour coroutineStarter, Action<LoginResult> callback)
        {
            // The coroutine ends once preLogin has answered. Challenge solving and the real login
            // run as separate coroutines on coroutineStarter, so yielding on LoginUser does not
            // wait for the final callback.
            var preLogin = new PreLoginRequestHelper
            {
                UserEmail = userEMail,
                clientVer = ClientVer.v,
                Lang = GlobalConst.GetSystemUnityLocale()
            };
            // Only the two values derived by PasswordHash go into the request; the plain-text
            // password itself is never placed in it.
            HA_User.PasswordHash(plainTextUserPass, out preLogin.UserPass, out preLogin.UserPassSASL);

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/preLogin",
                preLogin,
                (JsonData jsonData) =>
                {
                    // Server config from the pre-login response is applied before the challenge is
                    // solved.
                    ReadHeadAppConfigFromServer(jsonData);
                    coroutineStarter.StartCoroutine(ProofOfWork.SolveChallenge(jsonData["Challenge"],
                        (ProofOfWork.ProofOfWorkResponseHelper preLoginChallengeResp) =>
                        {
                            // The closure keeps the pre-login token from the first response and
                            // passes it on together with the solved challenge;
                            // wasSelfTrainingLogin is false for a normal login.
                            coroutineStarter.StartCoroutine(InnerLoginUser(preLoginChallengeResp, false, (string)jsonData["PreLoginToken"], callback));
                        }
                    ));
                },
                (long httpStatusCode, string url) =>
                {
                    Debug.LogError("error: WWWW(/api/preLogin) failed");
                    // A pre-login failure of any kind is reported as a connection problem with an
                    // empty message.
                    callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, "", null, null));
                }
            );
        }
        private static IEnumerator InnerLoginUser(ProofOfWork.ProofOfWorkResponseHelper PreLoginChallengeResp, bool wasSelfTrainingLogin, string PreLoginToken, Action<LoginResult> callback)
        {
            var request = new LoginUserRequestHelper
            {
                clientVer = ClientVer.v,
                Lang = GlobalConst.GetSystemUnityLocale(),
                StrFieldFormat = 0,
                PasswordFormat = 0,
                PreLoginToken = PreLoginToken,
                PreLoginChallengeResp = PreLoginChallengeResp
            };

            // These locals are filled by the handlers and checked after the request. callbackDone
            // records that the error handler has already reported, so the check below does not
            // call back a second time.
            string loginToken = null, userID = null, displayMsgTxt = null, urlToOpen = null;
            var callbackDone = false;
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/loginUser",
                request,
                jsonData =>
                {
                    loginToken = (string)jsonData["LoginToken"];
                    userID = (string)jsonData["UserID"];
                    // A response can carry LoginOK false. Clearing both values turns it into a
                    // failed login while keeping any message and URL the server sent for display.
                    if (jsonData.Keys.Contains("LoginOK")
                            && !((bool)jsonData["LoginOK"]))
                    {
                        loginToken = null;
                        userID = null;
                    }
                    if (jsonData.Keys.Contains("DisplayMsgTxt"))
                    {
                        displayMsgTxt = (string)jsonData["DisplayMsgTxt"];
                    }
                    if (jsonData.Keys.Contains("URLToOpen"))
                    {
                        urlToOpen = (string)jsonData["URLToOpen"];
                    }
                },
                (long httpStatusCode, string url) =>
                {
                    Debug.LogError("error: WWWW(/api/loginUser) failed");
                    // Status codes map to results: 404 gives UnknownEMail, 403 gives
                    // WrongPassword, and anything else gives OtherConnectionProblem.
                    if (httpStatusCode == 404)
                    {
                        callback(new LoginResult(LoginResultStatus.UnknownEMail, null, String.Empty, null, null));
                    }
                    else if (httpStatusCode == 403)
                    {
                        callback(new LoginResult(LoginResultStatus.WrongPassword, null, String.Empty, null, null));
                    }
                    else
                    {
                        callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, String.Empty, null, null));
                    }
                    callbackDone = true;
                }
            );

            // Reached after both success and failure. For example, after a 403 the handler has
            // already reported WrongPassword and set callbackDone, so here the session is only
            // cleared and the error logged. After LoginOK false, callbackDone is still false, and
            // the caller gets OtherConnectionProblem with the server's message and URL.
            if (string.IsNullOrEmpty(loginToken) || string.IsNullOrEmpty(userID))
            {
                // Clears any earlier token, so a failed login leaves no session behind.
                yield return LogoutUser();
                Debug.LogError("error: DeJSON(/api/loginUser) failed");
                if (!callbackDone)
                {
                    callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, null, displayMsgTxt, urlToOpen));
                }
                yield break;
            }

            // to be able to load the user's profile and his patient record, we need these id's
            LoginToken = loginToken;

            // The token must be set before this line because ReadUserByserID sends the current
            // LoginToken. Its error callback does nothing; a failed read shows up as u staying
            // null.
            HA_User u = null;
            yield return ReadUserByserID(userID, wasSelfTrainingLogin, (uu, pp) => { u = uu; }, () => { });
            if (u == null)
            {
                // If the user cannot be read, the new token is dropped again, so a half-finished
                // login does not leave a session.
                yield return LogoutUser();
                callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, null, null, null));
                yield break;
            }

            // The message and URL from the login response travel with the success result.
            callback(new LoginResult(LoginResultStatus.Success, u, null, displayMsgTxt, urlToOpen));
        }

        private class ReadPatientRequestHelper
        {
            public string LoginToken;
            public string PatientID;
            public string clientVer;
            /// <summary>
            /// Both constructors take the session token current at construction time, so the helper
            /// reflects whatever LoginToken holds when the request is built.
            /// </summary>
            public ReadPatientRequestHelper(HA_Patient patient)
            {
                LoginToken = General.LoginToken;
                clientVer = ClientVer.v;
                PatientID = patient.patientID.ToJsonValue();
            }

            public ReadPatientRequestHelper(string _PatientID)
            {
                LoginToken = General.LoginToken;
                clientVer = ClientVer.v;
                PatientID = _PatientID;
            }
        }

        private class ReadUserByLoginTokenRequestHelper
        {
            public string LoginToken;
            public string clientVer;
        }
        /// <summary>
        /// Reads a user identified only by a token, such as one restored with
        /// UseLoginDataFromLastTime, without the self-training flag.
        /// </summary>
        public static IEnumerator ReadUserByLoginToken(string loginToken, Action<ReadUserSuccessResult> callback, Action errCallback)
        {
            var initialPostData = new ReadUserByLoginTokenRequestHelper
            {
                LoginToken = loginToken,
                clientVer = ClientVer.v
            };

            yield return InternalReadUser(initialPostData, false, callback, errCallback);
        }

        private class ReadUserByserIDRequestHelper
        {
            public string LoginToken;
            public string UserID;
            public string clientVer;
        }
        /// <summary>
        /// Sends the current LoginToken with the given user ID. The callback receives only the user
        /// and patient, so the message and URL from readUser are dropped.
        /// </summary>
        public static IEnumerator ReadUserByserID(string userID, bool wasSelfTrainingLogin, System.Action<HA_User, HA_Patient> callback, Action errCallback)
        {
            var initialPostData = new ReadUserByserIDRequestHelper
            {
                LoginToken = LoginToken,
                UserID = userID,
                clientVer = ClientVer.v
            };

            yield return InternalReadUser(initialPostData, wasSelfTrainingLogin,
                                          (ReadUserSuccessResult res) => callback(res.user, res.pat), errCallback);
        }

        /// <summary>
        /// Shared by both read paths. It calls readUser, then readPatient only when the user has a
        /// PatientID, and builds the user and patient objects only after both requests have
        /// succeeded.
        /// </summary>
        private static IEnumerator InternalReadUser(System.Object initialPostData, bool wasSelfTrainingLogin,
                                                    Action<ReadUserSuccessResult> callback, Action errCallback)
        {
            // userJSON stays null when readUser fails, which is how the failure is detected after
            // the yield.
            JsonData userJSON = null;
            string displayMsgTxt = null;
            string urlToOpen = null;

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/readUser",
                initialPostData,
                (JsonData jsonData) =>
                {

                    UpdateLoginDataAfterAPICall(jsonData);
                    ReadHeadAppConfigFromServer(jsonData);

                    userJSON = jsonData["User"];
                    if (jsonData.Keys.Contains("DisplayMsgTxt"))
                    {
                        displayMsgTxt = (string)jsonData["DisplayMsgTxt"];
                    }
                    if (jsonData.Keys.Contains("URLToOpen"))
                    {
                        urlToOpen = (string)jsonData["URLToOpen"];
                    }
                    if (jsonData.Keys.Contains("ServerTestingLabel"))
                    {
                        ServerTestingLabel = (string)jsonData["ServerTestingLabel"];
                    }
                },
                JSON.DefaultErrorHandler
            );

            // A failed readUser reaches only errCallback; the success callback is not called.
            if (userJSON == null)
            {
                errCallback();
                yield break;
            }

            // A null or empty PatientID means the user has no patient record to fetch, so the
            // second request is skipped.
            string patID = (string)userJSON["PatientID"];
            JsonData patJSON = null;

            if (!string.IsNullOrEmpty(patID))
            {
                yield return JSON.wwwJSONRequestJSONResponse(
                    APIServerAddrs.UserDataServer() + "api/readPatient",
                    new ReadPatientRequestHelper(patID),
                    (JsonData jsonData) =>
                    {
                        UpdateLoginDataAfterAPICall(jsonData);
                        patJSON = jsonData["Patient"];
                    },
                    JSON.DefaultErrorHandler
                );
            }

            // Having a PatientID but no patient data counts as a failure. Without a PatientID,
            // patJSON stays null and the user is returned with a null patient.
            if (!string.IsNullOrEmpty(patID) && patJSON == null)
            {
                errCallback();
                yield break;
            }

            // UserKind must be the exact name of an HA_UserKind member, or Enum.Parse throws.
            var userKind = (HA_UserKind)Enum.Parse(typeof(HA_UserKind), (string)userJSON["UserKind"]);
            var user = new HA_User(userKind);
            var patient = (patJSON != null) ? (new HA_Patient()) : null;

            // The user is loaded with the still-empty patient and the patient is filled
            // afterwards, the same order used in ReadClientsOfLoggedInTherapist.
            user.LoadFromJSON(userJSON, patient, wasSelfTrainingLogin);
            if (patient != null)
            {
                patient.LoadFromJSON(patJSON, user);
            }

            callback(new ReadUserSuccessResult(user, patient, displayMsgTxt, urlToOpen));
        }

        // Upsert user or upsert user and patient combined    
        private class SaveUserRequestHelper
        {
            public HA_User User;
            public HA_Patient Patient;
            public string clientVer;
            // this is non-empty in case of the therapist making a patient
            public string TherapistID;
            /// <summary>
            /// Token from api/preCreateUser; SaveUser passes an empty string when no challenge was
            /// needed.
            /// </summary>
            public string PreCreateUserToken;
            // response to challenge, only when creating a user without being logged in
            public ProofOfWork.ProofOfWorkResponseHelper PreCreateUserChallengeResp;
            public string LoginToken;
            /// <summary>
            /// Timestamp of the previous challenge-protected save, read from HaPlayerPrefs by
            /// SaveUser.
            /// </summary>
            public string LastSaveDate;
        }

        private class PreCreateReqHelper
        {
            public string UserEmail;
            // first time, idx==0
            public int ChallengeIdx;
            public string clientVer;
        }
        // Upsert user or upsert user and patient combined; 
        // return userData of user and/or userData of user and patient
        private static IEnumerator InnerSaveUser(
            HA_User user, HA_User therapist, /* only applies for creating clients */ string PreCreateUserToken, ProofOfWork.ProofOfWorkResponseHelper PreCreateUserChallengeResp, string LastSaveDate,
            Action<SaveUserSuccessResult> successCallback, Action emailAlreadyInUseCallback)
        {
            string apiCall;

            SaveUserRequestHelper initialPostData = new SaveUserRequestHelper
            {
                User = user,
                Patient = user.patient,
                clientVer = ClientVer.v
            };

            // TherapistID is added only when the user is new, has no patient or an unset patient
            // ID, and a therapist is given. For example, a therapist adding a new client sends it,
            // while saving an existing user never does.
            var userNotExists = user.userID.IsUnset();
            var clientHasTher = therapist != null;
            if (userNotExists && (user.patient == null || user.patient.patientID.IsUnset()) && clientHasTher)
            {
                initialPostData.TherapistID = therapist.userID.ToJsonValue();
            }

            // May be null when a new user is created without a session; such saves rely on the
            // challenge fields instead.
            initialPostData.LoginToken = LoginToken;

            initialPostData.PreCreateUserToken = PreCreateUserToken;
            initialPostData.PreCreateUserChallengeResp = PreCreateUserChallengeResp;

            initialPostData.LastSaveDate = LastSaveDate;

            // A user with an attached patient is saved together with it in one call; otherwise
            // only the user is upserted.
            if (user.patient == null)
            {
                apiCall = "api/upsertUser";
            }
            else
            {
                apiCall = "api/upsertUserAndPatient";
            }

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + apiCall,
                initialPostData,
                (JsonData jsonData) =>
                {
                    // The token is replaced only when the response carries a non-null one, because
                    // a save without a session may return none.
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
                    {
                        UpdateLoginDataAfterAPICall(jsonData);
                    }

                    var userID = new HA_DataID(jsonData, "UserID");
                    // PatientID is optional in the response; when it is missing, an empty
                    // HA_DataID is used.
                    var patientID = jsonData.Keys.Contains("PatientID") ? (new HA_DataID(jsonData, "PatientID")) : (new HA_DataID());
                    // Here the message and URL default to empty strings, whereas the login paths
                    // use null.
                    var displayMsgTxt = jsonData.Keys.Contains("DisplayMsgTxt") ? (string)jsonData["DisplayMsgTxt"] : String.Empty;
                    var urlToOpen = jsonData.Keys.Contains("URLToOpen") ? (string)jsonData["URLToOpen"] : String.Empty;

                    successCallback(new SaveUserSuccessResult(userID, patientID, displayMsgTxt, urlToOpen));
                },
                (long httpStatusCode, string url) =>
                {
                    // Other failures are only logged, so neither callback runs.
                    if (httpStatusCode == 409)
                    {
                        // CONFLICT - assigned email is already taken
                        emailAlreadyInUseCallback();
                    }
                    else
                    {
                        Debug.LogError("error: WWW(/" + apiCall + ") failed");
                    }
                }
            );
        }

        public static IEnumerator SaveUser(HA_User user, HA_User therapist, MonoBehaviour coroutineStarter, Action<SaveUserSuccessResult> successCallback,
                                           Action emailAlreadyInUseCallback)
        {
            // Protection applies only when creating a new user while nobody is logged in.
            bool needsChallengeProtection = user.userID.IsUnset() && String.IsNullOrEmpty(LoginToken);
            string lastSaveDate = HaPlayerPrefs.GetString("LastSaveDate");

            if (needsChallengeProtection)
            {
                // The counter starts from -1, so the first protected save sends ChallengeIdx 0 and
                // each later one sends the next number, across app restarts too. It is stored
                // before the request is sent, so failed attempts also advance it.
                int idx = HaPlayerPrefs.GetInt("ChallengeIdx", -1);  // kept in persistent store to survive app kills
                idx++;
                HaPlayerPrefs.SetInt("ChallengeIdx", idx);

                // The current time is stored for the next save after lastSaveDate has already been
                // read, so this request carries the previous timestamp.
                HaPlayerPrefs.SetString("LastSaveDate", DateTime.Now.ToString("o"));

                var initialPostData = new PreCreateReqHelper
                {
                    UserEmail = user.userEmail,
                    ChallengeIdx = idx,
                    clientVer = ClientVer.v
                };
                // As in LoginUser, the real save is started on coroutineStarter after the
                // challenge is solved. SaveUser itself finishes once preCreateUser answers.
                yield return JSON.wwwJSONRequestJSONResponse(
                            APIServerAddrs.UserDataServer() + "api/preCreateUser",
                            initialPostData,
                            (JsonData jsonData) =>
                            {
                                ReadHeadAppConfigFromServer(jsonData);
                                coroutineStarter.StartCoroutine(ProofOfWork.SolveChallenge(jsonData["Challenge"],
                                    (ProofOfWork.ProofOfWorkResponseHelper preCreateUserChallengeResp) =>
                                    {
                                        coroutineStarter.StartCoroutine(InnerSaveUser(user, therapist, (string)jsonData["PreCreateUserToken"],
                                            preCreateUserChallengeResp, lastSaveDate, successCallback, emailAlreadyInUseCallback));
                                    }
                                ));
                            },
                            JSON.DefaultErrorHandler
                );
            }
            else
            {
                // Without protection the save runs inline, so yielding on SaveUser waits for the
                // server's answer.
                yield return InnerSaveUser(user, therapist, String.Empty, null, lastSaveDate, successCallback, emailAlreadyInUseCallback);
            }
        }

        /// <summary>
        /// Per-module figures from the prediction endpoint, immutable after construction.
        /// </summary>
        public class PredictGamePointsResult
        {
            public int GamePointsPrediction { get; private set; }
            public int HighestGamePointsAchieved { get; private set; }
            public int NumSessions { get; private set; }
            public DateTime LastTraining { get; private set; }

            public PredictGamePointsResult(int aGamePointsPrediction, int aHighestGamePointsAchieved, int aNumSessions, DateTime lastTraining)
            {
                GamePointsPrediction = aGamePointsPrediction;
                HighestGamePointsAchieved = aHighestGamePointsAchieved;
                NumSessions = aNumSessions;
                LastTraining = lastTraining;
            }
        }
        public static IEnumerator PredictGamePointsForPatient(HA_Patient patient, Action<PredictGamePointsResult[], int, int> callback)
        {
            Debug.Log("PredictGamePointsForPatient started");
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/predictGamePointsForPat", new ReadPatientRequestHelper(patient),
                jsonData =>
                {
                    Debug.Log("api/predictGamePointsForPat returned with jsonData");
                    UpdateLoginDataAfterAPICall(jsonData);

                    var dictJSON = jsonData["Predictions"];
                    // The array is indexed by the integer value of each HA_TrainModule. Unknown
                    // and any module missing from Predictions leave a null slot, so callers must
                    // check each entry before use.
                    var predictions = new PredictGamePointsResult[19];
                    foreach (var module in (GlobalConst.HA_TrainModule[])Enum.GetValues(typeof(GlobalConst.HA_TrainModule)))
                    {
                        // Enum member names are the keys of the Predictions object.
                        if (module == GlobalConst.HA_TrainModule.Unknown || !dictJSON.Keys.Contains(module.ToString()))
                        {
                            continue;
                        }
                        var predUnitJSON = dictJSON[module.ToString()];
                        var predictionUnit = new PredictGamePointsResult(JSON.GetInt(predUnitJSON, "Prediction"), JSON.GetInt(predUnitJSON, "Highest"),
                                                                         JSON.GetInt(predUnitJSON, "NumSessions"), JSON.GetDateTime(predUnitJSON, "LatestTraining"));
                        predictions[(int)module] = predictionUnit;
                    }

                    var numSessionsThreshold = JSON.GetInt(jsonData, "NumSessionsThreshold");
                    var sessionDurationThreshold = JSON.GetInt(jsonData, "SessionDurationThreshold");

                    // In the callback, the session duration threshold comes before the session
                    // count threshold.
                    callback(predictions, sessionDurationThreshold, numSessionsThreshold);
                },
                JSON.DefaultErrorHandler
            );
        }

        private class ConvertPat2TheraRequestHelper
        {
            public string LoginToken;
            public string clientVer;
        }

        // patients who are currently logged in and have no other therapist assigned to them can convert themselves to therapists
        public static IEnumerator ConvertLoggedInPat2Thera(Action successCallback, Action patHasTherapistCallback, Action noopCallback)
        {
            var initialPostData = new ConvertPat2TheraRequestHelper
            {
                LoginToken = LoginToken,
                clientVer = ClientVer.v,
            };

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/convertPat2Thera",
                initialPostData,
                resp =>
                {
                    UpdateLoginDataAfterAPICall(resp);
                    successCallback();
                },
                (long httpStatusCode, string url) =>
                {
                    // HTTP 409 means the patient already has a therapist; every other failure
                    // reaches noopCallback. Either way exactly one of the three callbacks runs.
                    if (httpStatusCode == 409)
                    {
                        patHasTherapistCallback();
                    }
                    else
                    {
                        noopCallback();
                    }
                }
            );
        }

        private class InviteTheraRequestHelper
        {
            public string LoginToken;
            public string clientVer;
            public string TheraEMail;
            public string PatUserID;
            public string Lang;
        }

        // asks the server to invite the given therapist email address for the patient
        public static IEnumerator InviteTherapist(HA_User patient, string therapistEmail)
        {
            var initialPostData = new InviteTheraRequestHelper
            {
                LoginToken = LoginToken,
                clientVer = ClientVer.v,
                TheraEMail = therapistEmail,
                PatUserID = patient != null ? patient.userID.ToJsonValue() : string.Empty,
                Lang = patient != null && patient.patient != null && !String.IsNullOrEmpty(patient.patient.speech) ? patient.patient.speech : GlobalConst.GetSystemUnityLocale()
            };

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/inviteTherapist",
                initialPostData,
                UpdateLoginDataAfterAPICall,
                null
            );
        }

        // fetches the token needed for a self training login
        public static IEnumerator PrepareSelfTrainingLogin(Action<string> callback)
        {
            // Reuses the token-and-version request shape from the patient-to-therapist conversion
            // because this call needs only those two fields.
            var getSelfTrainingTherapistToken = new ConvertPat2TheraRequestHelper
            {
                LoginToken = LoginToken,
                clientVer = ClientVer.v
            };

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getSelfTrainingTherapistToken",
                getSelfTrainingTherapistToken,
                resp =>
                {
                    UpdateLoginDataAfterAPICall(resp);
                    string selfTrainingTherapistToken = (string)resp["SelfTrainingTherapistToken"];
                    callback(selfTrainingTherapistToken);
                },
                null
            );
        }

        private class PreSelfTrainingLoginRequestHelper
        {
            public string clientVer;
            public string Lang;
            public string SelfTrainingLoginID;
            public string SelfTrainingTherapistToken;
        }

        private class SelfTrainingLoginRequestHelper
        {
            public string clientVer;
            public string Lang;
            public string PreLoginToken;
            public ProofOfWork.ProofOfWorkResponseHelper PreLoginChallengeResp;
        }
        // logs in for self training with a 4 character loginID and the self training therapist token
        public static IEnumerator SelfTrainingLoginUser(string loginID, string selfTrainingTherapistToken, MonoBehaviour coroutineStarter, Action<LoginResult, string> callback)
        {
            // Because this is an iterator, the exception is raised on the first MoveNext, when the
            // coroutine starts running, not when SelfTrainingLoginUser is called. A loginID such
            // as "AB12" passes; "ABC" or an empty token throws.
            if (string.IsNullOrEmpty(loginID) || string.IsNullOrEmpty(selfTrainingTherapistToken) || loginID.Length != 4)
            {
                throw new Exception();
            }

            var preLogin = new PreSelfTrainingLoginRequestHelper
            {
                clientVer = ClientVer.v,
                Lang = GlobalConst.GetSystemUnityLocale(),
                SelfTrainingLoginID = loginID,
                SelfTrainingTherapistToken = selfTrainingTherapistToken
            };

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/preSelfTrainingLogin",
                preLogin,
                (JsonData jsonData) =>
                {
                    ReadHeadAppConfigFromServer(jsonData);
                    // As in LoginUser, the challenge and the actual login run on coroutineStarter,
                    // so this coroutine ends before the final callback.
                    coroutineStarter.StartCoroutine(ProofOfWork.SolveChallenge(jsonData["Challenge"],
                        (ProofOfWork.ProofOfWorkResponseHelper preLoginChallengeResp) =>
                        {
                            coroutineStarter.StartCoroutine(InnerSelfTrainingLoginUser(preLoginChallengeResp, (string)jsonData["PreLoginToken"], callback));
                        }
                    ));
                },
                (long httpStatusCode, string url) =>
                {
                    Debug.LogError("error: WWWW(/api/preSelfTrainingLogin) failed");
                    // The second callback argument is the self-training therapist token; it is
                    // empty on every failure path.
                    callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, "", null, null), string.Empty);
                }
            );
        }

        private static IEnumerator InnerSelfTrainingLoginUser(ProofOfWork.ProofOfWorkResponseHelper preLoginChallengeResp, string preLoginToken, Action<LoginResult, string> callback)
        {
            var request = new SelfTrainingLoginRequestHelper
            {
                clientVer = ClientVer.v,
                Lang = GlobalConst.GetSystemUnityLocale(),
                PreLoginToken = preLoginToken,
                PreLoginChallengeResp = preLoginChallengeResp
            };

            // Same pattern as InnerLoginUser, plus the self-training therapist token, which must
            // also be present for success.
            string loginToken = null, userID = null, displayMsgTxt = null, urlToOpen = null, SelfTrainingTherapistToken = null;
            var callbackDone = false;
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/selfTrainingLoginUser",
                request,
                jsonData =>
                {
                    loginToken = (string)jsonData["LoginToken"];
                    userID = (string)jsonData["UserID"];
                    SelfTrainingTherapistToken = (string)jsonData["SelfTrainingTherapistToken"];
                    if (jsonData.Keys.Contains("LoginOK")
                            && !((bool)jsonData["LoginOK"]))
                    {
                        loginToken = null;
                        userID = null;
                    }
                    if (jsonData.Keys.Contains("DisplayMsgTxt"))
                    {
                        displayMsgTxt = (string)jsonData["DisplayMsgTxt"];
                    }
                    if (jsonData.Keys.Contains("URLToOpen"))
                    {
                        urlToOpen = (string)jsonData["URLToOpen"];
                    }
                },
                (long httpStatusCode, string url) =>
                {
                    Debug.LogError("error: WWWW(/api/selfTrainingLoginUser) failed");

                    // HTTP 404 means the four-character ID is unknown; every other code is
                    // reported as a connection problem.
                    if (httpStatusCode == 404)
                    {
                        callback(new LoginResult(LoginResultStatus.UnknownSelfTrainingLoginID, null, String.Empty, null, null), String.Empty);
                    }
                    else
                    {
                        callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, String.Empty, null, null), String.Empty);
                    }
                    callbackDone = true;
                }
            );

            // Any of the three values missing counts as failure, so a response without
            // SelfTrainingTherapistToken is rejected even if it carries a valid login token.
            if (string.IsNullOrEmpty(loginToken) || string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(SelfTrainingTherapistToken))
            {
                yield return LogoutUser();
                Debug.LogError("error: DeJSON(/api/selfTrainingLoginUser) failed");
                if (!callbackDone)
                {
                    callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, null, displayMsgTxt, urlToOpen), String.Empty);
                }
                yield break;
            }

            // to be able to load the user's profile and his patient record, we need these id's
            LoginToken = loginToken;

            HA_User u = null;
            // The user is read with wasSelfTrainingLogin true, which is passed on to
            // HA_User.LoadFromJSON.
            yield return ReadUserByserID(userID, true, (uu, pp) => { u = uu; }, () => { });
            if (u == null)
            {
                yield return LogoutUser();
                callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, null, null, null), String.Empty);
                yield break;
            }

            // On success the caller receives the therapist token from this response together with
            // the loaded user.
            callback(new LoginResult(LoginResultStatus.Success, u, null, displayMsgTxt, urlToOpen), SelfTrainingTherapistToken);
        }

        private class ReadHighscoreListsRequestHelper
        {
            public string clientVer;
            public string Lang;
            public string LoginToken;
            public string Gender;
            public int YearOfBirth;
            public string PatientID;
            public String[] Trainings;
        }

        public static IEnumerator ReadHighscoreLists(HA_User patient, List<GlobalConst.HA_TrainModule> trainings, List<String> FakePatNames, System.Action<Dictionary<GlobalConst.HA_TrainModule, List<HighScoreSceneScript.NameAndPoints>>> callback)
        {
            // patient.patient must be non-null because gender, year of birth and patient ID are
            // all read from it.
            var highscoreSummQuery = new ReadHighscoreListsRequestHelper
            {
                clientVer = ClientVer.v,
                Lang = GlobalConst.GetSystemUnityLocale(),
                LoginToken = LoginToken,
                Gender = patient.patient.gender.ToString(),
                YearOfBirth = patient.patient.yearOfBirth,
                PatientID = patient.patient.patientID.ToJsonValue()
            };
            // Trainings are sent as enum member names, and the response is keyed by the same
            // names.
            highscoreSummQuery.Trainings = new String[trainings.Count];
            for (int i = 0; i < trainings.Count; i++)
            {
                highscoreSummQuery.Trainings[i] = trainings[i].ToString();
            }

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/readHighscores",
                highscoreSummQuery,
                (JsonData jsonData) =>
                {
                    UpdateLoginDataAfterAPICall(jsonData);
                    var highscoreLists = new Dictionary<GlobalConst.HA_TrainModule, List<HighScoreSceneScript.NameAndPoints>>();

                    // Lists follow the order of the requested trainings, and a duplicate in
                    // trainings would make Dictionary.Add throw.
                    foreach (var train in trainings)
                    {
                        var module = new List<HighScoreSceneScript.NameAndPoints>();
                        highscoreLists.Add(train, module);

                        // Each requested training must have an entry under HighscoreLists with
                        // Points and NameIndices arrays of the same order, where element i of one
                        // belongs to element i of the other.
                        JsonData pointsJSON = jsonData["HighscoreLists"][train.ToString()]["Points"];
                        JsonData namesJSON = jsonData["HighscoreLists"][train.ToString()]["NameIndices"];
                        for (int i = 0; i < pointsJSON.Count; i++)
                        {
                            // Server name indices are wrapped onto the caller's name list. For
                            // example, index 7 with 5 names picks FakePatNames[2].
                            var rndNameIdx = (int)namesJSON[i] % FakePatNames.Count;
                            var achievedPoints = (int)pointsJSON[i];

                            module.Add(new HighScoreSceneScript.NameAndPoints(FakePatNames[rndNameIdx], achievedPoints));
                        }
                    }

                    callback(highscoreLists);
                },
                JSON.DefaultErrorHandler
            );
        }

        /// <summary>
        /// Streams each received chunk into the hash and into the output file at once, so the file
        /// never needs to be read back to hash it.
        /// </summary>
        private class HashingFileDownloader : DownloadHandlerScript
        {
            private BinaryWriter writer;
            private SHA256 hasher;

            public HashingFileDownloader(BinaryWriter _writer, SHA256 _hasher, byte[] downloadBuffer) : base(downloadBuffer)
            {
                writer = _writer;
                hasher = _hasher;
            }

            protected override bool ReceiveData(byte[] data, int dataLength)
            {
                // Returning false tells UnityWebRequest to stop receiving, so an empty chunk ends
                // the download.
                if (data == null || data.Length < 1)
                {
                    Debug.LogError("HashingFileDownloader :: ReceiveData - received a null/empty buffer");
                    return false;
                }

                try
                {
                    // The hash is updated before the write. If either throws, returning false ends
                    // the download.
                    hasher.TransformBlock(data, 0, dataLength, null, 0);
                    writer.Write(data, 0, dataLength);
                }
                catch
                {
                    return false;
                }

                return true;
            }

            protected override void CompleteContent()
            {
                // Finishing with zero bytes from a one-byte buffer completes the hash, so
                // hasher.Hash can be read afterwards.
                var emptyBuf = new byte[1];
                hasher.TransformFinalBlock(emptyBuf, 0, 0);
            }

            /// <summary>
            /// Content length is not used; chunks are handled as they arrive.
            /// </summary>
            protected override void ReceiveContentLength(int contentLength)
            {
            }
        }

        // downloads the file to outputPath while computing its SHA-256 hash
        // doneCallback->hash - SHA-256 hash of the downloaded data
        public static IEnumerator DownloadAndSHA256HashFile(string url, string outputPath, Action<bool, byte[]> doneCallback)
        {
            // A 64 KiB buffer (1 << 16 = 65536 bytes) that Unity reuses for each received chunk.
            var buffer = new byte[1 << 16];
            var hasher = SHA256.Create();
            using (var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create)))
            {
                using (var request = new UnityWebRequest(url, "GET"))
                {
                    request.downloadHandler = new HashingFileDownloader(writer, hasher, buffer);
                    yield return request.SendWebRequest();
                    // On a network or HTTP error the callback gets false and null. The using
                    // blocks still dispose the request and the file as the coroutine exits.
                    if (request.isNetworkError || request.isHttpError)
                    {
                        doneCallback(false, null);
                        yield break;
                    }
                }
            }

            // Runs after both using blocks have ended, so the file has been closed before the
            // callback sees the hash.
            doneCallback(true, hasher.Hash);
        }

        private class ReadSelfUpdateUrlRequestHelper
        {
            public string clientVer;
            public string Lang;
            public string AppVersion;
        }
        /// <summary>
        /// Has two states. The parameterless constructor means no update and leaves every other
        /// property unset. The full constructor always marks an update as available.
        /// </summary>
        public class ReadSelfUpdateResult
        {
            public bool UpdateAvailable { get; private set; }
            public string UpdateInstallerPartsBaseUrl { get; private set; }
            public Byte[] UpdateInstallerRSA_PKCS15 { get; private set; }
            public List<Byte[]> UpdateInstallerPartRSA_PKCS15s { get; private set; }
            public String InstallerLocalFilename { get; private set; }
            public String UpdateInstallerCmndlineArgs { get; private set; }
            public SelfUpdater.UpdateExecutionType UpdateExecutionType { get; private set; }

            /// <summary>
            /// Valid only for a result built with the full constructor, since otherwise the list is
            /// null.
            /// </summary>
            public int NumUpdateInstallerParts() { return UpdateInstallerPartRSA_PKCS15s.Count; }

            public ReadSelfUpdateResult(string _UpdateInstallerPartsBaseUrl, Byte[] _UpdateInstallerRSA_PKCS15, List<Byte[]> _UpdateInstallerPartRSA_PKCS15s,
                                        String _InstallerLocalFilename, String _UpdateInstallerCmndlineArgs, SelfUpdater.UpdateExecutionType _UpdateExecutionType)
            {
                UpdateInstallerPartsBaseUrl = _UpdateInstallerPartsBaseUrl;
                UpdateInstallerRSA_PKCS15 = _UpdateInstallerRSA_PKCS15;
                UpdateInstallerPartRSA_PKCS15s = _UpdateInstallerPartRSA_PKCS15s;
                InstallerLocalFilename = _InstallerLocalFilename;
                UpdateInstallerCmndlineArgs = _UpdateInstallerCmndlineArgs;
                UpdateExecutionType = _UpdateExecutionType;
                UpdateAvailable = true;
            }

            public ReadSelfUpdateResult()
            {
                UpdateAvailable = false;
            }
        }

        public static IEnumerator ReadSelfUpdateUrl(Action<ReadSelfUpdateResult> callback)
        {
            var readSelfUpdateQuery = new ReadSelfUpdateUrlRequestHelper
            {
                clientVer = ClientVer.v,
                Lang = GlobalConst.GetSystemUnityLocale(),
                AppVersion = Application.version,
            };

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/readSelfUpdateUrl",
                readSelfUpdateQuery,
                (JsonData jsonData) =>
                {
                    // Missing keys read as empty strings. If any of the three required strings is
                    // empty, or the per-part list is missing, the result is no update.
                    var updateInstallerPartsBaseUrl = JSON.GetStringOrDefault(jsonData, "UpdateInstallerPartsBaseURL", string.Empty);
                    var updateInstallerRSA_PKCS15StrHex = JSON.GetStringOrDefault(jsonData, "UpdateInstallerRSA_PKCS15", string.Empty);
                    var installerLocalFilename = JSON.GetStringOrDefault(jsonData, "InstallerLocalFilename", string.Empty);
                    var installerCmndlineArgs = JSON.GetStringOrDefault(jsonData, "UpdateInstallerCmndlineArgs", string.Empty);
                    var updateExecutionType = JSON.GetEnumVal<SelfUpdater.UpdateExecutionType>(jsonData, "UpdateExecutionType", SelfUpdater.UpdateExecutionType.NoOverride);
                    if (String.IsNullOrEmpty(updateInstallerPartsBaseUrl)
                                || String.IsNullOrEmpty(updateInstallerRSA_PKCS15StrHex)
                                || String.IsNullOrEmpty(installerLocalFilename)
                                || (!jsonData.Keys.Contains("UpdateInstallerPartRSA_PKCS15s")))
                    {
                        callback(new ReadSelfUpdateResult());
                        return;
                    }

                    var updateInstallerPartRSA_PKCS15sHex = new List<byte[]>();
                    var _UpdateInstallerPartRSA_PKCS15s = jsonData["UpdateInstallerPartRSA_PKCS15s"];
                    // Each hex string is converted to bytes in the server's order, so the list
                    // index matches the position in the JSON array.
                    for (int i = 0; i < _UpdateInstallerPartRSA_PKCS15s.Count; i++)
                    {
                        var currupdateInstallerPartRSA_PKCS15sHex = ByteTools.HexStr2ByteArr((string)_UpdateInstallerPartRSA_PKCS15s[i]);
                        updateInstallerPartRSA_PKCS15sHex.Add(currupdateInstallerPartRSA_PKCS15sHex);
                    }

                    var updateInstallerComponentRSA_PKCS15Hex = ByteTools.HexStr2ByteArr(updateInstallerRSA_PKCS15StrHex);

                    callback(new ReadSelfUpdateResult(updateInstallerPartsBaseUrl, updateInstallerComponentRSA_PKCS15Hex, updateInstallerPartRSA_PKCS15sHex,
                                                      installerLocalFilename, installerCmndlineArgs, updateExecutionType));
                },
                JSON.DefaultErrorHandler
            );
        }

        public static IEnumerator GetTrainingRecommendations(HA_Patient patient, Action<bool, Dictionary<GlobalConst.HA_TrainModule, TrainingRecommendation>, List<VISCConst.VISCScreenings>, List<HemianopsiaSettingRecommendation>> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getTrainingRecommendations",
                                                         new ReadPatientRequestHelper(patient),
                (JsonData jsonData) =>
                {
                    UpdateLoginDataAfterAPICall(jsonData);

                    // Recommendations for the same module are merged into the first one via
                    // AddMoreReasons, so the dictionary holds at most one entry per module.
                    var output = new Dictionary<GlobalConst.HA_TrainModule, TrainingRecommendation>();
                    if (jsonData.Keys.Contains("Recommendations"))
                    {
                        var _input = jsonData["Recommendations"];
                        for (int i = 0; i < _input.Count; i++)
                        {
                            var recommendation = new TrainingRecommendation(_input[i]);
                            if (output.ContainsKey(recommendation.Recommended))
                            {
                                output[recommendation.Recommended].AddMoreReasons(recommendation);
                            }
                            else
                            {
                                output.Add(recommendation.Recommended, recommendation);
                            }
                        }
                    }

                    List<VISCConst.VISCScreenings> screeningsDoneByPat = new List<VISCConst.VISCScreenings>();
                    if (jsonData.Keys.Contains("ScreeningsDoneByPat"))
                    {
                        var _screens = jsonData["ScreeningsDoneByPat"];
                        for (int i = 0; i < _screens.Count; i++)
                        {
                            // The third argument is the fallback value handed to JSON.GetEnumVal
                            // for this entry.
                            screeningsDoneByPat.Add(JSON.GetEnumVal<VISCConst.VISCScreenings>(_screens, i, VISCConst.VISCScreenings.unused));
                        }
                    }

                    var hemiSettRecomms = new List<HemianopsiaSettingRecommendation>();
                    if (jsonData.Keys.Contains("HemiRecommendations"))
                    {
                        var _hemiRecomJSON = jsonData["HemiRecommendations"];
                        for (int i = 0; i < _hemiRecomJSON.Count; i++)
                        {
                            hemiSettRecomms.Add(new HemianopsiaSettingRecommendation(_hemiRecomJSON[i]));
                        }
                    }

                    // The flag is true only when at least one recommendation arrived; the two
                    // lists may be empty.
                    callback(output.Count > 0, output, screeningsDoneByPat, hemiSettRecomms);
                },
                (long httpStatusCode, string url) =>
                {
                    JSON.DefaultErrorHandler(httpStatusCode, url);
                    // On failure the dictionary is null while both lists are empty, so callers
                    // must check the flag before using the dictionary.
                    callback(false, null, new List<VISCConst.VISCScreenings>(), new List<HemianopsiaSettingRecommendation>());
                }
            );
        }

        private class GetPatientsTherapistsEMailAddressReqHelper
        {
            public string clientVer;
            public string Lang;
            public string LoginToken;

            public GetPatientsTherapistsEMailAddressReqHelper(HA_Patient patient)
            {
                clientVer = ClientVer.v;
                // Lang here is the patient's speech setting, not the system locale used by most
                // other requests.
                Lang = patient.speech;
                LoginToken = General.LoginToken;
            }
        }
        public static IEnumerator GetPatientsTherapistsEMailAddress(HA_Patient patient, Action<String> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getPatientsTherapistEmail", new GetPatientsTherapistsEMailAddressReqHelper(patient),
                jsonData =>
                {
                    UpdateLoginDataAfterAPICall(jsonData);
                    callback((string)jsonData["TherapistEmail"]);
                },
                (long httpStatusCode, string url) =>
                {
                    // The callback always runs with an empty string on failure. Only non-404
                    // failures are also passed to the default error handler.
                    callback("");
                    // no need to disturb the user with an error message about an optional parameter
                    if (httpStatusCode != 404)
                    {
                        JSON.DefaultErrorHandler(httpStatusCode, url);
                    }
                }
            );
        }
    }
}
