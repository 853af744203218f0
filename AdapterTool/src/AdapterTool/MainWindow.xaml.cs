/*
 * Builds the window's view model from the view models of its child views, fills the adapter list,
 * sets the DataContext and then wires the children. When the adapter combo box selection changes,
 * the window passes the vendor ID on to the view model and toggles which settings panel is
 * visible.
 */
using AdapterTool.Helpers;
using Pelroria.RP1210.Communication;
using Service;
using Service.Helpers;
using Service.Properties;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace AdapterTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private AdapterToolViewModel _adapterToolViewModel;

        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        public MainWindow(AppInfoViewModel appInfo)
        {
            InitializeComponent();
            _adapterToolViewModel = new AdapterToolViewModel(appInfo, _componentsView.ComponentsViewModel, _deviceConnectionView.DeviceConnectionViewModel, _statsDataView, _wirelessSettingsView.WirelessSettingsViewModel, _logSettingsView.LogSettingsViewModel, _traceView.TraceViewModel);
            // Must run before SetUpChildViewModels, which copies the vendors loaded here into the
            // connection view.
            InitializeAdapterSelectionDropdown();
            this.DataContext = _adapterToolViewModel;
            _adapterToolViewModel.SetUpChildViewModels();
        }

        private void InitializeAdapterSelectionDropdown()
        {
            // The installed adapters come from ConnectInfoHelper and are merged with the
            // configured preferred order.
            List<Vendor> installedAdapters = new ConnectInfoHelper().VendorOptions;
            _adapterToolViewModel.GetListOfVendors(_adapterToolViewModel.AppInfo.PreferredAdapters, installedAdapters);
        }

        private void cmbVendor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Return if missing UI Binding (via Code) from UserControl
            if (cmbVendor.SelectedItem == null || _wirelessSettingsView == null || lblUseVendorTool == null)
            {
                // Also skips handling when no vendor is selected.
                return;
            }

            Shared.Connection.VendorModel selectedVendor = (Shared.Connection.VendorModel)cmbVendor.SelectedItem;
            _adapterToolViewModel.UpdateVendor(selectedVendor.Vendor.VendorID);

            //Set visibility for supported wireless adapter (if package installed)
            if (selectedVendor.Vendor.VendorID == "DLA332" || selectedVendor.Vendor.VendorID == "CIL8R32")
            {
                _wirelessSettingsView.Visibility = Visibility.Visible;
                lblUseVendorTool.Visibility = Visibility.Hidden;
            }
            else
            {
                _wirelessSettingsView.Visibility = Visibility.Hidden;
                lblUseVendorTool.Visibility = Visibility.Visible;
            }
        }
    }
}
