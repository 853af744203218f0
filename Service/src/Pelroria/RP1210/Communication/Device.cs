namespace Pelroria.RP1210.Communication;

/// <summary>
/// One device of an RP1210 vendor, as its INI file lists it under [DeviceInformationN]. Devices
/// sort by DeviceID.
/// </summary>
public class Device : IComparable<Device>
{
    public int DeviceID { get; private set; }

    public string Name { get; private set; }

    /// <summary>
    /// The number of J1939 channels the device offers (MultiJ1939Channels); 0 means a single one.
    /// </summary>
    public int J1939Channels { get; private set; }

    public Device(int deviceId, string name, string description, string @params, int canChannels, int j1939Channels, int isoChannels)
    {
        DeviceID = deviceId;
        Name = name;
        J1939Channels = j1939Channels;
    }

    public int CompareTo(Device? other)
    {
        return other is null ? 1 : DeviceID.CompareTo(other.DeviceID);
    }
}
