/// <summary>
/// The three subscription intervals: Monthly, PerQuartal and Annual.
/// </summary>
public enum SubscriptionInterval { Monthly, PerQuartal, Annual }
