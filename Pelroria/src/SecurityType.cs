namespace Pelroria;

/// <summary>
/// How the adapter's wireless module is secured; Disabled and Bluetooth turn Wi-Fi off.
/// </summary>
public enum SecurityType : byte
{
    None = 0,
    Disabled = 1,
    Bluetooth = 2
}
