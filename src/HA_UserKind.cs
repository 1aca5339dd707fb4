/// <summary>
/// Distinguishes patient users from therapist users; patient is the zero value.
/// </summary>
public enum HA_UserKind { ukPatient, ukTherapist }
