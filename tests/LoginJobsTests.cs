// The login and registration jobs, played in process as the Player plays them, against the server stand-in.
using System;
using System.IO;
using System.Linq;
using ObdaRo;
using UnityEngine;
using Xunit;

[Collection("server stand-in")]
public class LoginJobsTests : IDisposable
{
    private readonly GameServer server;
    private ScenePlayer player;

    public LoginJobsTests()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
        server = GameServer.Start("127.0.0.2");
        General.LogoutUser().MoveNext();
        StartProgram();
    }

    public void Dispose()
    {
        GameServer.GraceDaysWithoutEmailConfirm = 2;
        server.Stop();
    }

    /// <summary>A start of the program: the Player at LoginScene; what PlayerPrefs hold stays.</summary>
    private void StartProgram()
    {
        player = new ScenePlayer();
        player.LoadScene("LoginScene");
    }

    private string Do(params string[] lines) => string.Join("\n", lines.Select(player.Command));

    private string Scene => player.Command("scene");

    private void ToThisMachine() => Do("call OnChangeServerButtonClicked", "set serverAddressInputField 127.0.0.2", "call OnChangeServerOKButtonClicked");

    private void RegisterTherapist(string email, string password)
    {
        Do("call OnProVersionClicked", "call OnRegisterButtonClicked", "wait 2");
        Assert.Equal("UserEditScene", Scene);
        Do("set emailInputField " + email, "set passwordInputField " + password, "set passwordRepeatInputField " + password,
           "set therapistNameInputField Anna Berg", "set acceptToogle true", "call OnContinueButtonClicked", "wait 3");
    }

    private void LogIn(string email, string password) =>
        Do("set emailInputField " + email, "set passwordInputField " + password, "call OnLoginButtonClicked", "wait 2");

    [Fact]
    public void ServerAddressIsSwitchedToThisMachineAndBackToProd()
    {
        ToThisMachine();
        Assert.Equal("http://127.0.0.2:8000/", APIServerAddrs.UserDataServer());
        Assert.Contains("API-Server: 127.0.0.2", Do("show versionInfoText"));

        Do("call OnChangeServerButtonClicked");
        Assert.Contains("[127.0.0.2]", Do("show serverAddressInputField"));
        Do("set serverAddressInputField prod", "call OnChangeServerOKButtonClicked");
        Assert.DoesNotContain("127.0.0.2", APIServerAddrs.UserDataServer());
        Assert.DoesNotContain("API-Server", Do("show versionInfoText"));
    }

    [Fact]
    public void TherapistRegistersLogsInAndReachesThePatientList_WrongPasswordAndEmptyEmailAreRefused()
    {
        ToThisMachine();
        RegisterTherapist("anna@example.org", "geheim1");
        Assert.Equal("PatientListScene", Scene);

        StartProgram();
        Do("call OnRememberMeChanged false", "call DoHandleLogout", "wait 1");
        StartProgram();
        Assert.Equal("LoginScene", Scene);
        LogIn("", "geheim1");
        Assert.Contains("Please type your e-mail address.", Do("show tmpMessagePanel"));
        LogIn("anna@example.org", "falsch");
        Assert.Contains("The password for anna@example.org is wrong.", Do("show tmpMessagePanel"));
        Do("click tmpMessagePanel/Message Buttons/Message Panel Button");
        LogIn("anna@example.org", "geheim1");
        Assert.Equal("PatientListScene", Scene);
    }

    [Fact]
    public void VersionIsChosenHomeOrProfessional()
    {
        Do("wait 1");
        Assert.Contains("Home version (", Do("show homeVersionButtonText"));
        Do("call OnHomeVersionClicked");
        Assert.False(UserDataSaver.instance.ProfessionalVersion);
        Assert.Contains("Home version", Do("show versionText"));

        Do("call OnChangeVersionButtonClicked", "call OnProVersionClicked");
        Assert.True(UserDataSaver.instance.ProfessionalVersion);
        Assert.Contains("Professional version", Do("show versionText"));
    }
}
