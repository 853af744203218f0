namespace Shared
{
    /// <summary>
    /// How the adapter search found an adapter.
    /// </summary>
    public enum AdapterDiscoveryMethod
    {
        USB,
        Bluetooth,
        WiFi
    }
}
