/*
 * Acts as the main window's view model: it holds the child view models, builds the ordered adapter
 * list and relays device connection events to the components, statistics and trace views. The
 * window must call GetListOfVendors before SetUpChildViewModels, because that call copies Vendors
 * into DeviceConnectionViewModel.Vendors just once. SetUpChildViewModels subscribes the handlers
 * below to DeviceConnectionViewModel's events, and Dispose removes the same handlers. UpdateVendor
 * pushes the selected vendor ID to the log and wireless settings and picks the hint text.
 */
using AdapterTool.Helpers;
using Pelroria.RP1210.Communication;
using Service;
using Service.Data;
using Service.Helpers;
using Service.Properties;
using Shared;
using Shared.Components;
using Shared.Connection;
using Shared.Logging;
using Shared.Stats;
using Shared.Trace;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace AdapterTool
{
    internal class AdapterToolViewModel : IDisposable, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Filled by GetListOfVendors and copied into DeviceConnectionViewModel.Vendors only inside
        /// SetUpChildViewModels, so entries added after that call do not reach the connection view.
        /// </summary>
        public ObservableCollection<VendorModel> Vendors { get; } = new ObservableCollection<VendorModel>();

        private string _useVendorToolText;
        /// <summary>
        /// Set by UpdateVendor; the setter raises PropertyChanged with this property's name so a
        /// bound label refreshes.
        /// </summary>
        public string UseVendorToolText
        {
            get => _useVendorToolText;
            set
            {
                _useVendorToolText = value;
                OnPropertyChanged();
            }
        }

        public AppInfoViewModel AppInfo { get; set; }

        public ComponentsViewModel ComponentsViewModel { get; set; }

        public DeviceConnectionViewModel DeviceConnectionViewModel { get; set; }

        public LogSettingsViewModel LogSettingsViewModel { get; set; }

        public StatsDataTableViewModel StatsDataViewModel { get; set; }

        public SharedUI.Views.StatsDataView StatsDataView { get; set; }

        public WirelessSettingsViewModel WirelessSettingsViewModel { get; set; }

        public TraceViewModel TraceViewModel { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// StatsDataViewModel is read from the supplied view, so sdv must not be null; the trace
        /// view gets the title bar text, which is the app name followed by the assembly version.
        /// </summary>
        public AdapterToolViewModel(AppInfoViewModel appInfo, ComponentsViewModel cvm, DeviceConnectionViewModel dcvm, SharedUI.Views.StatsDataView sdv, WirelessSettingsViewModel wsvm, LogSettingsViewModel lsvm, TraceViewModel tvm)
        {
            AppInfo = appInfo;
            ComponentsViewModel = cvm;
            DeviceConnectionViewModel = dcvm;
            StatsDataView = sdv;
            StatsDataViewModel = sdv.StatsDataViewModel;
            WirelessSettingsViewModel = wsvm;
            LogSettingsViewModel = lsvm;
            TraceViewModel = tvm;

            TraceViewModel.SetAppName(AppInfo.TitleBar);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Calling this more than once subscribes each handler again and appends the vendor list a
        /// second time; three handlers share OnConnected, so one connection change updates
        /// statistics, components and trace together.
        /// </summary>
        internal void SetUpChildViewModels()
        {
            WirelessSettingsViewModel.ApplicationIcon = AppInfo.Icon;
            DeviceConnectionViewModel.OnEcusFound += ComponentsView_SetComponents;
            DeviceConnectionViewModel.OnConnected += StatsView_SetConnected;
            DeviceConnectionViewModel.OnConnected += ComponentsView_ClearComponents;
            DeviceConnectionViewModel.OnConnected += TraceView_SetConnected;
            DeviceConnectionViewModel.OnSetVendor += TraceView_SetVendor;

            foreach (VendorModel vendor in Vendors)
            {
                DeviceConnectionViewModel.Vendors.Add(vendor);
            }
        }

        /// <summary>
        /// Makes sure the changes made to the collections are allowed
        /// since they are called from the MainWindow
        /// </summary>
        /// <param name="a"></param>
        public void ThreadSafeUpdate(Action a)
        {
            // Dispatcher.Invoke runs the action on the UI thread and blocks the caller until it
            // finishes, which lets event handlers raised on other threads change collections bound
            // to the UI.
            Application.Current.Dispatcher.Invoke(a);
        }

        #region Event Handlers

        private void ComponentsView_SetComponents(List<ECU> ecus)
        {
            // The ECU list is handed on inside the dispatcher call, so AddOrRemoveComponents runs
            // on the UI thread.
            ThreadSafeUpdate(() => ComponentsViewModel.AddOrRemoveComponents(ecus));
        }

        private void ComponentsView_ClearComponents(bool connected)
        {
            // Components are cleared only on disconnect; on connect the list is left for
            // OnEcusFound to fill.
            if (!connected)
            {
                ComponentsViewModel.Components.Clear();
                ComponentsViewModel.ComponentInfo = Service.Properties.Resources.ComponentInfoDefault;
            }
        }

        private void TraceView_SetConnected(bool connected)
        {
            TraceViewModel.Connected = connected;
            // The protocol is read from the connection view at the moment the event fires, so it
            // reflects the current selection.
            TraceViewModel.SetProtocol(DeviceConnectionViewModel.SelectedProtocol);
            if (!connected)
            {
                // Recording is stopped on disconnect.
                TraceViewModel.StopRecording();
            }
        }

        private void StatsView_SetConnected(bool isConnected)
        {
            // Protocol and connected state are set before Startup or Cleanup runs, so the view
            // works with the current values.
            StatsDataViewModel.SetProtocol(DeviceConnectionViewModel.SelectedProtocol);
            StatsDataViewModel.SetIsConnected(isConnected);

            if (isConnected)
            {
                StatsDataView.Startup();
            }
            else
            {
                StatsDataView.Cleanup();
            }
        }

        private void TraceView_SetVendor(Vendor vendor)
        {
            TraceViewModel.SetVendor(vendor);
        }

        #endregion Event Handlers

        #region Adapter Selections Helper Methods

        /// <summary>
        /// Loads the Vendors ObservableCollection in the following way:
        /// 1. Gets a list of all the Vendors installed.
        /// 2. Get a list of adapters that should go first from the app.config.
        /// 3. Adds the adapters from the app.config.
        /// 4. Add the rest of the adapters that haven't been added yet.
        /// 
        /// This order also accounts for multiple adapters from the same vendor.
        /// </summary>
        /// <param name="preferredAdapters"></param>
        /// <param name="installedAdapters"></param>
        internal void GetListOfVendors(List<string> preferredAdapters, List<Vendor> installedAdapters)
        {
            // Get adapters in the following order:
            // 1. Add first in order per app.config file
            // 2. Add remaining adapters in whatever order they are in
            GetPreferredVendors(preferredAdapters, installedAdapters);
            // Runs after the preferred pass so the preferred adapters stay at the top of the list.
            GetRemainingVendors(installedAdapters, preferredAdapters);
        }

        /// <summary>
        /// Gets the adapters that were specified in the app.config.
        /// </summary>
        /// <param name="preferredAdapters"></param>
        /// <param name="installedAdapters"></param>
        private void GetPreferredVendors(List<string> preferredAdapters, List<Vendor> installedAdapters)
        {
            foreach (string vendorID in preferredAdapters)
            {
                // Only the first installed vendor whose ID matches is added for each preferred ID.
                if (installedAdapters.Any(v => v.VendorID == vendorID))
                {
                    Vendor? vendor = installedAdapters.FirstOrDefault(v => v.VendorID == vendorID);
                    if (vendor != null)
                    {
                        Vendors.Add(new VendorModel(vendor));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the rest of the adapters that there weren't included in the app.config
        /// </summary>
        /// <param name="installedAdapters"></param>
        /// <param name="preferredAdapters"></param>
        private void GetRemainingVendors(List<Vendor> installedAdapters, List<string> preferredAdapters)
        {
            foreach (Vendor vendor in installedAdapters)
            {
                // List<string>.Contains compares with ordinal, case-sensitive string equality, so
                // an ID must match the configured text exactly to be treated as preferred.
                if (!preferredAdapters.Contains(vendor.VendorID))
                {
                    Vendors.Add(new VendorModel(vendor));
                }
            }
        }

        /// <summary>
        /// Passes the ID, which may be null, on to the log and wireless settings; only "CIL7R32"
        /// selects the alternate hint text, and any other value, null included, gets the generic
        /// one.
        /// </summary>
        public void UpdateVendor(string? vendorID)
        {
            LogSettingsViewModel.LoadLogSettings(vendorID);
            WirelessSettingsViewModel.SetVendor(vendorID);
            UseVendorToolText = vendorID == "CIL7R32" ? Service.Properties.Resources.UseINLINE7Explorer : Service.Properties.Resources.UseVendorTool;
        }

        #endregion Adapter Selections Helper Methods

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the UseVendorToolText setter
        /// raises the event for "UseVendorToolText".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged

        #region IDisposable

        /// <summary>
        /// Guards against running the cleanup twice when Dispose is called repeatedly.
        /// </summary>
        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            // Skips the finalizer, since the cleanup has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is true, the handlers are detached so DeviceConnectionViewModel no longer
        /// calls into this object or its disposed views; the finalizer path passes false and only
        /// sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    DeviceConnectionViewModel.OnEcusFound -= ComponentsView_SetComponents;
                    DeviceConnectionViewModel.OnConnected -= StatsView_SetConnected;
                    DeviceConnectionViewModel.OnConnected -= ComponentsView_ClearComponents;
                    DeviceConnectionViewModel.OnConnected -= TraceView_SetConnected;
                    DeviceConnectionViewModel.OnSetVendor -= TraceView_SetVendor;

                    // Dispose of child components
                    StatsDataView?.Dispose();
                    WirelessSettingsViewModel?.Dispose();
                }

                _disposed = true;
            }
        }

        // Finalizer
        ~AdapterToolViewModel()
        {
            // Runs with disposing false, so no other managed objects are touched from the
            // finalizer thread.
            Dispose(false);
        }

        #endregion IDisposable

        #endregion Methods
    }
}
