/*
 * Stores a self-training marker in HaPlayerPrefs as a therapist's user ID and a token under two
 * fixed keys. The device counts as a self-training device whenever a non-empty token is stored.
 * Both Set overloads throw on an empty token, the two-argument overload also throws if the
 * therapist ID is unset, and the one-argument overload leaves the stored ID as it is. Unset
 * deletes both keys.
 */
using System;

public static class SelfTrainingPrefs
{
    private const string SELF_TRAINING_THERAPIST_ID = "SELF_TRAINING_THERAPIST_ID";
    private const string SELF_TRAINING_THERAPIST_TOKEN = "SELF_TRAINING_THERAPIST_TOKEN";

    public static void Set(HA_User therapist, string selfTrainingTherapistToken)
    {
        if (therapist.userID.IsUnset() || String.IsNullOrEmpty(selfTrainingTherapistToken))
            throw new Exception();

        HaPlayerPrefs.SetString(SELF_TRAINING_THERAPIST_ID, therapist.userID.Val);
        HaPlayerPrefs.SetString(SELF_TRAINING_THERAPIST_TOKEN, selfTrainingTherapistToken);
    }

    public static void Set(string selfTrainingTherapistToken)
    {
        if (String.IsNullOrEmpty(selfTrainingTherapistToken))
        {
            throw new Exception();
        }

        HaPlayerPrefs.SetString(SELF_TRAINING_THERAPIST_TOKEN, selfTrainingTherapistToken);
    }

    public static string GetSelfTrainingTherapistToken()
    {
        return HaPlayerPrefs.GetString(SELF_TRAINING_THERAPIST_TOKEN);
    }

    public static void Unset()
    {
        HaPlayerPrefs.DeleteKey(SELF_TRAINING_THERAPIST_ID);
        HaPlayerPrefs.DeleteKey(SELF_TRAINING_THERAPIST_TOKEN);
    }
    
    /// <summary>
    /// When the therapist logging in differs from the stored one, both keys are removed, which also
    /// ends self-training mode.
    /// </summary>
    public static void HandleTherapistLogin(HA_User therapist)
    {
        if (!therapist.userID.EqualsToStrRepresentation(HaPlayerPrefs.GetString(SELF_TRAINING_THERAPIST_ID)))
        {
            Unset();
        }
    }

    public static bool IsSelftrainingDevice
    {
        get { return !String.IsNullOrEmpty(GetSelfTrainingTherapistToken()); }
    }
}
