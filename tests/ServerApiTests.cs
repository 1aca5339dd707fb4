// The server API client (src/ObdaRo) against the server stand-in, through the address typed in the login scene.
using System;
using System.Collections.Generic;
using ObdaRo;
using UnityEngine;
using Xunit;
using static TrainingPlay;

[Collection("server stand-in")]
public class ServerApiTests : IDisposable
{
    private readonly GameServer server;
    private readonly UserDataSaver saver;
    private readonly string host;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own new program and server
    /// here, and Dispose stops that server.
    /// </summary>
    public ServerApiTests()
    {
        server = StartProgramAndServer(out host);
        APIServerAddrs.SwitchToThis(host);
        // No scene is loaded in these tests, so the UserDataSaver is made on a bare GameObject,
        // and the tests set choosenUser on it directly.
        saver = new GameObject("UserDataSaver").AddComponent<UserDataSaver>();
    }

    public void Dispose() => server.Stop();

    [Fact]
    public void TherapistIsCreatedLogsInThroughTheTypedAddressAndIsReadBack_WrongPasswordIsRefused()
    {
        // The password is saved with spaces around it, yet the login with plain "secret" below
        // succeeds.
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

        HA_User patientUser = NewPatient(therapist);
        HA_Patient patient = patientUser.patient;
        // The therapist's list holds exactly the one patient just made, matched by ID.
        Assert.Equal(patient.patientID, Assert.Single(PatientsOnServer()).patient.patientID);

        SaveVimeSession(patientUser, 40, 2);

        List<Session_Result_Overview> sessions = null;
        int numOnServer = 0;
        // The callback gives the server's count of sessions as well as the list of them. The wait
        // ends once the list is set.
        Run(VIME.GetSessionsOverview(patient, 5, 0, GlobalConst.HA_TrainModule.VIME, 0, (n, list) => { numOnServer = n; sessions = list; }), () => sessions != null);
        Assert.Equal(1, numOnServer);
        // Level 2 is the one SaveVimeSession passes in its VIME_ResultConstructorArgs.
        Assert.Equal(2, Assert.Single(sessions).Level);
        // With NumRotates 10 and 2 category-match errors, the server reports 80 % correct.
        Assert.Equal(80f, sessions[0].CorrectPercent);
    }

    [Fact]
    public void AphaResultIsSavedForItsModuleAndTheNextStartResumesAtItsGroupAndExercise()
    {
        var therapist = CreateTherapist("thera@example.org", "secret");
        Assert.Equal(LoginResultStatus.Success, Login("thera@example.org", "secret").status);
        // As in SaveVimeSession, the chosen user is set before the result is saved.
        saver.choosenUser = NewPatient(therapist);
        HA_Patient patient = saver.choosenUser.patient;

        var container = new HA_APHA_Result_Container();
        // ShowImages is switched off so that the read-back below can show the parameters are
        // stored with the result.
        var param = new HA_APHA_Param_Factory().BuildForPatient(patient, 0).CloneAndChangeShowImages(false);
        // The 1 and 3 here come back below as group and exercise.
        var result = container.CreateAndAppendResult(patient, param, new APHA_ResultConstructorArgs(GlobalConst.HA_TrainModule.APH2, 1, 3));
        result.StartDT = DateTime.Now;
        result.numTasks++;
        result.CorrectPercent = 50;
        result.numTasks++;
        // There are two tasks, at 50 % and then 100 %; the overview below expects 75 %, halfway
        // between them.
        result.CorrectPercent = 100;
        Run(container.SaveAlleUnsaved(20, 0));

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
        // The stored session level also yields group 1 and exercise 3.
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
        // Makes the user the chosen one, reloads the VISC values for them from the server and
        // returns the next repetition number of WordPairs1.
        int InitializeFor(HA_User user)
        {
            saver.choosenUser = user;
            bool done = false;
            Run(visc.InitializeCurrentValues(() => done = true), () => done);
            return visc.GetNextRepetitonValue(VISCConst.VISCScreenings.WordPairs1);
        }

        Assert.Equal(0, InitializeFor(first));
        // The screenings string set here is read back below as WordPairs1 and WordPairs2.
        visc.UpdateCurrentParam(visc.current_VISC_Param.CloneAndChangeScreeningsToUse("0;5"));
        visc.CreateAndAppendResult(VISCConst.VISCScreenings.WordPairs1);
        Run(visc.Save_VISC_Result());

        // After this restart the same patient's values are read anew, now with the saved
        // screening, and the repetition counts on to 1.
        visc.ForceTrainingSessionRestart();
        Assert.Equal(1, InitializeFor(first));
        Assert.Equal(new[] { VISCConst.VISCScreenings.WordPairs1, VISCConst.VISCScreenings.WordPairs2 }, visc.current_VISC_Param.ScreeningsToUseList);
        // Repetitions are kept per patient, so the second patient starts at 0.
        Assert.Equal(0, InitializeFor(second));
    }

    [Fact]
    public void ImageListThatIsNoJson_GivesAPoolThatHasTooFewImages()
    {
        // The server is stopped, and a listener on the same host answers every request on port
        // 5000 with an HTML page instead of an image list.
        server.Stop();
        var imageServer = new Listeners(host, new[] { 5000 }, (i, context) => context.Response.OutputStream.Write("<html>Bad Gateway</html>"u8));
        try
        {
            var param = new BuildImagePoolParams_SMEM_CMEM_ATFO_VISE { user = new HA_User(HA_UserKind.ukTherapist), trainModule = GlobalConst.HA_TrainModule.SMEM };
            ImgPool_SMEM_CMEM_ATFO_VISE pool = null;
            Run(ImgPool_SMEM_CMEM_ATFO_VISE_Online.BuildImagePool(param, new GetImgListRequestHelper_SMEM_CMEM_ATFO_VISE(), p => pool = p), () => pool != null);
            bool tooFew = false;
            // Four tiles are asked for. The test waits for the failure callback and ignores the
            // success one.
            Run(pool.GetImageTiles(4, 0, 0, ImageLabelStatus.All, "en-US", tiles => { }, () => tooFew = true), () => tooFew);
        }
        finally
        {
            // The listener is stopped in finally, so it is gone even when the wait above fails.
            imageServer.Stop();
        }
    }
}
