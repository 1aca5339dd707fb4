// The server API client (src/ObdaRo) against the server stand-in, through the address typed in the login scene.
using System;
using System.Collections;
using System.Collections.Generic;
using ObdaRo;
using UnityEngine;
using Xunit;

[Collection("server stand-in")]
public class ServerApiTests : IDisposable
{
    private readonly GameServer server;
    private readonly UserDataSaver saver;

    public ServerApiTests()
    {
        server = TrainingPlay.StartProgramAndServer(out string host);
        APIServerAddrs.SwitchToThis(host);
        saver = new GameObject("UserDataSaver").AddComponent<UserDataSaver>();
    }

    public void Dispose() => server.Stop();

    private void Run(IEnumerator routine, Func<bool> done)
    {
        saver.StartCoroutine(routine);
        Assert.True(EngineHost.RunUntil(done, 120));
    }

    private HA_User CreateTherapist(string email, string password)
    {
        var therapist = new HA_User(HA_UserKind.ukTherapist);
        therapist.SetUserEmail(email);
        therapist.SetUserPassword(password);
        SaveUserSuccessResult saved = null;
        Run(General.SaveUser(therapist, null, saver, r => saved = r, () => { }), () => saved != null);
        therapist.SetUserID(saved.userID);
        return therapist;
    }

    private LoginResult Login(string email, string password)
    {
        LoginResult result = null;
        Run(General.LoginUser(email, password, saver, r => result = r), () => result != null);
        return result;
    }

    [Fact]
    public void TherapistIsCreatedLogsInThroughTheTypedAddressAndIsReadBack_WrongPasswordIsRefused()
    {
        CreateTherapist("thera@example.org", " secret ");

        LoginResult wrong = Login("thera@example.org", "guess");
        Assert.Equal(LoginResultStatus.WrongPassword, wrong.status);
        Assert.Equal(LoginResultStatus.UnknownEMail, Login("nobody@example.org", "secret").status);

        LoginResult login = Login("thera@example.org", "secret");
        Assert.Equal(LoginResultStatus.Success, login.status);
        Assert.Equal("thera@example.org", login.user.userEmail);
        Assert.Equal(HA_UserKind.ukTherapist, login.user.userKind);
    }

    [Fact]
    public void PatientCreatedByTherapistIsListedAndItsVimeResultComesBackInTheOverview()
    {
        var therapist = CreateTherapist("thera@example.org", "secret");
        Assert.Equal(LoginResultStatus.Success, Login("thera@example.org", "secret").status);

        var patientUser = new HA_User(HA_UserKind.ukPatient);
        var patient = new HA_Patient(patientUser);
        SaveUserSuccessResult saved = null;
        Run(General.SaveUser(patientUser, therapist, saver, r => saved = r, () => { }), () => saved != null);
        patientUser.SetUserID(saved.userID);
        patient.SetPatientID(saved.patientID);

        List<HA_User> clients = null;
        Run(General.ReadClientsOfLoggedInTherapist((error, list) => clients = list), () => clients != null);
        Assert.Equal(saved.patientID, Assert.Single(clients).patient.patientID);

        saver.choosenUser = patientUser;
        var container = new HA_VIME_Result_Container();
        var result = container.CreateAndAppendResult(patient, new HA_VIME_Param_Factory().BuildForPatient(patient, 0), new VIME_ResultConstructorArgs(2, new VIME_LevelAvailable()));
        result.NumRotates = 10;
        result.NumErrorsCategoryMatch = 2;
        result.DoSave = true;
        bool savedAll = false;
        Run(Saving(container.SaveAlleUnsaved(40, 0), () => savedAll = true), () => savedAll);

        List<Session_Result_Overview> sessions = null;
        int numOnServer = 0;
        Run(VIME.GetSessionsOverview(patient, 5, 0, GlobalConst.HA_TrainModule.VIME, 0, (n, list) => { numOnServer = n; sessions = list; }), () => sessions != null);
        Assert.Equal(1, numOnServer);
        Assert.Equal(2, Assert.Single(sessions).Level);
        Assert.Equal(80f, sessions[0].CorrectPercent);
    }

    [Fact]
    public void AphaResultIsSavedForItsModuleAndTheNextStartResumesAtItsGroupAndExercise()
    {
        var therapist = CreateTherapist("thera@example.org", "secret");
        Assert.Equal(LoginResultStatus.Success, Login("thera@example.org", "secret").status);
        saver.choosenUser = NewPatient(therapist);
        HA_Patient patient = saver.choosenUser.patient;

        var container = new HA_APHA_Result_Container();
        var param = new HA_APHA_Param_Factory().BuildForPatient(patient, 0).CloneAndChangeShowImages(false);
        var result = container.CreateAndAppendResult(patient, param, new APHA_ResultConstructorArgs(GlobalConst.HA_TrainModule.APH2, 1, 3));
        result.StartDT = DateTime.Now;
        result.numTasks++;
        result.CorrectPercent = 50;
        result.numTasks++;
        result.CorrectPercent = 100;
        bool savedAll = false;
        Run(Saving(container.SaveAlleUnsaved(20, 0), () => savedAll = true), () => savedAll);

        HA_APHA_Param readParam = null;
        int group = -1, exercise = -1;
        Run(APHA.GetTrainingContinueData(patient, GlobalConst.HA_TrainModule.APH2, (p, points, g, e) => { readParam = p; group = g; exercise = e; }), () => readParam != null);
        Assert.Equal((1, 3), (group, exercise));
        Assert.False(readParam.ShowImages);

        List<Session_Result_Overview> aph2 = null, aph0 = null;
        Run(APHA.GetSessionsOverview(patient, 5, 0, GlobalConst.HA_TrainModule.APH2, (n, list) => aph2 = list), () => aph2 != null);
        Run(APHA.GetSessionsOverview(patient, 5, 0, GlobalConst.HA_TrainModule.APH0, (n, list) => aph0 = list), () => aph0 != null);
        Assert.Empty(aph0);
        Assert.Equal(75f, Assert.Single(aph2).CorrectPercent);
        APHAConst.GroupExerciseFromLevel(2, aph2[0].Level, out group, out exercise);
        Assert.Equal((1, 3), (group, exercise));
    }

    [Fact]
    public void ScreeningIsSavedWithItsParam_RepetitionsCountOnForThePatientAndStartAnewForAnother()
    {
        var therapist = CreateTherapist("thera@example.org", "secret");
        Assert.Equal(LoginResultStatus.Success, Login("thera@example.org", "secret").status);
        HA_User first = NewPatient(therapist), second = NewPatient(therapist);
        var visc = new GameObject("VISCDataSaver").AddComponent<VISCDataSaver>();
        int InitializeFor(HA_User user)
        {
            saver.choosenUser = user;
            bool done = false;
            Run(visc.InitializeCurrentValues(() => done = true), () => done);
            return visc.GetNextRepetitonValue(VISCConst.VISCScreenings.WordPairs1);
        }

        Assert.Equal(0, InitializeFor(first));
        visc.UpdateCurrentParam(visc.current_VISC_Param.CloneAndChangeScreeningsToUse("0;5"));
        visc.CreateAndAppendResult(VISCConst.VISCScreenings.WordPairs1);
        bool saved = false;
        Run(Saving(visc.Save_VISC_Result(), () => saved = true), () => saved);

        visc.ForceTrainingSessionRestart();
        Assert.Equal(1, InitializeFor(first));
        Assert.Equal(new[] { VISCConst.VISCScreenings.WordPairs1, VISCConst.VISCScreenings.WordPairs2 }, visc.current_VISC_Param.ScreeningsToUseList);
        Assert.Equal(0, InitializeFor(second));
    }

    private HA_User NewPatient(HA_User therapist)
    {
        var patientUser = new HA_User(HA_UserKind.ukPatient);
        var patient = new HA_Patient(patientUser);
        SaveUserSuccessResult saved = null;
        Run(General.SaveUser(patientUser, therapist, saver, r => saved = r, () => { }), () => saved != null);
        patientUser.SetUserID(saved.userID);
        patient.SetPatientID(saved.patientID);
        return patientUser;
    }

    private static IEnumerator Saving(IEnumerator save, Action done)
    {
        yield return save;
        done();
    }
}
