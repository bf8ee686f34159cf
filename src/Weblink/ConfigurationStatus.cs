namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// Where a weblink configuration stands.
    /// </summary>
    public enum ConfigurationStatus
    {
        InProgress,
        Succeeded,
        Failed
    }
}
