// A therapist's patient logged in through the server stand-in, and a module's scenes played in process as the Player plays them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ObdaRo;
using UnityEngine;
using Xunit;

public sealed class TrainingPlay : IDisposable
{
    public readonly ScenePlayer Player = new ScenePlayer();
    public readonly HA_User PatientUser;
    private readonly GameServer server;
    /// <summary>A loopback address of its own, beside the Player's server and other test runs on this machine.</summary>
    public readonly string Host;

    public TrainingPlay(GlobalConst.HA_TrainModule module)
    {
        server = StartProgramAndServer(out Host);
        try
        {
            PatientUser = LogIn(module);
        }
        catch
        {
            server.Stop();
            throw;
        }
    }

    private HA_User LogIn(GlobalConst.HA_TrainModule module)
    {
        APIServerAddrs.SwitchToThis(Host);
        Player.LoadScene("NoScene");   // the objects that survive every scene, as with the first scene
        UserDataSaver saver = UserDataSaver.instance;
        HA_User therapist = CreateTherapist("thera@example.org", "secret");
        LoginResult login = Login("thera@example.org", "secret");
        Assert.Equal(LoginResultStatus.Success, login.status);
        HA_User patientUser = NewPatient(therapist);
        saver.loggedinUser = login.user;
        saver.choosenUser = patientUser;
        saver.currentTrainModule = module;
        return patientUser;
    }

    public static HA_User CreateTherapist(string email, string password)
    {
        var therapist = new HA_User(HA_UserKind.ukTherapist);
        therapist.SetUserEmail(email);
        therapist.SetUserPassword(password);
        SaveUserSuccessResult saved = null;
        Run(General.SaveUser(therapist, null, UserDataSaver.instance, r => saved = r, () => { }), () => saved != null);
        therapist.SetUserID(saved.userID);
        return therapist;
    }

    public static LoginResult Login(string email, string password)
    {
        LoginResult result = null;
        Run(General.LoginUser(email, password, UserDataSaver.instance, r => result = r), () => result != null);
        return result;
    }

    /// <summary>A new patient of the therapist (speaking en-US), saved on the server.</summary>
    public static HA_User NewPatient(HA_User therapist)
    {
        var patientUser = new HA_User(HA_UserKind.ukPatient);
        var patient = new HA_Patient(patientUser);
        patient.SetSpeech("en-US");
        SaveUserSuccessResult saved = null;
        Run(General.SaveUser(patientUser, therapist, UserDataSaver.instance, r => saved = r, () => { }), () => saved != null);
        patientUser.SetUserID(saved.userID);
        patient.SetPatientID(saved.patientID);
        return patientUser;
    }

    /// <summary>The logged-in therapist's patients, as the server lists them.</summary>
    public static List<HA_User> PatientsOnServer()
    {
        List<HA_User> clients = null;
        Run(General.ReadClientsOfLoggedInTherapist((error, list) => clients = list), () => clients != null);
        return clients;
    }

    /// <summary>A VIME session of the patient on the server, as the module saves it.</summary>
    public static void SaveVimeSession(HA_User patientUser, int gamePoints, int numErrors)
    {
        UserDataSaver.instance.choosenUser = patientUser;
        var container = new HA_VIME_Result_Container();
        var result = container.CreateAndAppendResult(patientUser.patient, new HA_VIME_Param_Factory().BuildForPatient(patientUser.patient, 0), new VIME_ResultConstructorArgs(2, new VIME_LevelAvailable()));
        result.NumRotates = 10;
        result.NumErrorsCategoryMatch = numErrors;
        result.DoSave = true;
        Run(container.SaveAlleUnsaved(gamePoints, 0));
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

    /// <summary>Runs the routine in frames to its end.</summary>
    public static void Run(IEnumerator routine)
    {
        bool done = false;
        IEnumerator ToEnd()
        {
            yield return routine;
            done = true;
        }
        Run(ToEnd(), () => done);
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
