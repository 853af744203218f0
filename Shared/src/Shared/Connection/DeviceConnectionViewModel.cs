/*
 * Drives the vendor, device and protocol choices and a single connection through ConnectionMgr.
 * Each choice clears what depends on it: a new vendor resets the device, the protocol and both
 * lists, and a new device rebuilds the protocol list. HandleConnectAsync toggles the connection.
 * Connecting installs a fresh DataStoreMgr and a decoder picked by protocol, then opens. Outcomes
 * go out through OnSetVendor, OnConnected and OnEcusFound. UpdateECUList reads whatever the
 * current data store holds.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Pelroria.RP1210.Communication;
using Service.Data;
using Service.Decoding;
using Service.Decoding.J1708;
using Service.Decoding.J1939;
using Service.Helpers;
using Service.Properties;

namespace Shared.Connection
{
    /// <summary>
    /// The test connection: the vendor, device and protocol choices, connecting and disconnecting,
    /// and the ECUs the connection finds.
    /// </summary>
    public class DeviceConnectionViewModel : INotifyPropertyChanged
    {
        private Vendor? _vendor;
        private Device? _device;
        /// <summary>
        /// Replaced on every connect and disconnect, so UpdateECUList reports only ECUs of the
        /// current connection, and an empty list before any connection.
        /// </summary>
        private DataStoreMgr _dataStore = new DataStoreMgr();
        private bool _isConnected;

        public ObservableCollection<VendorModel> Vendors { get; } = new ObservableCollection<VendorModel>();

        public ObservableCollection<DeviceModel> Devices { get; } = new ObservableCollection<DeviceModel>();

        public ObservableCollection<ProtocolModel> Protocols { get; } = new ObservableCollection<ProtocolModel>();

        /// <summary>
        /// The ConnectionKey of the chosen protocol; null until one is chosen.
        /// </summary>
        public string? SelectedProtocol { get; private set; }

        public bool IsConnected
        {
            get => _isConnected;
            // Private, so only connect and disconnect change it; ConnectButtonText is derived from
            // it and is notified alongside.
            private set
            {
                _isConnected = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ConnectButtonText));
            }
        }

        public string ConnectButtonText => IsConnected ? Resources.Disconnect : Resources.Connect;

        public event Action<Vendor>? OnSetVendor;

        public event Action<bool>? OnConnected;

        public event Action<List<ECU>>? OnEcusFound;

        public void SetSelectedVendor(VendorModel vendor)
        {
            _vendor = vendor.Vendor;
            // Clearing the device and protocol here stops HandleConnectAsync from pairing a new
            // vendor with a device or protocol of the old one.
            _device = null;
            SelectedProtocol = null;
            Protocols.Clear();
            Devices.Clear();
            foreach (Device device in _vendor.Devices)
            {
                Devices.Add(new DeviceModel(device));
            }

            OnSetVendor?.Invoke(_vendor);
        }

        /// <summary>
        /// Offers the protocols of the vendor that list this device and that the program connects
        /// with; J1939 once for each channel of a multi-channel device, up to three.
        /// </summary>
        public void SetSelectedDevice(DeviceModel device)
        {
            _device = device.Device;
            SelectedProtocol = null;
            Protocols.Clear();
            // Index i picks the channel key. A device reporting 2 channels gives Chan1 and Chan2,
            // named with ProtocolChannel and the numbers 1 and 2. A device reporting 5 is capped
            // at the 3 keys.
            string[] channelKeys = { ConnectionKey.J1939_Chan1, ConnectionKey.J1939_Chan2, ConnectionKey.J1939_Chan3 };
            // With no vendor chosen the loop has nothing to offer and the protocol list stays
            // empty.
            foreach (ProtocolInfo protocol in _vendor?.Protocols ?? new List<ProtocolInfo>())
            {
                // The per-channel entries are made only for the J1939_Chan1 protocol on a device
                // with more than one channel. A single-channel device falls to the next branch,
                // where the SupportedKeys filter applies.
                if (protocol.ProtocolString == ConnectionKey.J1939_Chan1 && protocol.Devices.Contains(_device) && _device.J1939Channels > 1)
                {
                    for (int i = 0; i < Math.Min(_device.J1939Channels, channelKeys.Length); i++)
                    {
                        Protocols.Add(new ProtocolModel(protocol, channelKeys[i], string.Format(Resources.ProtocolChannel, protocol.Description, i + 1)));
                    }
                }
                else if (protocol.Devices.Contains(_device) && ConnectionKey.SupportedKeys.Contains(protocol.ProtocolString))
                {
                    Protocols.Add(new ProtocolModel(protocol));
                }
            }
        }

        public void SetSelectedProtocol(ProtocolModel protocol)
        {
            SelectedProtocol = protocol.Key;
        }

        /// <summary>
        /// Connects when disconnected and disconnects when connected; returns the error text, or
        /// empty.
        /// </summary>
        public async Task<string> HandleConnectAsync()
        {
            if (IsConnected)
            {
                await DisconnectAsync();
                return string.Empty;
            }

            // A missing choice returns ConnectionFailed with the InvalidOperation cause, without
            // touching ConnectionMgr.
            if (_vendor == null || _device == null || SelectedProtocol == null)
            {
                return string.Format(Resources.ConnectionFailed, ConnectionErrorDetails.RootCause.InvalidOperation);
            }

            // Copied to a local so the error text uses this attempt's vendor even if
            // SetSelectedVendor runs during the awaits.
            Vendor vendor = _vendor;
            ConnectInfo info = new ConnectInfoHelper().PopulateConnectInfo(SelectedProtocol, vendor, _device);
            // The fresh store is made before Initialize hands it to ConnectionMgr, so ECUs from an
            // earlier connection do not reappear.
            _dataStore = new DataStoreMgr();
            // J1708 and PLC share the J1708 decoder; every other key, including the J1939 channel
            // keys, gets the J1939 decoder.
            DecoderMgrBase decoder = SelectedProtocol == ConnectionKey.J1708 || SelectedProtocol == ConnectionKey.PLC
                ? new J1708DecoderMgr(SelectedProtocol)
                : new J1939DecoderMgr(SelectedProtocol);
            ConnectionMgr.Initialize(_dataStore, decoder);

            // The open runs off the calling thread, and a null result means success. On failure
            // IsConnected stays false and OnConnected is not raised.
            ConnectionErrorDetails? error = await Task.Run(() => ConnectionMgr.OpenConnection(info));
            if (error != null)
            {
                // The error text is also built off the calling thread, since it may open the
                // vendor's driver to describe an RP1210 code.
                return await Task.Run(() => ErrorText(error, vendor.VendorID));
            }

            IsConnected = true;
            OnConnected?.Invoke(true);
            return string.Empty;
        }

        public async Task DisconnectAsync()
        {
            // The close is awaited before the store is replaced and OnConnected(false) is raised,
            // so subscribers see the state only after the connection is closed.
            await Task.Run(() => ConnectionMgr.CloseConnection());
            // A closed connection has no ECUs left to report.
            _dataStore = new DataStoreMgr();
            IsConnected = false;
            OnConnected?.Invoke(false);
        }

        /// <summary>
        /// Hands the ECUs found so far to the OnEcusFound subscribers.
        /// </summary>
        public void UpdateECUList()
        {
            // ToList hands subscribers a new list, so later additions to the store do not change
            // the list they hold.
            OnEcusFound?.Invoke(_dataStore.ECUStore.Values.ToList());
        }

        /// <summary>
        /// RP1210 error codes are described by the vendor's driver.
        /// </summary>
        private static string ErrorText(ConnectionErrorDetails error, string vendorId)
        {
            switch (error.Reason)
            {
                // The when guard sends an Rp1210ErrorCode cause that has no number to the default
                // branch, which shows the cause name instead.
                case ConnectionErrorDetails.RootCause.Rp1210ErrorCode when error.Rp1210ErrorNo.HasValue:
                    // The RP1210Impl is made only for this lookup, and using disposes it once the
                    // text is built.
                    using (var rp1210 = new RP1210Impl(vendorId))
                    {
                        short code = error.Rp1210ErrorNo.Value;
                        return string.Format(Resources.ConnectionFailedRp1210, code, rp1210.GetErrorText(code));
                    }
                case ConnectionErrorDetails.RootCause.ExceptionCaught when error.InnerException != null:
                    return string.Format(Resources.ConnectionFailed, error.InnerException.Message);
                default:
                    return string.Format(Resources.ConnectionFailed, error.Reason);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
