namespace Valdaro.Services
{
    /// <summary>
    /// Failure is -1, so any value above zero means initialization has at least begun.
    /// </summary>
    public enum IAPStatus
    {
        InActive = 0,          // not yet initialized
        Initializing = 1,      // wait while initializing
        Initialized = 2,       // initialized
        InitializationFailed = -1, // error during initialization
    }
}
