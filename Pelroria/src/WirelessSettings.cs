/*
 * Holds one wireless configuration as exchanged with the adapter by DLA3WirelessHelpers, which
 * packs and unpacks these properties in a fixed binary record. The constructor sets USA region,
 * channel 0, DHCP on, no security with a passphrase key type, and every address 0.0.0.0. SSID,
 * EncryptionKey and DeviceMode keep their type defaults.
 */
using Pelroria.RP1210.Communication;
using System.ComponentModel;
using System.Net;

namespace Pelroria;

public class WirelessSettings
{
    private string _deviceName;

    public WirelessSettings()
    {
        AccessPointRegion = AccessPointRegion.Usa;
        AccessPointChannel = 0;
        AccessPointIpAddress = new IPAddress(0);
        StationEnableDhcp = true;
        StationIpAddress = new IPAddress(0);
        StationSubnetMask = new IPAddress(0);
        StationGatewayIpAddress = new IPAddress(0);
        StationDnsServerIpAddress = new IPAddress(0);
        SecurityType = SecurityType.None;
        SecurityKeyType = SecurityKeyType.Passphrase;
    }

    public string DeviceName
    {
        get
        {
            // A null or empty name is replaced by "Unknown" and stored, so just reading the
            // property changes the field, and the next write to the device sends "Unknown".
            if (string.IsNullOrEmpty(_deviceName))
                _deviceName = "Unknown";
            return _deviceName;
        }

        set { _deviceName = value; }
    }

    /// <summary>
    /// Read-only property that returns true if the SecurityType is not configured for Bluetooth or Disabled.
    /// </summary>
    public bool IsWifi => SecurityType != SecurityType.Bluetooth && SecurityType != SecurityType.Disabled;

    /// <summary>
    /// When settings are read back from the device, a mode byte above 1 is stored as 0.
    /// </summary>
    [Description("The current device mode. Can be Access Point = 2 or Station Mode = 0")]
    public DeviceMode DeviceMode { get; set; }

    public byte AccessPointChannel { get; set; }
    
    /// <summary>
    /// When settings are read back from the device, a region byte above 4 is stored as 0.
    /// </summary>
    public AccessPointRegion AccessPointRegion { get; set; }

    public String SSID { get; set; }

    [Description("The configured Access Point IP address.")]
    [DefaultValue(0)]
    public IPAddress AccessPointIpAddress { get; set; }

    public bool StationEnableDhcp { get; set; }

    [Browsable(false)]
    [Description("The configured Station static IP address.")]
    [DefaultValue(0)]
    public IPAddress StationIpAddress { get; set; }

    public IPAddress StationSubnetMask { get; set; }

    [Description("The configured Station Gateway address.")]
    [DefaultValue(0)]
    public IPAddress StationGatewayIpAddress { get; set; }

    [Description("The configured Station DNS Server address.")]
    [DefaultValue(0)]
    public IPAddress StationDnsServerIpAddress { get; set; }

    public SecurityType SecurityType { get; set; }
    public SecurityKeyType SecurityKeyType { get; set; }
    public string EncryptionKey { get; set; }
}
