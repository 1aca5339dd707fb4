/*
 * Holds patients. Adding a patient replaces any entry with the same patientID, and null is
 * ignored.
 */
using System.Collections.Generic;

public class HA_Patient_Container {
	public List<HA_Patient> hA_Patients = new List<HA_Patient>(); 

	public void AddOrReplaceByID(HA_Patient  p) {
		if(p == null){
			return;
		}
		hA_Patients.RemoveAll(patInList => p.patientID == patInList.patientID);
		hA_Patients.Add (p);
	}
}
