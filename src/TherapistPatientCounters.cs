/*
 * Sorts a therapist's patients in one pass into a total and three buckets: using a license, out of
 * therapy, and at home. The finished object is stored on the therapist, so later reads see these
 * counts. The parameterless constructor leaves every counter at zero. Each patient adds one to
 * TotalCount and one to exactly one of the other three counters.
 */
using System;
using System.Collections.Generic;

public class TherapistPatientCounters
{
    public int TotalCount { get; private set; }
    public int UsingLicense { get; private set; }
    public int OutOfTherapy { get; private set; }
    public int AtHome { get; private set; }

    /// <summary>
    /// All counters zero, until the therapist's patients are counted.
    /// </summary>
    public TherapistPatientCounters() { }
                
    public TherapistPatientCounters (List<HA_User> patients, HA_User therapist)
    {
        // Only a therapist may be counted. A non-therapist, or any non-patient in the list, raises
        // a plain Exception before the counters are stored on the therapist.
        if (therapist.userKind != HA_UserKind.ukTherapist)
            throw new Exception();

        // Initialization
        UsingLicense = 0;
        OutOfTherapy = 0;
        AtHome = 0;
        // count patients
        TotalCount = 0;

        // The clock is read once, so every patient is compared against the same instant.
        var Now = DateTime.Now;
        foreach(HA_User patient in patients)
        {
            if (patient.userKind != HA_UserKind.ukPatient)
                throw new Exception();

           TotalCount++;

           if (patient.UserPaymentType == HA_User.PaymentType.Paid)
            {
                if (therapist.SubscriptionCoverage == SubscriptionCoverage.PatientAtClinicAndHome)
                {
                    // A paid patient under clinic-and-home coverage uses a license while the last
                    // therapist-covered session is at most PAT_OUT_OF_THERAPY_DURATION days old.
                    // Otherwise the patient counts as at home.
                    if (patient.LastTrainingSessionCoveredByTherapist.AddDays(HA_User.PAT_OUT_OF_THERAPY_DURATION) >= Now)
                    {
                        // At this subscription type we can treat the patient like an out of home patient
                        UsingLicense++;
                        continue;
                    }
                }
                AtHome++;
            }
           else if (patient.PatientIsOutTherapy())
           {
               OutOfTherapy++;
           }
           else
           {
               UsingLicense++;
           }
        }

        // Save counters
        therapist.PatientCounters = this;
    }

}
