using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using Pelroria.RP1210.Communication;
using Service.Helpers;
using Service.Properties;
using Shared.Trace;
using SharedUI.Helpers;

namespace SharedUI.Views
{
/// <summary>
/// Interaction logic for TraceView.xaml
/// </summary>
public partial class TraceView : UserControl
{
    private readonly DispatcherTimer _dispatcherTimer;
    private int _elapsedSeconds;
    public TraceViewModel TraceViewModel { get; set; }
    private bool _disposed;

    /// <summary>
    /// Construct a view for trace functionality.
    /// </summary>
    public TraceView()
    {
        InitializeComponent();
        TraceViewModel = new TraceViewModel();
        DataContext = TraceViewModel;
        _dispatcherTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
    }

    /// <summary>
    /// Handles the trace record button.  Validates the input and file name,
    /// and then begins tracing the bus.
    /// </summary>
    /// <param name="sender">Object generating the event</param>
    /// <param name="e">Event arguments</param>
    private async void RecordButton_Click(object sender, RoutedEventArgs e)
    {
        // An empty or null result means the form is valid; any other text is shown as the error.
        var validateFormErrors = TraceViewModel.ValidateTraceFile();
        if (string.IsNullOrEmpty(validateFormErrors))
        {
            // stop recording
            if (TraceViewModel.Recording)
            {
                // The same button stops an active recording, and the elapsed-time display stops
                // with it.
                CleanupTimer();
                TraceViewModel.StopRecording();
            }
                
            // start trace recording
            else
            {
                // Recording starts only if the file is new or the user agrees to overwrite it;
                // answering No leaves everything unchanged.
                bool canStart;

                // make sure we don't overwrite the file
                if (File.Exists(TraceViewModel.FileName))
                    canStart = MessageBox.Show(string.Format(Service.Properties.Resources.FileAlreadyExistsDialog,
                        TraceViewModel.FileName), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question)
                        == MessageBoxResult.Yes;
                else
                    canStart = true;

                if (canStart)
                {
                    // in case we need to create the directory, just go ahead and try to do that first.
                    try
                    {
                        // if we can't create the file, report an error
                        var traceFile = !string.IsNullOrEmpty(Path.GetExtension(TraceViewModel.FileName))
                            ? TraceViewModel.FileName
                            : TraceViewModel.FileName = TraceViewModel.FileName + ".log";
                        // traceFile always has an extension here. A name without one, such as
                        // "trace", became "trace.log" and was written back to FileName, which the
                        // bound text box shows.
                        FileHelper.CreateFileDirectory(traceFile);
                    }
                    catch
                    {
                        // Any failure while preparing the folder is reported as the
                        // cannot-open-or-create-trace-file error, naming the file.
                        MessageBox.Show(
                            ErrorCodeToUserString.FromRP1210SystemExceptionError(RP1210CommunicationSystemException.SystemErrors.CannotOpenOrCreateTraceFile, TraceViewModel.FileName), string.Empty,
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        // Returning here leaves the timer stopped and recording not started.
                        return;
                    }

                    // The timer starts before the await, so 00:00:00 appears at once and the count
                    // covers the whole recording.
                    StartupTimer();
                    await TraceViewModel.StartRecordingAsync();
                }
            }
        }
        else
            MessageBox.Show(validateFormErrors, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// Gets called when the BrowseButton is clicked.  Opens the file browser.
    /// </summary>
    /// <param name="sender">Object generating the event</param>
    /// <param name="e">Event arguments</param>
    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        FileBrowserHelper.OpenFileBrowser(TraceLogFileTextBox);
    }

    /// <summary>
    /// Called when this control gains/loses visibility.  Stops recording when the control is hidden.
    /// </summary>
    /// <param name="sender">Object generating the event</param>
    /// <param name="e">Event arguments</param>
    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (!IsVisible && TraceViewModel.Recording)
        {
            // Hiding the control ends an active recording and its timer.
            TraceViewModel.StopRecording(); 
            CleanupTimer();
        }
    }

    /// <summary>
    /// Sets the timer value.
    /// </summary>
    private void SetTimerValue()
    {
        // Convert total seconds to TimeSpan and format it as HH:mm:ss
        var timeSpan = TimeSpan.FromSeconds(_elapsedSeconds);
        // Days are not shown: 90061 seconds (1 day, 1 h, 1 min, 1 s) displays as 01:01:01.
        TimerDisplay.Text = timeSpan.ToString(@"hh\:mm\:ss");
    }

    /// <summary>
    /// Method on timer tick event.  Increments the timer.
    /// </summary>
    /// <param name="sender">Object generating the event</param>
    /// <param name="e">Event arguments</param>
    private void DispatcherTimer_Tick(object? sender, EventArgs e)
    {
        // Counts ticks of the one-second interval, so the display shows whole seconds since
        // StartupTimer.
        _elapsedSeconds++;
        SetTimerValue();
    }

    /// <summary>
    /// Method to start the timer.
    /// </summary>
    private void StartupTimer()
    {
        // Each start resets the count and shows 00:00:00 before the first tick.
        _elapsedSeconds = 0;
        SetTimerValue();
        // Paired with the removal in CleanupTimer, so after a stop and restart only one handler is
        // attached.
        _dispatcherTimer.Tick += DispatcherTimer_Tick;
        _dispatcherTimer.Start();
    }

    /// <summary>
    /// Removes the timer event handler.
    /// </summary>
    private void CleanupTimer()
    {
        _dispatcherTimer.Tick -= DispatcherTimer_Tick;
        _dispatcherTimer.Stop();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The timer is stopped only on explicit Dispose; the finalizer path does not touch
                // it.
                CleanupTimer();
            }

            _disposed = true;
        }
    }

    ~TraceView()
    {
        Dispose(false);
    }
}
}
