namespace Pelroria;

/// <summary>
/// The Wi-Fi role of the adapter: a station joining a network, or an access point of its own.
/// </summary>
public enum DeviceMode : byte
{
    Station = 0,
    AccessPoint = 1
}
