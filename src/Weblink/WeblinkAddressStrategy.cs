namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// Which weblink location receives the address: location 1, location 2, or the configurator's choice.
    /// </summary>
    public enum WeblinkAddressStrategy
    {
        Either,
        Location1,
        Location2
    }
}
