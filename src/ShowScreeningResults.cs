/*
 * Shows the chosen patient's screening result image and lets the user email the result as a PDF.
 * On start it sets the return scene, initialises the scene text, tints and hides the send panel,
 * and then starts a coroutine. That coroutine loads the image and the patient and therapist
 * addresses behind a loading panel, then calls back to size the zoomable image. One button handler
 * checks which button is selected and does one of three things: opens the send dialog, copies a
 * stored address into the input field, or sends the PDF. After a send, the panel shows a
 * confirmation and hides itself five seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShowScreeningResults : MonoBehaviour
{
    #region Serialized UI References
    [SerializeField] private Image resultImage = null;
    [SerializeField] private Image sendPanel = null;
    [SerializeField] private HeadAppButton eMailSendButton = null;
    [SerializeField] private HeadAppButton eMailPatientButton = null;
    [SerializeField] private HeadAppButton eMailTherapistButton = null;
    [SerializeField] private HeadAppButton inputAddressButton = null;
    [SerializeField] private TextMeshProUGUI sendHeadlineText = null;
    [SerializeField] private TMP_InputField eMailInputField = null;
    #endregion


    #region Private Vars
    private string patientEmail;
    private string therapistEmail;
    #endregion


    #region Private Properties
    /// <summary>
    /// Looks up the TextParser singleton on every access instead of caching it.
    /// </summary>
    private TextParser tp { get { return TextParser.Instance; } }
    #endregion


    void Start()
    {
        SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");

        tp.InitalizeScene("HeadApp");
        // The panel gets the brand's main colour with its saturation set to 0.1, and starts hidden
        // until the address button opens it.
        sendPanel.color = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);
        sendPanel.gameObject.SetActive(false);

        // The callback runs only once the image and both addresses are loaded, because it is the
        // coroutine's last step.
        StartCoroutine(LoadresultsImage(ImageLoadedCallback));
    }


    #region Private Methods
    IEnumerator LoadresultsImage(System.Action callBack)
    {
        SceneFader.instance.ShowLoadingPanel();

        HA_User loggedInUser = UserDataSaver.instance.loggedinUser;
        HA_User chosenUser = UserDataSaver.instance.choosenUser;

        //Get VISC Image
        yield return ObdaRo.VISC.GetVISCResultImg(chosenUser.patient, (txt =>
        {
            resultImage.sprite = TextureFunctions.GetSprite(txt as Texture2D);
        }));

        // Get Patient's eMail address
        patientEmail = chosenUser.userEmail;
        // Only a patient login needs a server request for the therapist address; any other user
        // kind uses its own address.
        if (loggedInUser.userKind == HA_UserKind.ukPatient)
        {
            // For a patient login the therapist address is fetched for the patient's therapist.
            yield return ObdaRo.General.GetPatientsTherapistsEMailAddress(loggedInUser.patient, te => { therapistEmail = te; });
        } else
        {
            // A therapist's own address is offered as the therapist address.
            therapistEmail = UserDataSaver.instance.loggedinUser.userEmail;
        }

        SceneFader.instance.HideLoadingPanel();
        // Runs after the loading panel is hidden, so the zoom sizing sees the sprite that was just
        // assigned.
        callBack();
    }


    // Callback if the image was loaded
    void ImageLoadedCallback()
    {
        resultImage.gameObject.GetComponent<UIZoomImage>().InitializeSize();
    }

    /// <summary>
    /// Dispatcher for the eMail related Actions
    /// </summary>
    public void OnEmailButtonPressed()
    {
        // Each check compares the EventSystem's selected object, so all four buttons can share
        // this one handler.
        if(EventSystem.current.currentSelectedGameObject == eMailSendButton.gameObject)
        {
            Debug.Log("eMailSendButton clicked");
            // Sends to whatever text is in the input field at that moment; the confirmation
            // appears only when the send callback fires.
            StartCoroutine(ObdaRo.VISC.SendVISCResultPDFViaEMail(UserDataSaver.instance.choosenUser.patient, eMailInputField.text, () =>
            {
                ShowSentMessage();
            }));
        }

        if(EventSystem.current.currentSelectedGameObject == inputAddressButton.gameObject)
        {
            Debug.Log("inputAddressButton clicked");
            ShowSendDialog();
            return;
        }

        if (EventSystem.current.currentSelectedGameObject == eMailPatientButton.gameObject)
        {
            Debug.Log("aMailPatientButton clicked");
            eMailInputField.text = patientEmail;
            eMailInputField.Select();
            return;
        }

        if (EventSystem.current.currentSelectedGameObject == eMailTherapistButton.gameObject)
        {
            Debug.Log("eMailTherapistButton clicked");
            eMailInputField.text = therapistEmail;
            eMailInputField.Select();
            return;
        }
    }


    /// <summary>
    /// Shows the dialog for entering the eMail address
    /// </summary>
    private void ShowSendDialog()
    {
        sendPanel.gameObject.SetActive(true);

        tp.SetTextToMarker(sendHeadlineText, "Send Headline");
        eMailInputField.transform.parent.gameObject.SetActive(true);
        // The send button's grandparent holds the send controls, and ShowSentMessage hides that
        // same container.
        eMailSendButton.transform.parent.parent.gameObject.SetActive(true);

        eMailInputField.text = string.Empty;

        // A shortcut button is shown only when its address is non-empty.
        eMailPatientButton.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(patientEmail));
        eMailTherapistButton.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(therapistEmail));

        // The patient address is preferred; for example, with an empty patient address and a known
        // therapist address, the field is filled with the therapist's.
        if (!string.IsNullOrEmpty(patientEmail))
        {
            eMailInputField.text = patientEmail;
        } else if (!string.IsNullOrEmpty(therapistEmail))
        {
            eMailInputField.text = therapistEmail;
        }
        eMailInputField.Select();
    }


    /// <summary>
    /// Shows the message that the sent message was sent
    /// </summary>
    private void ShowSentMessage()
    {
        tp.SetTextToMarker(sendHeadlineText, "Sent Headline");
        eMailInputField.transform.parent.gameObject.SetActive(false);
        eMailSendButton.transform.parent.parent.gameObject.SetActive(false);

        // Once the panel closes, the input and send rows stay hidden until ShowSendDialog turns
        // them on again.
        StartCoroutine(CloseSendPanel(5.0f));
    }


    /// <summary>
    /// Closes the send panel after a certain amount of seconds
    /// </summary>
    /// <param name="afterSeconds"></param>
    /// <returns></returns>
    private IEnumerator CloseSendPanel(float afterSeconds)
    {
        // WaitForSeconds counts scaled game time, so the delay stretches if Time.timeScale is
        // lowered.
        yield return new WaitForSeconds(afterSeconds);
        sendPanel.gameObject.SetActive(false);
    }
    #endregion
}
