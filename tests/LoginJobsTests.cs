// The login and registration jobs, played in process as the Player plays them, against the server stand-in.
using System;
using System.IO;
using ObdaRo;
using UnityEngine;
using Xunit;

[Collection("server stand-in")]
public class LoginJobsTests : ProgramPlay
{
    /// <summary>
    /// The grace-days setting is static and outlives one test; one test here sets it to -1, so it
    /// is put back before the server stops.
    /// </summary>
    public override void Dispose()
    {
        GameServer.GraceDaysWithoutEmailConfirm = 2;
        base.Dispose();
    }

    /// <summary>The logged-in therapist adds a patient in PatientEditScene.</summary>
    private void AddPatient(string name, string email, string password)
    {
        // Every field is filled before the continue handler runs; the 3-unit wait leaves time for
        // the server's answer before the scene is checked.
        Do("load PatientEditScene", "set patientNameInputField " + name, "set yOBInputField 1948",
           "set emailInputField " + email, "set passwordInputField " + password, "set passwordRepeatInputField " + password,
           "call OnContinueButtonClicked", "wait 3");
        Assert.Equal("PatientListScene", Scene);
    }

    /// <summary>
    /// The outcome is not checked here; each caller asserts the scene or the message it expects.
    /// </summary>
    private void LogIn(string email, string password) =>
        Do("set emailInputField " + email, "set passwordInputField " + password, "call OnLoginButtonClicked", "wait 2");

    [Fact]
    public void ServerAddressIsSwitchedToThisMachineAndBackToProd()
    {
        ToThisMachine();
        // After the switch, the user-data address points at this run's loopback host on port 8000.
        Assert.Equal("http://" + Host + ":8000/", APIServerAddrs.UserDataServer());
        Assert.Contains("API-Server: " + Host, Do("show versionInfoText"));

        Do("call OnChangeServerButtonClicked");
        Assert.Contains("[" + Host + "]", Do("show serverAddressInputField"));
        // Typing "prod" switches back, so the host disappears from both the address and the
        // version line.
        Do("set serverAddressInputField prod", "call OnChangeServerOKButtonClicked");
        Assert.DoesNotContain(Host, APIServerAddrs.UserDataServer());
        Assert.DoesNotContain("API-Server", Do("show versionInfoText"));
    }

    [Fact]
    public void TherapistRegistersLogsInAndReachesThePatientList_WrongPasswordAndEmptyEmailAreRefused()
    {
        ToThisMachine();
        RegisterTherapist("anna@example.org", "geheim1");
        Assert.Equal("PatientListScene", Scene);

        // A new start keeps PlayerPrefs, so the registration's login carries over here.
        StartProgram();
        // Remember-me is turned off before the logout so the following start has no stored login
        // and stops at LoginScene.
        Do("call OnRememberMeChanged false", "call DoHandleLogout", "wait 1");
        StartProgram();
        Assert.Equal("LoginScene", Scene);
        // An empty e-mail is refused before the password matters.
        LogIn("", "geheim1");
        Assert.Contains("Please type your e-mail address.", Do("show tmpMessagePanel"));
        LogIn("anna@example.org", "falsch");
        Assert.Contains("The password for anna@example.org is wrong.", Do("show tmpMessagePanel"));
        // The message panel is closed before the next try so the next login is not hidden behind
        // it.
        Do("click tmpMessagePanel/Message Buttons/Message Panel Button");
        LogIn("anna@example.org", "geheim1");
        Assert.Equal("PatientListScene", Scene);
    }

    [Fact]
    public void VersionIsChosenHomeOrProfessional()
    {
        // Gives the login scene time to show its version choice before the button text is read.
        Do("wait 1");
        Assert.Contains("Home version (", Do("show homeVersionButtonText"));
        Do("call OnHomeVersionClicked");
        Assert.False(UserDataSaver.instance.ProfessionalVersion);
        Assert.Contains("Home version", Do("show versionText"));

        // Reopening the choice and picking the professional version flips the saved flag back.
        Do("call OnChangeVersionButtonClicked", "call OnProVersionClicked");
        Assert.True(UserDataSaver.instance.ProfessionalVersion);
        Assert.Contains("Professional version", Do("show versionText"));
    }

    [Fact]
    public void PatientRegistersAtHomeAndLogsInToModuleChoice()
    {
        ToThisMachine();
        // The home version's registration leads to PatientEditScene, where the professional
        // version leads to UserEditScene.
        Do("call OnHomeVersionClicked", "call OnRegisterButtonClicked", "wait 2");
        Assert.Equal("PatientEditScene", Scene);
        Do("set patientNameInputField Paul Meier", "set yOBInputField 1950", "set emailInputField paul@example.org",
           "set passwordInputField geheim2", "set passwordRepeatInputField geheim2", "call OnContinueButtonClicked");
        // Continuing without ticking the terms is refused with a message; the next line closes it,
        // ticks the toggle and continues again.
        Assert.Contains("Please accept the terms of use.", Do("show messagePanel"));
        Do("click messagePanel/Message Buttons/Message Panel Button", "set acceptToogle true", "call OnContinueButtonClicked", "wait 3");
        Assert.Equal("ModuleChoiceScene", Scene);

        LogOut();
        LogIn("paul@example.org", "geheim2");
        Assert.Equal("ModuleChoiceScene", Scene);
        Assert.Equal(HA_UserKind.ukPatient, UserDataSaver.instance.loggedinUser.userKind);
        // A self-registered patient is both the logged-in and the chosen user, one and the same
        // object.
        Assert.Same(UserDataSaver.instance.loggedinUser, UserDataSaver.instance.choosenUser);
    }

    [Fact]
    public void SelfTrainingIdLogsInThePatient_UnknownIdIsRefusedWithAGrowingWait()
    {
        ToThisMachine();
        RegisterTherapist("tom@example.org", "geheim3");
        AddPatient("Eva Roth", "eva@example.org", "geheim4");
        // The user-edit scene offers the self-training device only to a subscription that covers home
        // use, which the stand-in grants nobody; the test makes this device one with its own call.
        string token = null;
        // The preparation runs as a coroutine on the saver's object; its callback hands over the
        // token, and the loop below waits for it.
        UserDataSaver.instance.StartCoroutine(General.PrepareSelfTrainingLogin(t => token = t));
        Assert.True(EngineHost.RunUntil(() => token != null, 10));
        SelfTrainingPrefs.Set(UserDataSaver.instance.loggedinUser, token);
        // The therapist has exactly one patient, so the single server entry is Eva's and its short
        // ID is the one to log in with.
        string id = Assert.Single(TrainingPlay.PatientsOnServer()).ShortUserID;
        // Saving the therapist's data with the self-training toggle untouched keeps the device.
        Do("call OnTherapistButtonClicked", "wait 2", "call OnContinueButtonClicked", "wait 3");
        Assert.True(SelfTrainingPrefs.IsSelftrainingDevice);

        LogOut();
        // Any ID that differs from the real one will do: "FFFF", or "EEEE" if the real ID happens
        // to be "FFFF".
        string unknownId = id == "FFFF" ? "EEEE" : "FFFF";
        // After the first refusal the button is still disabled at 0.5 but enabled again by 1.1,
        // when the next call goes through.
        Do("set patIDInputField " + unknownId, "call OnPatIDLoginButtonClicked", "wait 0.5");
        Assert.Contains("This ID is unknown.", Do("show patIDErrorText"));
        Assert.Contains("disabled", Do("show patIDLoginButton"));
        Do("wait 0.6");
        // The second refusal locks longer: still disabled 1.5 after the click, enabled by 2.1, so
        // the wait has grown.
        Do("call OnPatIDLoginButtonClicked", "wait 1.5");
        Assert.Contains("disabled", Do("show patIDLoginButton"));
        Do("wait 0.6");
        Assert.DoesNotContain("disabled", Do("show patIDLoginButton"));

        // With the real ID the patient logs in without a password and becomes the chosen user.
        Do("set patIDInputField " + id, "call OnPatIDLoginButtonClicked", "wait 3");
        Assert.Equal("ModuleChoiceScene", Scene);
        Assert.Equal("Eva Roth", UserDataSaver.instance.choosenUser.userCode);
    }

    [Fact]
    public void TermsAreAccepted_PasswordResetIsSent_RememberedLoginStartsByToken_LogoutForgetsIt()
    {
        ToThisMachine();
        RegisterTherapist("tom@example.org", "geheim3");
        AddPatient("Eva Roth", "eva@example.org", "geheim4");
        LogOut();

        // A patient created by a therapist has not yet accepted the terms, so the first login
        // stays on LoginScene and shows the terms panel.
        LogIn("eva@example.org", "geheim4");
        Assert.Equal("LoginScene", Scene);
        // The accept toggle is clicked before the terms handler runs; the handler then completes
        // the login.
        Do("click termsOfServiceAcceptPanel/TOS Accept Button", "call OnTermsButtonClicked", "wait 3");
        Assert.Equal("ModuleChoiceScene", Scene);
        Assert.True(UserDataSaver.instance.loggedinUser.userHasAcceptedTermsOfService);

        LogOut();
        // The reset request goes to the address in the e-mail field; a known address gets the
        // confirmation, an unknown one the no-account message.
        Do("set emailInputField eva@example.org", "call OnForgottenPasswordButtonClicked", "wait 1");
        Assert.Contains("We have sent you an e-mail with a link", Do("show tmpMessagePanel"));
        Do("set emailInputField nobody@example.org", "call OnForgottenPasswordButtonClicked", "wait 1");
        Assert.Contains("There is no account for nobody@example.org.", Do("show tmpMessagePanel"));

        // Remember-me is set before logging in, so the next start finds a stored login and goes
        // straight to ModuleChoiceScene.
        Do("set rememberMeCheckbox true", "call OnRememberMeChanged true");
        LogIn("eva@example.org", "geheim4");
        Assert.Equal("ModuleChoiceScene", Scene);
        StartProgram();
        Do("wait 2");
        Assert.Equal("ModuleChoiceScene", Scene);

        // LogOut turns remember-me off before logging out and starting again, so this start lands
        // on LoginScene.
        LogOut();
        Do("wait 2");
        Assert.Equal("LoginScene", Scene);
    }

    [Fact]
    public void ExpiredEmailConfirmationStopsTheLogin_ConfirmationIsResent()
    {
        // A negative grace period means the unconfirmed e-mail is already overdue at registration.
        GameServer.GraceDaysWithoutEmailConfirm = -1;
        ToThisMachine();
        RegisterTherapist("ina@example.org", "geheim5");
        LogOut();

        LogIn("ina@example.org", "geheim5");
        Assert.Equal("LoginScene", Scene);
        Assert.Contains("[ina@example.org]", Do("show emailRetypeInputField"));
        // The resend call goes to the Player directly, and its reply must be empty.
        Assert.Equal("", player.Command("call OnResendEmailButton"));
        Do("wait 1");
        // After the resend the login scene still offers the address for retyping and stays where
        // it is.
        Assert.Contains("[ina@example.org]", Do("show emailRetypeInputField"));
        Assert.Equal("LoginScene", Scene);
    }

    [Fact]
    public void SavedTextPoolOfAHigherVersionWins_ItsValuesReadAsThePoolFormatSays()
    {
        // The pool file carries version 99, above the built-in one, and exercises the format: a
        // value between (* and *) spanning lines with a ; comment line, a | separated choice list,
        // an @Section.Key link, and a value ending in ****.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR"), "HeadApp.en-US.txt"),
            "TextAssetVersion:99\n@GlobalText\nLoading Text:Wait\n@LoginScene\n  Multi:(*first line\n; a comment\nsecond line*)\n" +
            "Choice:one|two|three\nLink:@PatientEditScene.Target\nChanged:new text****\n@PatientEditScene\nTarget:linked text\n");
        // A new start is needed so the program reads the pool just written.
        StartProgram();
        TextParser texts = TextParser.Instance;

        Assert.Equal("first line\nsecond line", texts.GetValue("LoginScene", "Multi"));
        // The key is looked up as "choice" against "Choice" in the file, and index 1 of
        // one|two|three is "two".
        Assert.Equal("two", texts.GetValue("LoginScene", "choice", 1));
        Assert.Equal("linked text", texts.GetValue("LoginScene", "Link"));
        // The trailing **** is not part of the value.
        Assert.Equal("new text", texts.GetValue("LoginScene", "Changed"));
        // A key the pool does not hold yields text that starts with "missing translation".
        Assert.StartsWith("missing translation", texts.GetValue("LoginScene", "EmptyEmailField"));
    }

    [Fact]
    public void SeasonalLogosTheTextsNameAreFetchedAtStart()
    {
        // The first try (ProgramPlay's start) reaches no such host; the download tries again after 20 s.
        Environment.SetEnvironmentVariable("GAME_HOSTS", "gw.trainingapp.example=" + Host + ":8000");
        try
        {
            Do("wait 21");
            // Both downloaded pictures land in the persistent data folder.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "HeadAppLogoLarge.png")));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "HeadAppIconSmall.png")));
        }
        finally
        {
            // The host mapping is removed even when an assert fails, so later tests reach no
            // redirected host.
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        }
    }
}
