/*
 * Code-behind for a WPF view that connects to a device through its view model and, while
 * connected, refreshes the ECU list about every three seconds. Combo box selections are passed
 * straight to the view model. A successful connect starts a one-shot timer that re-arms itself on
 * each tick. A failed connect, a visibility change of the connect grid while connected, or
 * disposal stops and discards that timer. All timer access goes through one lock, because ticks
 * arrive on a thread-pool thread while the other calls come from the UI thread.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Shared.Connection;

namespace SharedUI.Views
{
    /// <summary>
    /// Interaction logic for DeviceConnectionView.xaml
    /// </summary>
    public partial class DeviceConnectionView : UserControl, IDisposable
    {
        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private bool _disposed = false;

        public DeviceConnectionViewModel DeviceConnectionViewModel { get; set; }

        /// <summary>
        /// Startup replaces this on each successful connect, and Cleanup sets it to null. A null
        /// value tells a late tick to do nothing.
        /// </summary>
        private System.Timers.Timer _refreshTimer = new System.Timers.Timer(3000);
        /// <summary>
        /// Guards _refreshTimer between the timer's pool thread and the UI-thread handlers.
        /// </summary>
        private readonly object _timerLock = new object();

        public DeviceConnectionView()
        {
            DeviceConnectionViewModel = new DeviceConnectionViewModel();
            DataContext = DeviceConnectionViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// The button is disabled during the await so clicks cannot start overlapping connects. The
        /// resulting connection state decides whether the timer starts or stops, and any error text
        /// is shown after that.
        /// </summary>
        private async void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            btnConnect.IsEnabled = false;
            var connectionError = await DeviceConnectionViewModel.HandleConnectAsync();
            btnConnect.IsEnabled = true;

            if (DeviceConnectionViewModel.IsConnected)
            {
                Startup();
            }
            else
            {
                Cleanup();
            }

            if (!string.IsNullOrEmpty(connectionError))
            {
                MessageBox.Show(connectionError, Service.Properties.Resources.ErrorConnecting, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cmbVendor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbVendor.SelectedItem != null)
            {
                DeviceConnectionViewModel.SetSelectedVendor((VendorModel)cmbVendor.SelectedItem);
            }
        }

        private void cmbProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbProtocol.SelectedItem != null)
            {
                DeviceConnectionViewModel.SetSelectedProtocol((ProtocolModel)cmbProtocol.SelectedItem);
            }
        }

        private void cmbConnectionDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbConnectionDevice.SelectedItem != null)
            {
                DeviceConnectionViewModel.SetSelectedDevice((DeviceModel)cmbConnectionDevice.SelectedItem);
            }
        }

        /// <summary>
        /// Acts on any visibility change but only while connected, dropping the connection and the
        /// refresh timer.
        /// </summary>
        private async void gridConnect_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If we are connected, let's disconnect when the view is not shown, and stop the
            // refresh until the next connect
            if (DeviceConnectionViewModel.IsConnected)
            {
                await DeviceConnectionViewModel.DisconnectAsync();
                Cleanup();
            }
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            lock (_timerLock)
            {
                // Cleanup may have run between this tick firing and the lock being taken.
                if (_refreshTimer == null)
                {
                    return;
                }

                // AutoReset is off, so the timer is re-armed here before the update. A slow update
                // makes the next tick wait on the lock rather than overlap it.
                _refreshTimer.Start();

                DeviceConnectionViewModel.UpdateECUList();
            }
        }

        private void Startup()
        {
            lock (_timerLock)
            {
                _refreshTimer = new System.Timers.Timer(3000);
                // One-shot: each tick re-arms it in OnTimedEvent, so a stopped timer stays
                // stopped.
                _refreshTimer.AutoReset = false;

                _refreshTimer.Elapsed += OnTimedEvent;
                _refreshTimer.Start();
            }
        }

        private void Cleanup()
        {
            lock (_timerLock)
            {
                if (_refreshTimer != null)
                {
                    // Stopping, unsubscribing and nulling under the lock means a tick already
                    // waiting sees null and returns.
                    _refreshTimer.Stop();
                    _refreshTimer.Elapsed -= OnTimedEvent;
                    _refreshTimer.Dispose();
                    _refreshTimer = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The timer is released only on an explicit Dispose. The finalizer passes false and leaves
        /// managed objects alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Cleanup();
                }
                _disposed = true;
            }
        }

        ~DeviceConnectionView()
        {
            Dispose(false);
        }
    }
}
