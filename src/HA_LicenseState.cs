/// <summary>
/// License states; declaration order fixes each member's int value.
/// </summary>
public enum HA_LicenseState { lsLicenseOK, lsTrainingIsLicensed, lsNumPatsRunoutSoon, lsNumPatsIsRunout, lsTotalRunoutSoon, lsTotalIsRunout, lsGroupNotLicensed }
