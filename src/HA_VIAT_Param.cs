/*
 * Holds one patient's VIAT settings, a training duration in minutes and a direction. It reads them
 * from server JSON with range checks and writes them back through a LitJson exporter. ParamID
 * tracks persistence: an unset ID means the settings still need saving, and SetIDAfterSave stores
 * the ID once the save has happened. Duration and direction have private setters, so a changed
 * value always arrives as a new object from one of the Clone methods, and that copy starts
 * unsaved.
 */
using LitJson;
using System;
using ObdaRo;

public class HA_VIAT_Param : TrainingParam<int>
{
    /// <summary>
    /// Only IsAssociatedWithPatient reads this, and the exporter leaves it out, so the JSON carries
    /// no patient link.
    /// </summary>
    private HA_DataID PatientID;

    // Value of -1 means: Just go on training until level max or ending of day!
    public static int TrainDurationMIN = 10;
    public static int TrainDurationDEFAULT = 20;
    public static int TrainDurationMAX = 60;


    static HA_VIAT_Param()
    {
        // Registered once per type, so every JsonMapper export of a param writes exactly these
        // three properties.
        JsonMapper.RegisterExporter<HA_VIAT_Param>((param, writer) =>
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("ParamID");
            writer.Write(param.ParamID.ToJsonValue());
            writer.WritePropertyName("TrainDuration");
            writer.Write(param.TrainDuration);
            writer.WritePropertyName("Direction");
            writer.Write(param.Direction);
            writer.WriteObjectEnd();
        });
    }

    public HA_VIAT_Param(JsonData json, HA_Patient aPatient)
    {
        // Defaults are set first, so a null JSON or a missing key leaves the default value in
        // place.
        SetAllValuesToDefault(aPatient);

        if (json == null) return;

        // Read whenever JSON is given, even if the key is absent; how an absent key is handled is
        // up to HA_DataID.
        ParamID = new HA_DataID(json, "ParamID");
        if (json.Keys.Contains("TrainDuration"))
        {
            int s = JSON.GetInt(json, "TrainDuration");
            // Clamps the duration: 75 becomes 60, and 5 or 0 becomes 10. Negative values such as
            // -1 pass through unchanged, because the second test needs s >= 0.
            if (s > TrainDurationMAX) s = TrainDurationMAX;
            if ((s >= 0) && (s < TrainDurationMIN)) s = TrainDurationMIN;
            this.TrainDuration = s;
        }
        if (json.Keys.Contains("Direction"))
            this.Direction = JSON.GetInt(json, "Direction");

    }

    public HA_DataID ParamID { get; private set; }

    /// <summary>
    /// These members are declared with 'new', so they hide the base members rather than override
    /// them. A call made through a TrainingParam&lt;int&gt; reference does not reach them.
    /// </summary>
    new public HA_DataID GetID()
    {
        return ParamID;
    }

    new public bool NeedsSaving()
    {
        return ParamID.IsUnset();
    }

    new public void SetIDAfterSave(HA_DataID newID)
    {
        ParamID = newID;
    }



    public int TrainDuration { get; private set; }

    public int Direction { get; private set; }

    private void SetAllValuesToDefault(HA_Patient aPatient)
    {
        ParamID = new HA_DataID();
        PatientID = aPatient.patientID;
        TrainDuration = TrainDurationDEFAULT;
        // The default -1 matches neither VIATDirection value (0 or 1).
        Direction = -1;
    }

    public HA_VIAT_Param(HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
    }

    //copying
    public HA_VIAT_Param(HA_VIAT_Param other)
    {
        if (other == null) throw new ArgumentNullException("other");
        // The copy keeps the same ParamID, so it counts as the same saved record until a caller
        // resets the ID.
        ParamID = other.ParamID;
        PatientID = other.PatientID;
        TrainDuration = other.TrainDuration;
        Direction = other.Direction;
    }



    public HA_VIAT_Param CloneAndChangeTrainDuration(int newTrainDuration)
    {
        // When the value is unchanged, the same instance is returned and no unsaved record is
        // created.
        if (this.TrainDuration == newTrainDuration)
            return this;

        // Resetting ParamID makes NeedsSaving true for the copy, so the changed settings get saved
        // as a new record.
        return new HA_VIAT_Param(this) { TrainDuration = newTrainDuration, ParamID = new HA_DataID() };
    }

    public HA_VIAT_Param CloneAndChangeDirection(int newDirection)
    {
        if (this.Direction == newDirection)
            return this;

        return new HA_VIAT_Param(this) { Direction = newDirection, ParamID = new HA_DataID() };
    }

    public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
    {
        // The int argument is ignored.
        return (patient.patientID == PatientID);
    }

}
