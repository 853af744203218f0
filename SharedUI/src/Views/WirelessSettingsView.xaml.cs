/*
 * A WPF control that binds to a new WirelessSettingsViewModel it creates and, while visible,
 * searches for adapters every two seconds through a DispatcherTimer. Visibility changes attach or
 * detach the Tick handler and start or stop the timer, and the configure and Bluetooth pairing
 * actions pause the timer while they run. The view model is disposed when the dispatcher shuts
 * down, and disposing the view stops the timer and drops its shutdown subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Shared;
using Button = System.Windows.Controls.Button;

namespace SharedUI.Views
{
    /// <summary>
    /// Interaction logic for WirelessSettingsView.xaml
    /// </summary>
    public partial class WirelessSettingsView : UserControl, IDisposable
    {
        // Now see: https://social.msdn.microsoft.com/Forums/en-US/375eefdd-f962-4ebf-9f70-6db5b2ceef13/disposable-uielements?forum=wpf
        private bool _disposed;
        /// <summary>
        /// One timer serves the control's whole life; Startup and Cleanup add and remove its Tick
        /// handler rather than creating new timers.
        /// </summary>
        private DispatcherTimer _dispatcherTimer = new DispatcherTimer();

        public WirelessSettingsViewModel WirelessSettingsViewModel { get; set; }

        public WirelessSettingsView()
        {
            InitializeComponent();

            WirelessSettingsViewModel = new WirelessSettingsViewModel();
            // XAML bindings in this view resolve against this view model.
            DataContext = WirelessSettingsViewModel;

            // Wait 2 seconds before searching for RP1210 adapters
            _dispatcherTimer.Interval = TimeSpan.FromSeconds(2);

            // Dispose viewmodel when owning dispatcher terminates
            Dispatcher.ShutdownStarted += OnDispatcherShutDownStarted;
        }

        /// <summary>
        /// After the view model is set to null here, FindAdaptersAsync skips any later ticks
        /// instead of calling into a disposed object.
        /// </summary>
        private void OnDispatcherShutDownStarted(object sender, EventArgs e)
        {
            WirelessSettingsViewModel?.Dispose();
            WirelessSettingsViewModel = null;
        }

        /// <summary>
        /// Showing the control starts polling and hiding it stops polling, so no adapter search
        /// runs while it is hidden.
        /// </summary>
        private void WirelessSettingsView_IsVisibleChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                Startup();
            }
            else
            {
                Cleanup();
            }
        }

        private void btnSelect_Adapter_Click(object sender, RoutedEventArgs e)
        {
            WirelessSettingsViewModel.SelectAdapter((AdapterModel)AvailableAdapters.SelectedItem);
        }

        private async void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            var wirelessConfiguration = new WirelessConfiguration(WirelessSettingsViewModel.VendorID);

            // do not refresh adapters during this operation
            _dispatcherTimer.Stop();

            // Prevent concurrent usage
            btnConfigure.IsEnabled = btnPairBluetooth.IsEnabled = false;

            // The timer stays stopped and both buttons stay disabled until the dialog's task
            // completes.
            await wirelessConfiguration.Show(WirelessSettingsViewModel.RP1210);

            // Let them try again if failed
            btnConfigure.IsEnabled = btnPairBluetooth.IsEnabled = true;

            _dispatcherTimer.Start();
        }

        private void btnPairBluetooth_Click(object sender, RoutedEventArgs e)
        {
            _dispatcherTimer.Stop();

            var pairBluetooth = new PairBluetooth(WirelessSettingsViewModel.VendorID);

            // This Show call is not awaited, so the timer restarts as soon as it returns.
            pairBluetooth.Show(WirelessSettingsViewModel.RP1210, isContinuationFromSaveConfiguration: false);

            _dispatcherTimer.Start();
        }

        private void AvailableAdapters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WirelessSettingsViewModel.SetHighlightedAdapterInfo();
        }

        /// <summary>
        /// Each timer tick starts a search; the null check covers ticks that arrive after
        /// dispatcher shutdown cleared the view model.
        /// </summary>
        private async void FindAdaptersAsync(object sender, EventArgs e)
        {
            if (WirelessSettingsViewModel != null)
            {
                await WirelessSettingsViewModel.FindAdaptersAsync();
            }
        }

        private void Startup()
        {
            _dispatcherTimer.Tick += FindAdaptersAsync;
            _dispatcherTimer.Start();
        }

        private void Cleanup()
        {
            // This pairs with the subscription made in Startup.
            _dispatcherTimer.Tick -= FindAdaptersAsync;
            _dispatcherTimer.Stop();
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls do nothing. Cleanup and the unsubscribe run only
        /// on the explicit Dispose path, since they touch other managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Cleanup();

                    // Unsubscribe
                    Dispatcher.ShutdownStarted -= OnDispatcherShutDownStarted;
                }

                _disposed = true;
            }
        }

        ~WirelessSettingsView()
        {
            // The finalizer passes false, so it only sets the flag.
            Dispose(false);
        }
        #endregion
    }
}
