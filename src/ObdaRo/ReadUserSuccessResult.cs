/*
 * Bundles what a successful user read returns: the user, the patient, a display message and a URL
 * to open, each stored as passed to the constructor.
 */
using UnityEngine;
using ObdaRo;

namespace ObdaRo
{
    public class ReadUserSuccessResult
    {
        public HA_User user;
        public HA_Patient pat;
        public string displayMsgTxt;
        public string urlToOpen;

        public ReadUserSuccessResult(HA_User _user, HA_Patient _pat, string _displayMsgTxt, string _urlToOpen)
        {
            user = _user;
            pat = _pat;
            displayMsgTxt = _displayMsgTxt;
            urlToOpen = _urlToOpen;
        }
    }
}
