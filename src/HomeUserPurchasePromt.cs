/// <summary>
/// The kind of purchase prompt; Standard is the only one defined.
/// </summary>
public enum HomeUserPurchasePromt { Standard }
