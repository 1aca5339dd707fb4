// Results, high scores, screening results, subscriptions and the self-update check, played in process as the Player plays them, against the server stand-in.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using ObdaRo;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the classes of one collection one after another rather than in parallel. These tests
/// need that because each one resets the shared engine, GAME_DATA_DIR and UserDataSaver.instance
/// through TrainingPlay.
/// </summary>
[Collection("server stand-in")]
public class ResultsJobsTests
{
    /// <summary>What the program logs while it runs act (Debug.Log writes to standard error).</summary>
    private static string Logged(Action act)
    {
        TextWriter old = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        // The finally puts the old writer back even when act throws, for example on a failed
        // assertion, so later tests do not keep logging into this writer.
        try { act(); } finally { Console.SetError(old); }
        return log.ToString();
    }

    [Fact]
    public void ResultsShowThePatientsSessionsPerModule_SendReportOpensTheServersTotals()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VIME);
        // One VIME session with 40 points and no errors is on the server before the module choice
        // loads, so the results scene has exactly one session to show.
        TrainingPlay.SaveVimeSession(play.PatientUser, 40, 0);
        play.Player.LoadScene("ModuleChoiceScene");
        EngineHost.RunFor(3);
        play.Do("call OnResultButtonClicked");
        play.WaitForScene("ShowResultsScene");

        play.Do("click ShowResultsSceneScript/Points Button");
        Assert.Matches(@"Node0 = \(bar: VIME, Points: \d+\)", play.Player.Command("show graph/Series0"));
        play.Do("call OnModuleChoiceButtonClicked");
        Assert.Contains("1 result", play.Player.Command("show gridWithScrollableButtons/VIME/buttonText"));

        // The send click shows up only as an Application.OpenURL line in the log, so the click and
        // two more engine runs are captured together.
        string log = Logged(() => { play.Do("click ShowResultsSceneScript/Send Email Button"); EngineHost.RunFor(2); });
        // Group 1 is the text after the prefix. If no such line was logged it is empty, and the
        // request below fails.
        string url = Regex.Match(log, @"Application.OpenURL: (\S+)").Groups[1].Value;
        Assert.Contains("VIME: 1 sessions", new HttpClient().GetStringAsync(url).Result);
    }

    [Fact]
    public void HighScoresListTheServersPointsOfOtherPatientsBesideThePatientsOwn()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VIME);
        HA_User rival = TrainingPlay.NewPatient(UserDataSaver.instance.loggedinUser);
        // SaveVimeSession sets UserDataSaver.instance.choosenUser to the patient it saves, so the
        // play's own patient is saved last to leave him as the chosen user. The rival is a second
        // patient of the same therapist, and with 60 points he takes place 1.
        TrainingPlay.SaveVimeSession(rival, 60, 0);
        TrainingPlay.SaveVimeSession(play.PatientUser, 40, 0);

        play.Player.LoadScene("ModuleChoiceScene");
        EngineHost.RunFor(3);
        play.Do("call OnHighscoreButtonClicked");
        play.WaitForScene("HighScoreScene");
        string lines = play.Player.Command("show highscorePanelRT");
        // The rival under a name made on the client, then the patient himself (no name given).
        Assert.Matches(@"Place 1""\n.*nameText = ""[^""]+""\n.*pointsText = ""60 points""\n.*\n.*Place 2""\n.*nameText = """"\n.*pointsText = ""40 points""", lines);
    }

    [Fact]
    public void ScreeningResultsAreSentByEmailToTheTypedAddress_TheTherapistsOwnIsOffered()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VISC);
        play.Player.LoadScene("ShowScreeningResultsScene");
        EngineHost.RunFor(2);
        play.Do("click inputAddressButton");
        play.Do("call OnEmailButtonPressed");
        // OnEmailButtonPressed first opens the send panel, which offers the therapist's own
        // address, the one TrainingPlay registers at login.
        Assert.Contains("eMailTherapistButton", play.Player.Command("show sendPanel"));
        Assert.Contains("[thera@example.org]", play.Player.Command("show eMailInputField"));

        play.Do("set eMailInputField sohn@example.org");
        // After the typed address and the send button, OnEmailButtonPressed is called again, and
        // one engine run lets the headline report the mails as sent.
        play.Do("click eMailSendButton");
        play.Do("call OnEmailButtonPressed");
        EngineHost.RunFor(1);
        Assert.Contains("on their way", play.Player.Command("show sendHeadlineText"));
    }

    [Fact]
    public void SubscriptionPricesFollowTheCountry_BuyingIsRefusedUnpaid_InvoiceIsRequested_LicenceCodesAreRefused()
    {
        using var program = new ProgramPlay();
        program.ToThisMachine();
        // A new home user registers through the form and goes on to the licence purchase. The wait
        // steps give the engine time between scenes.
        program.Do("call OnHomeVersionClicked", "call OnRegisterButtonClicked", "wait 2",
                   "set patientNameInputField Paul Meier", "set yOBInputField 1950", "set emailInputField paul@example.org",
                   "set passwordInputField geheim1", "set passwordRepeatInputField geheim1", "set acceptToogle true",
                   "call OnContinueButtonClicked", "wait 5", "call OnBuyLicenseButtonClicked", "wait 2");
        Assert.Equal("SubscriptionsManagerScene", program.Scene);
        Assert.Contains("Price Text = \"US$ 39\"", program.Do("show SubscriptionsManagerSceneScript/HeadApp Button"));

        program.Do("click SubscriptionsManagerSceneScript/HeadApp Button", "set toggleSubscription true", "call OnLicenseChoosenButtonClicked",
                   "set countryDropdown Germany", "set ifStreet Hauptstr. 1", "set ifZIP 10115", "set ifCity Berlin",
                   "set toggleOnlinePurchase true", "call OnBuyButtonClicked", "wait 3");
        // An online purchase that nothing has paid ends in this error, and no licence is bought.
        Assert.Contains("Error: no License purchased.", program.Do("show messagePanel"));
        program.Do("click messagePanel/Message Buttons/Message Panel Button", "wait 2", "call OnBuyLicenseButtonClicked", "wait 2");
        Assert.Contains("Price Text = \"27 €\"", program.Do("show SubscriptionsManagerSceneScript/NeuroVitalis Button"));

        // A code whose checksum fails is stopped in the program; the server refuses any code sent to it.
        program.Do("set ifLicensecode 123456789", "call OnIFLicensecodeValueChanged 123456789");
        // The licence button reports the code as not active instead of passing it on.
        Assert.Contains("is not active", program.Do("click licenseChoosenButton"));
        bool refused = false;
        // The same code goes straight to the server through Purchases.CashInLicenseCode. Only the
        // refusal callback sets refused, so if the server accepted the code, Run would wait out
        // its limit and fail.
        TrainingPlay.Run(Purchases.CashInLicenseCode("123456789", (kind, interval, length) => { }, () => refused = true), () => refused);

        program.Do("click SubscriptionsManagerSceneScript/NeuroVitalis Button", "call OnLicenseChoosenButtonClicked",
                   "set toggleOnlinePurchase false", "call OnBuyButtonClicked", "wait 3");
        Assert.Contains("The invoice is on its way", program.Do("show messagePanel"));
    }

    [Fact]
    public void SelfUpdateCheckAtStartFindsNoUpdate()
    {
        using var play = new TrainingPlay(GlobalConst.HA_TrainModule.VIME);
        // UpdateSearchStarted is static and so outlives earlier tests in the process. Setting it
        // to false lets the login scene start the check as a program's first start would.
        typeof(SelfUpdater).GetField("UpdateSearchStarted", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);   // a new program
        string log = Logged(() => { play.Player.LoadScene("LoginScene"); EngineHost.RunFor(2); });
        Assert.Contains("SelfUpdater.StartSelfUpdateChecking() found no update.", log);
        Assert.False(SelfUpdater.SelfUpdateIsReadyForInstall());
    }
}
