// A new program at its login scene against a server stand-in of its own, driven by typed Player commands.
using System;
using System.Linq;
using Xunit;

public class ProgramPlay : IDisposable
{
    private readonly GameServer server;
    /// <summary>A loopback address of its own, beside the Player's server and other test runs on this machine.</summary>
    public readonly string Host;
    public ScenePlayer player;

    public ProgramPlay()
    {
        server = TrainingPlay.StartProgramAndServer(out Host);
        StartProgram();
    }

    public virtual void Dispose() => server.Stop();

    /// <summary>A start of the program: the Player at LoginScene; what PlayerPrefs hold stays.</summary>
    public void StartProgram()
    {
        player = new ScenePlayer();
        player.LoadScene("LoginScene");
    }

    public string Do(params string[] lines) => string.Join("\n", lines.Select(player.Command));

    public string Scene => player.Command("scene");

    /// <summary>The server address typed in the login scene: this machine's server stand-in.</summary>
    public void ToThisMachine() => Do("call OnChangeServerButtonClicked", "set serverAddressInputField " + Host, "call OnChangeServerOKButtonClicked");

    public void RegisterTherapist(string email, string password)
    {
        Do("call OnProVersionClicked", "call OnRegisterButtonClicked", "wait 2");
        Assert.Equal("UserEditScene", Scene);
        Do("set emailInputField " + email, "set passwordInputField " + password, "set passwordRepeatInputField " + password,
           "set therapistNameInputField Anna Berg", "set acceptToogle true", "call OnContinueButtonClicked", "wait 3");
    }

    public void LogOut()
    {
        Do("load LoginScene", "call OnRememberMeChanged false", "call DoHandleLogout", "wait 1");
        StartProgram();
    }
}
