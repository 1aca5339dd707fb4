/*
 * Bundles what a successful user save returns: the IDs assigned to the user and the patient, plus
 * a display message and a URL to open, each stored as passed in.
 */
using UnityEngine;
using ObdaRo;

namespace ObdaRo
{
    public class SaveUserSuccessResult
    {
        public HA_DataID userID;
        public HA_DataID patientID;
        public string displayMsgTxt;
        public string urlToOpen;

        public SaveUserSuccessResult(HA_DataID _userID, HA_DataID _patientID, string _displayMsgTxt, string _urlToOpen)
        {
            userID = _userID;
            patientID = _patientID;
            displayMsgTxt = _displayMsgTxt;
            urlToOpen = _urlToOpen;
        }
    }
}
