// A therapist's patient logged in through the server stand-in, and a module's scenes played in process as the Player plays them.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using ObdaRo;
using UnityEngine;
using Xunit;

public sealed class TrainingPlay : IDisposable
{
    public readonly ScenePlayer Player = new ScenePlayer();
    public readonly HA_User PatientUser = new HA_User(HA_UserKind.ukPatient);
    private readonly GameServer server;
    /// <summary>A loopback address of its own, beside the Player's server and other test runs on this machine.</summary>
    public readonly string Host;

    public TrainingPlay(GlobalConst.HA_TrainModule module)
    {
        server = StartProgramAndServer(out Host);
        try
        {
            LogIn(module);
        }
        catch
        {
            server.Stop();
            throw;
        }
    }

    private void LogIn(GlobalConst.HA_TrainModule module)
    {
        APIServerAddrs.SwitchToThis(Host);
        Player.LoadScene("NoScene");   // the objects that survive every scene, as with the first scene
        UserDataSaver saver = UserDataSaver.instance;

        string email = "thera@example.org";
        var therapist = new HA_User(HA_UserKind.ukTherapist);
        therapist.SetUserEmail(email);
        therapist.SetUserPassword("secret");
        SaveUserSuccessResult saved = null;
        Run(General.SaveUser(therapist, null, saver, r => saved = r, () => { }), () => saved != null);
        therapist.SetUserID(saved.userID);
        LoginResult login = null;
        Run(General.LoginUser(email, "secret", saver, r => login = r), () => login != null);
        Assert.Equal(LoginResultStatus.Success, login.status);

        var patient = new HA_Patient(PatientUser);
        patient.SetSpeech("en-US");
        saved = null;
        Run(General.SaveUser(PatientUser, therapist, saver, r => saved = r, () => { }), () => saved != null);
        PatientUser.SetUserID(saved.userID);
        patient.SetPatientID(saved.patientID);
        saver.loggedinUser = login.user;
        saver.choosenUser = PatientUser;
        saver.currentTrainModule = module;
    }

    public void Dispose() => server.Stop();

    /// <summary>
    /// A new program (data folder, engine, no login or image token) and the server stand-in on a loopback
    /// address of its own, beside the Player's server and other test runs on this machine.
    /// </summary>
    public static GameServer StartProgramAndServer(out string host)
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
        EngineHost.Reset();
        General.LogoutUser().MoveNext();
        ImgHelper.atAge = new DateTime(0);   // a new program asks the new image server for its token
        for (int tries = 1; ; tries++)
        {
            host = "127.0.0." + System.Random.Shared.Next(2, 255);
            try { return GameServer.Start(host); }
            catch (System.Net.HttpListenerException) when (tries < 5) { }   // in use by another run: another address
        }
    }

    public static void Run(IEnumerator routine, Func<bool> done)
    {
        UserDataSaver.instance.StartCoroutine(routine);
        Assert.True(EngineHost.RunUntil(done, 120));
    }

    /// <summary>Types a Player command and fails on an error it prints.</summary>
    public void Do(string command)
    {
        string output = Player.Command(command);
        Assert.False(output.StartsWith("error") || output.StartsWith("no "), command + ": " + output);
    }

    public void WaitForScene(string sceneName)
    {
        Assert.True(EngineHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == sceneName && Player.Script != null, 60), "scene " + sceneName);
        EngineHost.RunFor(1);
    }

    /// <summary>A field of the scene's script, as the screen shows it to the patient.</summary>
    public T Field<T>(string name)
    {
        return (T)Player.Script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Player.Script);
    }
}
