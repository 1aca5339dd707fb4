/// <summary>
/// The modules' LEVELCHANGE_MARKER_NAMES and AUTOCLICK_CONT_SEC arrays are indexed by this
/// enum's int value, so the order is fixed.
/// </summary>
public enum HA_LevelChangeKind
{
    lckStay, lckStarUp, lckStarDown, lckLevelUpNum, lckLevelUpImg, lckLevelDown,
    lckDiffUp, lckDiffDown, lckMaxReached, lckMinReached, lckTimelimitEnabled, lckTimelimitMissed,
    lckNotValid
}
