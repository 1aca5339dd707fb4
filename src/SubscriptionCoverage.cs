/// <summary>
/// Three coverage options: clinic only, clinic and home, FutureValue.
/// </summary>
public enum SubscriptionCoverage { PatientAtClinic, PatientAtClinicAndHome, FutureValue }
