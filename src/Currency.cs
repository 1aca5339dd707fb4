/// <summary>
/// Two currency codes: EUR is value 0, USD is value 1.
/// </summary>
public enum Currency { EUR, USD }
