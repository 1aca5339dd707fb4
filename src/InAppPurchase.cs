public class InAppPurchase
{
    /// <summary>
    /// The purchase choice buttons and the product name list are indexed by this value, so the
    /// products come first, in button order; None is last.
    /// </summary>
    public enum ProductKind { HeadApp, NeuroVitalis, HAandNV, None }
}
