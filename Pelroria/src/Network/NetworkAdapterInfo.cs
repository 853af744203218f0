using System.Net.NetworkInformation;
using System.Net;

namespace Pelroria.Network;

public class NetworkAdapterInfo
{
    public NetworkAdapterInfo(NetworkInterface ni)
    {
        NetworkInterface = ni;
        // Index stays -1 until a caller assigns a position, and ToString prints "# -1: ..." until
        // then.
        Index = -1;
    }

    public override bool Equals(object? obj)
    {
        return ((NetworkAdapterInfo)obj).HardwareAddress == HardwareAddress;
    }

    public override int GetHashCode()
    {
        return HardwareAddress.GetHashCode();
    }

    public override string ToString()
    {
        return $"# {Index}: {Description} {HardwareAddress} {IPAddress} {Subnet}";
    }

    public NetworkInterface NetworkInterface { get; }

    public string AdapterName
    {
        get
        {
            var name = string.Empty;
            try
            {
                name = NetworkInterface.Name;
            }
            catch
            {
            }

            return name;
        }
    }

    public OperationalStatus OperationalStatus
    {
        get
        {
            var os = OperationalStatus.Down;
            try
            {
                os = NetworkInterface.OperationalStatus;
            }
            catch
            {
            }

            return os;
        }
    }

    public string Description
    {
        get
        {
            var desc = string.Empty;
            try
            {
                desc = NetworkInterface.Description;
            }
            catch
            {
            }

            return desc;
        }
    }

    public string HardwareAddress
    {
        get
        {
            var hardwareAddress = "0-0-0-0-0-0";
            try
            {
                // BitConverter formats the bytes with dashes, for example "00-1A-2B-3C-4D-5E". An
                // interface with no physical address yields an empty string rather than the
                // default.
                var macBytes = new List<byte>(NetworkInterface.GetPhysicalAddress().GetAddressBytes());
                hardwareAddress = BitConverter.ToString(macBytes.ToArray(), 0, macBytes.Count);
            }
            catch
            {
            }

            return hardwareAddress;
        }
    }

    public IPAddress IPAddress
    {
        get
        {
            var value = "0.0.0.0";
            try
            {
                value = Ipv4UniAddrInfo.Address.ToString();
            }
            catch
            {
            }

            return IPAddress.Parse(value);
        }
    }

    /// <summary>
    /// Returns the first unicast address whose text has four dot-separated parts, which is an IPv4
    /// address such as 10.0.0.5. If none match, it returns the first address of any family. An
    /// empty list throws, which IPAddress and Subnet turn into 0.0.0.0.
    /// </summary>
    public UnicastIPAddressInformation Ipv4UniAddrInfo
    {
        get
        {
            var ipProperties = NetworkInterface.GetIPProperties();
            foreach (var unicastIPAddressInformation in ipProperties.UnicastAddresses)
                if (unicastIPAddressInformation.Address.ToString().Split('.').Length == 4)
                    return unicastIPAddressInformation;

            return ipProperties.UnicastAddresses[0];
        }
    }

    public int Index { get; set; }

    public IPAddress Subnet
    {
        get
        {
            var value = "0.0.0.0";
            try
            {
                value = Ipv4UniAddrInfo.IPv4Mask.ToString();
            }
            catch
            {
            }

            return IPAddress.Parse(value);
        }
    }
}
