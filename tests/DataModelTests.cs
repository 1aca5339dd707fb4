/*
 * Tests the data model with no engine or server. User and patient records are written to JSON with
 * LitJson and read back. A therapist's license state is derived from module group license JSON and
 * from counting patients in therapy. A module's parameters are built for a patient, changed
 * through clones and read back. The helpers build a record in code, serialize it, patch single
 * JSON fields and load it back into the same object, which is how a test sets values such as the
 * last therapy session date or a license end. The static constructor points GAME_DATA_DIR at a new
 * temporary folder name before any test in the class runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using Xunit;

public class DataModelTests
{
    /// <summary>
    /// A Guid in the folder name means each test process uses a path that no earlier run has used.
    /// </summary>
    static DataModelTests()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "datamodel-tests-" + Guid.NewGuid()));
    }

    /// <summary>
    /// Wraps the value in a one-field object, {"id":"val"}, and has HA_DataID read the field named
    /// "id".
    /// </summary>
    static HA_DataID Id(string val)
    {
        return new HA_DataID(JsonMapper.ToObject("{\"id\":\"" + val + "\"}"), "id");
    }

    /// <summary>
    /// Sets LatestTherapySessionAt as a round-trip ("o") date string in the patient's own JSON and
    /// loads that JSON back into the same patient. TooManyPatientsInTherapyRunTheLicenseOut uses
    /// this to make patients with recent or older sessions.
    /// </summary>
    static HA_User PatientUser(string id, DateTime latestTherapySession)
    {
        var user = new HA_User(HA_UserKind.ukPatient);
        user.SetUserID(Id(id));
        var patient = new HA_Patient(user);
        patient.SetPatientID(Id("P" + id));
        JsonData json = JsonMapper.ToObject(JsonMapper.ToJson(patient));
        json["LatestTherapySessionAt"] = latestTherapySession.ToString("o");
        patient.LoadFromJSON(json, user);
        return user;
    }

    /// <summary>
    /// Replaces ModuleGroupLicenses in the therapist's serialized JSON with the given object and
    /// loads the result back into the same user.
    /// </summary>
    static HA_User Therapist(string moduleGroupLicenses)
    {
        var therapist = new HA_User(HA_UserKind.ukTherapist);
        therapist.SetUserID(Id("T100"));
        therapist.SetUserEmail("therapist@example.org");
        JsonData json = JsonMapper.ToObject(JsonMapper.ToJson(therapist));
        json["ModuleGroupLicenses"] = JsonMapper.ToObject(moduleGroupLicenses);
        therapist.LoadFromJSON(json, null, false);
        return therapist;
    }

    /// <summary>
    /// Builds an object keyed by group name whose End is now plus endInDays. A negative count puts
    /// the end in the past, so License("Attention", -1) has already ended.
    /// </summary>
    static string License(string group, int endInDays)
    {
        return "{\"" + group + "\":{\"End\":\"" + DateTime.Now.AddDays(endInDays).ToString("o") + "\",\"DoShowSubscriptionEndWarining\":false}}";
    }

    [Fact]
    public void UserAndPatientComeBackFromTheirJson()
    {
        var user = new HA_User(HA_UserKind.ukPatient);
        user.SetUserID(Id("ab12cd34"));
        user.SetUserCode("Max  Muster");
        user.SetUserEmail(" Max@Example.org ");
        user.SetUserPassword("secret");
        var patient = new HA_Patient(user);
        patient.SetPatientID(Id("p77"));
        patient.SetGender(HA_Gender.gFemale);
        patient.SetNeglectSide(HA_NeglectSide.nsLeft);
        patient.SetYearOfBirth(1950);
        patient.SetThemeChoice(2, false);

        string userJson = JsonMapper.ToJson(user), patientJson = JsonMapper.ToJson(patient);
        // Created as a therapist, so the userKind assert shows that the kind is read from the
        // JSON.
        var user2 = new HA_User(HA_UserKind.ukTherapist);
        var patient2 = new HA_Patient();
        // patient2 is loaded against user2 before user2 is loaded with patient2, which links each
        // to the other, as Assert.Same checks below.
        patient2.LoadFromJSON(JsonMapper.ToObject(patientJson), user2);
        user2.LoadFromJSON(JsonMapper.ToObject(userJson), patient2, false);

        Assert.Equal(HA_UserKind.ukPatient, user2.userKind);
        Assert.True(user2.userID == user.userID);
        // The load normalizes the data: the double space collapses, the email is trimmed and
        // lowercased, and ShortUserID is the first four characters of the ID in upper case.
        Assert.Equal("Max Muster", user2.userCode);
        Assert.Equal("max@example.org", user2.userEmail);
        Assert.Equal("AB12", user2.ShortUserID);
        // The stored password is 64 characters long, not the plain "secret".
        Assert.Equal(64, ((string)JsonMapper.ToObject(userJson)["UserPassword"]).Length);
        Assert.True(patient2.patientID == patient.patientID);
        Assert.Same(user2, patient2.parentUser);
        Assert.True(patient2.Equals(patient));
        Assert.False(patient2.GetThemeChoice(2));
        Assert.False(user2.GetDataSetChanged());
    }

    [Fact]
    public void LicenseStateFollowsTheModuleGroupLicense()
    {
        var attention = GlobalConst.HA_ModuleGroups.Attention;
        // 60 days left is OK, 3 days left is running out soon, and an end in the past has run out.
        // A license for Memory alone counts as run out for Attention.
        Assert.Equal(HA_LicenseState.lsLicenseOK, Therapist(License("Attention", 60)).CheckLicenseState(attention));
        Assert.Equal(HA_LicenseState.lsTotalRunoutSoon, Therapist(License("Attention", 3)).CheckLicenseState(attention));
        Assert.Equal(HA_LicenseState.lsTotalIsRunout, Therapist(License("Attention", -1)).CheckLicenseState(attention));
        Assert.Equal(HA_LicenseState.lsTotalIsRunout, Therapist(License("Memory", 60)).CheckLicenseState(attention));
    }

    [Fact]
    public void TooManyPatientsInTherapyRunTheLicenseOut()
    {
        HA_User therapist = Therapist(License("Attention", 60));
        var patients = new List<HA_User> { PatientUser("A1", DateTime.Now), PatientUser("B2", DateTime.Now), PatientUser("C3", DateTime.Now.AddDays(-60)) };

        // The constructor's result is discarded; the asserts read the counters it leaves on
        // therapist.PatientCounters.
        new TherapistPatientCounters(patients, therapist);

        // The two patients with a session today use the license, and the one 60 days back counts
        // as out of therapy.
        Assert.Equal(2, therapist.PatientCounters.UsingLicense);
        Assert.Equal(1, therapist.PatientCounters.OutOfTherapy);
        // Although the license date is 60 days ahead, two patients in therapy turn the state to
        // lsNumPatsIsRunout.
        Assert.Equal(HA_LicenseState.lsNumPatsIsRunout, therapist.CheckLicenseState(GlobalConst.HA_ModuleGroups.Attention));
    }

    [Fact]
    public void ModuleParamIsBuiltForThePatientChangedAndReadBack()
    {
        HA_Patient patient = PatientUser("A1", DateTime.Now).patient;
        var container = new HA_VIAT_Param_Container();
        HA_VIAT_Param param = container.GetParamForPatient(patient);
        // The container returns the same object for the same patient, and a newly built parameter
        // set still needs saving.
        Assert.Same(param, container.GetParamForPatient(patient));
        Assert.True(param.NeedsSaving());

        HA_VIAT_Param changed = param.CloneAndChangeTrainDuration(45).CloneAndChangeDirection(1);
        JsonData json = JsonMapper.ToObject(JsonMapper.ToJson(changed));
        // With a ParamID in its JSON, the read-back set no longer needs saving.
        json["ParamID"] = "V9";
        var readBack = new HA_VIAT_Param(json, patient);

        Assert.Equal(45, readBack.TrainDuration);
        Assert.Equal(1, readBack.Direction);
        Assert.False(readBack.NeedsSaving());
        Assert.True(readBack.IsAssociatedWithPatient(patient, 0));
        // A TrainDuration of 5 in the JSON comes out as TrainDurationMIN when read.
        json["TrainDuration"] = 5;
        Assert.Equal(HA_VIAT_Param.TrainDurationMIN, new HA_VIAT_Param(json, patient).TrainDuration);
    }
}
