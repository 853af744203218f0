/*
 * Holds descriptive data about one wireless device (name, driver and firmware versions, hardware
 * addresses, mode, pairing and online status) as settable properties. Only the name and the two
 * address getters add logic, normalizing what callers read back.
 */
using System.ComponentModel;

namespace Pelroria
{
    public class DeviceInfo
    {
        private string _wifiHardwareAddress = string.Empty;
        private string _bluetoothHardwareAddress = string.Empty;
        private string _deviceName = string.Empty;

        public string WirelessFirmwareVersion { get; set; } = string.Empty;

        public string WiFiDriverVersion { get; set; } = string.Empty;

        public string BluetoothDriverVersion { get; set; } = string.Empty;

        public DeviceInfo()
        {
            
        }

        public WirelessSettings Settings { get; set; }

        public string DeviceName
        {
            get
            {
                // A null or empty name is replaced by "Unknown" and written back to the field, so
                // every later read returns "Unknown" until a non-empty name is set.
                if (string.IsNullOrEmpty(_deviceName))
                {
                    _deviceName = "Unknown";
                }
                return _deviceName;
            }
            set
            {
                _deviceName = value;
            }
        }

        public AdapterWirelessMode WirelessMode { get; set; }

        public int OEMID { get; set; }

        public bool BluetoothPaired { get; set; }

        public OnlineStatus OnlineStatus { get; set; }

        [Description("The Wi-Fi hardware address of the device. Also referred to as its Ethernet address or MAC address.")]
        public string WiFiHardwareAddress
        {
            get
            {
                // The setter accepts null, so the getter returns an empty string then; otherwise
                // the address is upper-cased on each read, e.g. "a4:c1" reads as "A4:C1", while
                // the field keeps the value as set.
                if (_wifiHardwareAddress != null)
                {
                    return _wifiHardwareAddress.ToUpper();
                }
                return string.Empty;
            }
            set
            {
                _wifiHardwareAddress = value;
            }
        }

        [Description("The Bluetooth hardware address of the device. Also referred to as its Ethernet address or MAC address.")]
        public string BluetoothHardwareAddress
        {
            get
            {
                // Same null and case rule as the Wi-Fi address.
                if (_bluetoothHardwareAddress != null)
                {
                    return _bluetoothHardwareAddress.ToUpper();
                }
                return string.Empty;
            }
            set
            {
                _bluetoothHardwareAddress = value;
            }
        }

    }
}
