using UnityEngine;

/// <summary>
/// The in-app purchase store's connection. No app store is here: the store stand-in is ready once
/// this component has started, and sells nothing (every purchase goes through the server, unpaid).
/// </summary>
public class InAppPurchase : MonoBehaviour
{
    /// <summary>
    /// The purchase choice buttons and the product name list are indexed by this value, so the
    /// products come first, in button order; None is last.
    /// </summary>
    public enum ProductKind { HeadApp, NeuroVitalis, HAandNV, None }

    private bool initialized;

    private void Start()
    {
        initialized = true;
    }

    public bool IsInitialized()
    {
        return initialized;
    }
}
