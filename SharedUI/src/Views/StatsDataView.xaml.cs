using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Shared.Stats;

namespace SharedUI.Views
{
/// <summary>
/// Interaction logic for StatsDataView.xaml
/// </summary>
public partial class StatsDataView : UserControl, IDisposable
{
    /// <summary>
    /// Tick runs on the UI thread, so the handler can update bound data directly.
    /// </summary>
    private readonly DispatcherTimer _dispatcherTimer = new();
    public StatsDataTableViewModel StatsDataViewModel { get; set; }
    private bool _disposed;

    /// <summary>
    /// Initializes the view and sets the data context.
    /// </summary>
    public StatsDataView()
    {
        InitializeComponent();
        StatsDataViewModel = new StatsDataTableViewModel();
        DataContext = StatsDataViewModel;
        // The timer is only configured here; it does not run until Startup is called.
        _dispatcherTimer.Interval = TimeSpan.FromSeconds(2);
    }

    /// <summary>
    /// Handles the IsVisibleChanged event.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">The event data.</param>
    private void Stats_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (!IsVisible)
        {
            // Hiding the grid stops refreshing, and showing it again does not restart it, so
            // Startup must be called again.
            Cleanup();
        }
    }

    /// <summary>
    /// Handles the Tick event of the dispatcher timer.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">The event data.</param>
    private async void DispatcherTimer_Tick(object? sender, EventArgs e)
    {
        // The timer keeps running during this await, so a tick can fire before the previous update
        // has finished.
        await StatsDataViewModel.UpdateStats();
    }

    /// <summary>
    /// Starts the dispatcher timer and subscribes to its Tick event.
    /// </summary>
    public void Startup()
    {
        _dispatcherTimer.Tick += DispatcherTimer_Tick;
        _dispatcherTimer.Start();
    }

    /// <summary>
    /// Cleans up resources used by the timer.
    /// </summary>
    public void Cleanup()
    {
        // Removing a handler that is not attached does nothing, so Cleanup can run after hiding
        // and again from Dispose.
        _dispatcherTimer.Tick -= DispatcherTimer_Tick;
        _dispatcherTimer.Stop();
    }

    /// <summary>
    ///Dispose
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Protected method to dispose of resources.
    /// </summary>
    /// <param name="disposing">If true, dispose all managed resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The timer is stopped only on explicit Dispose; the finalizer leaves it alone.
                Cleanup();
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~StatsDataView()
    {
        Dispose(false);
    }
}
}
