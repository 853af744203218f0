namespace Pelroria;

/// <summary>
/// The wireless module type byte the adapter reports; the error values are reported in its place
/// when a radio of the module fails.
/// </summary>
public enum WiFiDeviceType : byte
{
    None = 0,
    WiFiBluetooth = 1,
    DLA3BlueToothError = 0xFD,
    DLA3WifiError = 0xFE,
    NotPresent = 0xFF
}
