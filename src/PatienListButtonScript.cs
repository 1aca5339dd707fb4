/*
 * Carries the patient user record tied to a patient-list button.
 */
using TMPro;
using UnityEngine;

public class PatienListButtonScript : MonoBehaviour
{
    public HA_User patient;
}
