// The patient list, module choice, theme choice and IADL jobs, played in process as the Player plays them, against the server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using ObdaRo;
using UnityEngine;
using Xunit;

[Collection("server stand-in")]
public class PatientJobsTests : ProgramPlay
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with its own server and a
    /// freshly registered therapist at the patient list.
    /// </summary>
    public PatientJobsTests()
    {
        ToThisMachine();
        RegisterTherapist("tina@example.org", "geheim1");
        Assert.Equal("PatientListScene", Scene);
    }

    /// <summary>
    /// A therapist-made patient needs only a name and a year of birth; e-mail and password stay
    /// empty.
    /// </summary>
    private void AddPatient(string name, int yearOfBirth)
    {
        Do("call OnNewPatButtonClicked", "wait 2", "set patientNameInputField " + name, "set yOBInputField " + yearOfBirth,
           "call OnContinueButtonClicked", "wait 3");
        Assert.Equal("PatientListScene", Scene);
    }

    /// <summary>Continues with the chosen patient and declines the screening the module choice offers first.</summary>
    private void ToModuleChoice()
    {
        // Return-to-login is switched off so that continuing leads into the module choice.
        Do("set toggleReturnToLogin false", "call OnContinueButtonClicked", "wait 3", "click messagePanel/Message Buttons/Message Panel Button 2");
        Assert.Equal("ModuleChoiceScene", Scene);
    }

    [Fact]
    public void TherapistAddsFindsSortsAndRemovesPatients_ContinuesWithOne()
    {
        AddPatient("Bert Meier", 1950);
        AddPatient("Carla Stein", 1980);

        // The lower-case "bert" still finds Bert Meier, shown with his year of birth, and filters
        // Carla out.
        string found = Do("set searchInputField bert", "call OnSearchInputFieldValueChanged bert", "show patientListButtonHolder");
        Assert.Contains("Bert Meier (1950)", found);
        Assert.DoesNotContain("Carla", found);
        // Setting the field without text clears the search before sorting by name, which puts Bert
        // before Carla.
        string byName = Do("set searchInputField", "call OnToggleNameValueChanged true", "show patientListButtonHolder");
        Assert.True(byName.IndexOf("Bert") < byName.IndexOf("Carla"));
        // Calling the name toggle again reverses the order, so Carla comes first.
        string reversed = Do("call OnToggleNameValueChanged true", "show patientListButtonHolder");
        Assert.True(reversed.IndexOf("Carla") < reversed.IndexOf("Bert"));

        // The path names no index and so takes the first entry, which after the reversal is Carla.
        Do("click patientListButtonHolder/patientListboxElementPrefab(Clone)", "call OnDeletePatButtonClicked");
        Assert.Contains("Remove Carla Stein from your patient list?", Do("show deletePatExplanationText"));
        Do("call OnYesDelPatLocalButtonClicked", "wait 2");
        Assert.DoesNotContain("Carla", Do("show patientListButtonHolder"));
        // After the removal the server holds only Bert.
        Assert.Equal("Bert Meier", Assert.Single(TrainingPlay.PatientsOnServer()).userCode);

        // Data protection hides the name in the list and in the current patient's label, on the list's build and on a click.
        Assert.Contains("Current patient: B* M*", Do("set toggleDataprotection true", "call OnToggleDataprotectionValueChanged true", "show currentPatientLabelText"));
        // A click shows the same initials, one letter per word of the name.
        Assert.Contains("Current patient: B* M*", Do("click patientListButtonHolder/patientListboxElementPrefab(Clone)", "show currentPatientLabelText"));
        Assert.DoesNotContain("Bert", Do("show patientListButtonHolder"));
        // Data protection is switched off again so the module choice headline shows the full name.
        Do("set toggleDataprotection false", "call OnToggleDataprotectionValueChanged false");

        ToModuleChoice();
        Assert.Contains("Bert Meier (1950)", Do("show headlineText"));
    }

    [Fact]
    public void TherapistEditsHisDataAndUploadsAClinicLogo_ItShowsAfterARememberedLogin()
    {
        // A 4 × 2 pixel PNG in a new temporary folder serves as the logo to upload.
        string picture = Path.Combine(Directory.CreateTempSubdirectory().FullName, "logo.png");
        File.WriteAllBytes(picture, new Texture2D(4, 2).EncodeToPNG());
        Environment.SetEnvironmentVariable("GAME_HOSTS", "gw.trainingapp.example=" + Host + ":8000");   // the clinic logo server stays prod
        try
        {
            // Opens the therapist's data, sets the facility, opens the logo dialog, picks the
            // file, loads it and saves, waiting after each step that reaches the server.
            Do("call OnTherapistButtonClicked", "wait 2", "set facilityInputField Praxis Vogt",
               "call LoadLogoScript.OnLogoButtonClicked", "wait 1", "pick " + picture, "call LoadLogoScript.OnLoadLogoButtonClicked", "wait 2",
               "call OnContinueButtonClicked", "wait 3");
            Assert.Equal("PatientListScene", Scene);
            string logo = UserDataSaver.instance.loggedinUser.TherapistLogoImageID;
            // The upload gave the therapist a logo image ID.
            Assert.False(string.IsNullOrEmpty(logo));

            typeof(General).GetProperty("TherapistLogoImageBaseURL").SetValue(null, null);   // a new program knows it only from the server's answers
            StartProgram();   // the program again: the remembered login reads the therapist from the server
            Do("wait 3", "call OnTherapistButtonClicked", "wait 2");
            Assert.Contains("[Praxis Vogt]", Do("show facilityInputField"));
            Assert.Equal(logo, UserDataSaver.instance.loggedinUser.TherapistLogoImageID);
            Do("call LoadLogoScript.OnLogoButtonClicked", "wait 2");
            // The shown logo sits in a private field of the scene's logo script, read here by
            // reflection.
            var logoImage = (UnityEngine.UI.Image)typeof(LoadLogoScript).GetField("logoImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(UnityEngine.Object.FindObjectOfType<LoadLogoScript>());
            // A 4 × 2 texture is the uploaded picture coming back from the server.
            Assert.Equal((4, 2), (logoImage.sprite.texture.width, logoImage.sprite.texture.height));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        }
    }

    [Fact]
    public void ModuleChoiceShowsTheLicenceStateAndItsButtonsReachTheirScenes()
    {
        AddPatient("Bert Meier", 1950);
        ToModuleChoice();
        // The ATFO button carries the not-licensed text for this patient.
        Assert.Contains("not licensed", Do("show innerLargeButtonsPanel/ATFO/noLicenseText"));
        Assert.Contains("High scores need", Do("call OnHighscoreButtonClicked", "show messagePanel/Message Text"));
        foreach (var (button, scene) in new[] { ("OnResultButtonClicked", "ShowResultsScene"), ("OnScreeningResultsButtonClicked", "ShowScreeningResultsScene"),
                                                ("OnThemeChoiceButtonClicked", "ThemeChoiceScene"), ("OnPatientDataButtonClicked", "PatientListScene") })
        {
            // Each button is tried from a freshly loaded module choice, so one button's scene does
            // not affect the next.
            Do("load ModuleChoiceScene", "call " + button, "wait 3");
            Assert.Equal(scene, Scene);
        }
        // The last pair ended at PatientListScene, where ToModuleChoice starts.
        ToModuleChoice();
        Do("call OnBackButtonClicked", "wait 3");
        Assert.Equal("PatientListScene", Scene);
    }

    [Fact]
    public void UnlicensedModuleIsRefused_TherapistGetsTheMessage_PatientTheSubscriptions_ScreeningPasses()
    {
        AddPatient("Bert Meier", 1950);
        ToModuleChoice();
        // Clicking the unlicensed module leaves the therapist on the module choice with a message.
        Do("click innerLargeButtonsPanel/ATFO/ATFO", "wait 3");
        Assert.Equal("ModuleChoiceScene", Scene);
        Assert.Contains("This module is not licensed.", Do("show messagePanel/Message Text"));
        // After closing the message, switching to the NeuroVitalis tab reaches VISC, which opens
        // its screening selection.
        Do("click messagePanel/Message Buttons/Message Panel Button", "click largeButtonsTabsPanel/NeuroVitalis/theButton",
           "click innerLargeButtonsPanel/VISC/VISC", "wait 3");
        Assert.Equal("VISCSelectScreeningScene", Scene);

        LogOut();
        // A home patient is registered, declines the screening, opens all modules and picks SMEM;
        // a patient without a licence is sent to the subscriptions instead of a message.
        Do("call OnHomeVersionClicked", "call OnRegisterButtonClicked", "wait 2", "set patientNameInputField Paul Meier", "set yOBInputField 1950",
           "set emailInputField paul@example.org", "set passwordInputField geheim2", "set passwordRepeatInputField geheim2",
           "set acceptToogle true", "call OnContinueButtonClicked", "wait 3", "click messagePanel/Message Buttons/Message Panel Button 2",
           "call OnAllButtonClicked", "click gridWithScrollableButtons/SMEM/SMEM", "wait 3");
        Assert.Equal("SubscriptionsManagerScene", Scene);
    }

    [Fact]
    public void ThemeIsPickedAndKeptWithThePatient_ContinuesToTheSceneStoredForAfterIt_SMEMGetsItsPictures()
    {
        AddPatient("Bert Meier", 1950);
        ToModuleChoice();
        Do("call OnThemeChoiceButtonClicked", "wait 3");
        foreach (int theme in new[] { 0, 1, 2, 3, 4, 6, 7, 8, 9, 10 })   // Animals, Professions, Beauty, Sports and Surprise stay
            Do("click themeButtonsPanel/" + theme);
        // Theme 2 now shows its off state.
        Assert.Contains("themeButtonsPanel/2/off", Do("show themeButtonsPanel/2"));
        Do("call OnContinueButtonClicked", "wait 3");
        Assert.Equal("ModuleChoiceScene", Scene);
        HA_Patient patient = Assert.Single(TrainingPlay.PatientsOnServer()).patient;
        // The server's patient record keeps the choice: theme 2 is off, theme 5 is on.
        Assert.False(patient.GetThemeChoice(2));
        Assert.True(patient.GetThemeChoice(5));

        // SMEM loads directly; its image pool appears once the startup has fetched it, within a
        // limit of 60.
        Do("load SMEMStartupScene SMEM");
        Assert.True(EngineHost.RunUntil(() => SMEMDataSaver.instance.imgPool != null, 60));
        var shown = new HashSet<string>();
        for (int i = 0; i < 8; i++)   // each call the pool's next picture, round its list
            TrainingPlay.Run(SMEMDataSaver.instance.imgPool.GetImageTiles(1, 0, 0, ObdaRo.ImageLabelStatus.All, "en-US", tiles => shown.Add(tiles[0].GetLabel().Split(' ')[0]), () => { }));
        // Every word seen must belong to the kept themes' pictures; a picture from a switched-off
        // theme fails the test.
        Assert.Subset(new HashSet<string> { "Hund", "Katze", "Vogel", "Arzt", "Kamm", "Ball", "Geschenk" }, shown);   // the stand-in's pictures of those themes
    }

    [Fact]
    public void TherapistChoosesALicence_GetsToTheAddressForm_BuyingOnlineIsRefused()
    {
        AddPatient("Bert Meier", 1950);
        ToModuleChoice();
        // From the module choice the therapist opens the licence purchase, picks the HeadApp
        // licence and continues to the address form.
        Do("call OnBuyLicenseButtonClicked", "wait 3", "click SubscriptionsManagerSceneScript/HeadApp Button", "call OnLicenseChoosenButtonClicked", "wait 2");
        // The whole scene dump must not hold the notice that the licence can't be changed online.
        Assert.DoesNotContain("can't be changed online", Do("show"));
        // The street field starts empty.
        Assert.Contains("ifStreet = []", Do("show ifStreet"));
        // With the address filled and online purchase ticked, buying ends in the error message
        // below.
        Do("set ifFacility Praxis Berg", "set ifName Anna Berg", "set countryDropdown Germany", "set ifStreet Hauptstr. 1", "set ifZIP 10115",
           "set ifCity Berlin", "set toggleOnlinePurchase true", "call OnBuyButtonClicked", "wait 3");
        Assert.Contains("Error: no License purchased.", Do("show messagePanel"));
    }

    [Fact]
    public void IadlIsAnsweredAndItsScoreKeptWithThePatient_AgainRefusedBeforeThreeMonths()
    {
        AddPatient("Dora Lang", 1940);
        Do("call OnIADLButtonClicked", "wait 3");
        Assert.Equal("IADLScene", Scene);
        int[] answers = { 0, 1, 0, 3, 2, 0, 0, 1 };   // questions 2 and 5 beyond their scoring limit
        for (int i = 0; i < answers.Length; i++)
        {
            // Questions are numbered from 1 in the scene, answers from 0; each pick is followed by
            // the answer handler.
            Do($"click IADLSceneScript/Question {i + 1}/Answer {answers[i]}", "call OnAnswerButtonClicked");
        }
        // After all eight answers the finished button is shown.
        Assert.Contains("finishedButton", Do("show finishedButton"));
        Do("call OnFinishedButtonClicked", "wait 3");
        Assert.Contains("IADL score: 6", Do("show iADLButtonText"));
        // The score is stored with the patient on the server as a list holding one score.
        Assert.Equal(new List<int> { 6 }, Assert.Single(TrainingPlay.PatientsOnServer()).patient.IADLScores);

        // A second IADL right away is refused with the three-month notice.
        Do("call OnIADLButtonClicked", "wait 3");
        Assert.Contains("three months after the last score", Do("show messagePanel/Message Text"));
        // Confirming the notice returns to the patient list.
        Do("call OnMessagePanelButtonClicked", "wait 3");
        Assert.Equal("PatientListScene", Scene);
    }
}
