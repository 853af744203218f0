using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using Pelroria.RP1210.Communication;
using Service.Properties;
using Shared.Wireless;

namespace Shared
{
    /// <summary>
    /// The wireless adapters of the selected vendor: searching for them, selecting the one the
    /// driver connects to, and the RP1210 client the configuration dialogs use.
    /// </summary>
    public class WirelessSettingsViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly WirelessSettingsModel _model = new WirelessSettingsModel();
        private string _highlightedAdapterInfo = string.Empty;
        private AdapterModel? _highlightedAdapter;

        /// <summary>
        /// The program's icon, shown by the wireless dialogs.
        /// </summary>
        public static Icon? ApplicationIcon { get; set; }

        public string? VendorID { get; private set; }

        /// <summary>
        /// The RP1210 client of the selected wireless vendor; null for other vendors.
        /// </summary>
        public RP1210Impl? RP1210 { get; private set; }

        public ObservableCollection<AdapterModel> Adapters { get; } = new ObservableCollection<AdapterModel>();

        /// <summary>
        /// The adapter highlighted in the grid.
        /// </summary>
        public AdapterModel? HighlightedAdapter
        {
            get => _highlightedAdapter;
            set
            {
                _highlightedAdapter = value;
                OnPropertyChanged();
            }
        }

        public string HighlightedAdapterInfo
        {
            get => _highlightedAdapterInfo;
            private set
            {
                _highlightedAdapterInfo = value;
                OnPropertyChanged();
            }
        }

        public void SetVendor(string? vendorId)
        {
            VendorID = vendorId;
            RP1210?.Dispose();
            RP1210 = vendorId == "DLA332" || vendorId == "CIL8R32" ? new RP1210Impl(vendorId) : null;
            _model.SetVendor(vendorId ?? string.Empty);
            Adapters.Clear();
            HighlightedAdapterInfo = string.Empty;
        }

        public async Task FindAdaptersAsync()
        {
            if (RP1210 == null)
            {
                return;
            }

            await _model.FindDevicesAsync(RP1210);
            // Each search makes new adapter entries: the highlight and the selection are carried
            // over by name.
            string? highlighted = HighlightedAdapter?.Name;
            Adapters.Clear();
            foreach (AdapterModel adapter in _model.Adapters)
            {
                adapter.Selected |= adapter.Name == _model.SelectedAdapterName;
                Adapters.Add(adapter);
            }

            HighlightedAdapter = Adapters.FirstOrDefault(adapter => adapter.Name == highlighted);
        }

        /// <summary>
        /// Makes the adapter the one the driver connects to; none selected does nothing.
        /// </summary>
        public void SelectAdapter(AdapterModel? adapter)
        {
            if (adapter == null || RP1210 == null)
            {
                return;
            }

            IoctlHelper.SelectDevice(RP1210, adapter.Name);
            _model.SelectedAdapterName = adapter.Name;
            foreach (AdapterModel other in Adapters)
            {
                other.Selected = other == adapter;
            }
        }

        /// <summary>
        /// Describes the highlighted adapter, with a warning when it is a Bluetooth adapter not yet
        /// paired with this PC.
        /// </summary>
        public void SetHighlightedAdapterInfo()
        {
            AdapterModel? adapter = HighlightedAdapter;
            if (adapter == null)
            {
                HighlightedAdapterInfo = string.Empty;
            }
            else if (adapter.DiscoveryMethod == AdapterDiscoveryMethod.Bluetooth && !adapter.BluetoothPaired)
            {
                HighlightedAdapterInfo = string.Format(Resources.AdapterNotPaired, adapter.Name);
            }
            else
            {
                HighlightedAdapterInfo = string.Format(Resources.AdapterInfoFormat, adapter.Name, adapter.DiscoveryMethod, adapter.WirelessMode);
            }
        }

        public void Dispose()
        {
            RP1210?.Dispose();
            RP1210 = null;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
