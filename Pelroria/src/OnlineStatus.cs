namespace Pelroria;

/// <summary>
/// How an adapter found by the search can be reached.
/// </summary>
public enum OnlineStatus
{
    Online,
    Unreachable,
    Bluetooth,
    Usb
}
