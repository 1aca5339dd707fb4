/// <summary>
/// Gender choices for a person; declaration order sets each member's int value.
/// </summary>
public enum HA_Gender { gMale, gFemale, gOther }
