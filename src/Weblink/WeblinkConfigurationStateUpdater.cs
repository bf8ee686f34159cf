namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// Receives the steps and progress messages of a weblink configuration as it runs.
    /// </summary>
    public abstract class WeblinkConfigurationStateUpdater
    {
        public abstract void UpdateState(WeblinkConfigurationState newState);

        public abstract void ProgressUpdate(string message);
    }
}
