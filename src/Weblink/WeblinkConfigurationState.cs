namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// The steps of a weblink configuration, in the order they run.
    /// </summary>
    public enum WeblinkConfigurationState
    {
        Connect,
        RetrieveSettings,
        ConfigureSettings,
        Restart,
        ConnectAfterRestart,
        VerifyConnection
    }
}
