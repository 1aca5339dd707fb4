/// <summary>
/// Six skin color choices; declaration order fixes each member's int value.
/// </summary>
public enum HA_SkinColor { MiddleAfrican, NorthAfrican, SouthEuropean, MiddleEuropean, NorthEuropean, Asian }
