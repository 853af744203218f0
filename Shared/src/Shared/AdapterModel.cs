/*
 * Turns one device found by the adapter search into a bindable grid row. It copies the name,
 * wireless mode and Bluetooth pairing state, and maps the device's online status to a discovery
 * method. Changing Selected raises PropertyChanged so a bound view can redraw the row.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Pelroria;

namespace Shared
{
    /// <summary>
    /// One adapter of the wireless settings grid, made from what the adapter search found.
    /// </summary>
    public class AdapterModel : INotifyPropertyChanged
    {
        private bool _selected;

        public AdapterModel(DeviceInfo device, string vendorId)
        {
            Name = device.DeviceName;
            WirelessMode = device.WirelessMode;
            BluetoothPaired = device.BluetoothPaired;
            // Only Usb and Bluetooth have their own mapping; every other OnlineStatus value
            // becomes WiFi.
            DiscoveryMethod = device.OnlineStatus switch
            {
                OnlineStatus.Usb => AdapterDiscoveryMethod.USB,
                OnlineStatus.Bluetooth => AdapterDiscoveryMethod.Bluetooth,
                _ => AdapterDiscoveryMethod.WiFi
            };
        }

        public string Name { get; }

        public AdapterDiscoveryMethod DiscoveryMethod { get; }

        public AdapterWirelessMode WirelessMode { get; }

        public bool BluetoothPaired { get; set; }

        /// <summary>
        /// True for the adapter the driver is set to connect to.
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Selected setter reports
        /// "Selected" without passing it.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
