namespace Pelroria;

/// <summary>
/// How an adapter found by the search talks wirelessly.
/// </summary>
public enum AdapterWirelessMode
{
    Classic,
    WiFi,
    Bluetooth,
    Disabled
}
