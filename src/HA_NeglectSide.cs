/// <summary>
/// Neglect side: none, left or right; order fixes the int values.
/// </summary>
public enum HA_NeglectSide { nsWithout, nsLeft, nsRight }
