/*
 * Carries the outcome of a login: a status, plus an optional user, detailed error, display text
 * and URL to open. Each of these is null when the constructor is not given it.
 */
using UnityEngine;
using ObdaRo;

namespace ObdaRo
{
    public class LoginResult
    {
        public LoginResultStatus status;
        public HA_User user;
        public string detailedErrorMsg;
        public string displayMsgTxt;
        public string urlToOpen;

        public LoginResult(LoginResultStatus _status, HA_User _user = null, string _detailedErrorMsg = null, string _displayMsgTxt = null, string _urlToOpen = null)
        {
            status = _status;
            user = _user;
            detailedErrorMsg = _detailedErrorMsg;
            displayMsgTxt = _displayMsgTxt;
            urlToOpen = _urlToOpen;
        }
    }
}
