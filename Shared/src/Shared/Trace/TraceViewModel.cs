/*
 * Writes received data-link messages of the current RP1210 connection to a text file, one
 * tab-separated line each. The owner sets FileName, Connected and the header values through
 * SetAppName, SetVendor and SetProtocol, checks them with ValidateTraceFile, then calls
 * StartRecordingAsync. That method writes a cm header, subscribes OnMessageReceived and waits on a
 * TaskCompletionSource that StopRecording completes. _writerLock makes writing, stopping and
 * swapping the writer exclusive, so a message handled after a stop finds no writer and writes
 * nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Pelroria.RP1210.Communication;
using Service.Data;
using Service.Decoding.J1708;
using Service.Decoding.J1939;
using Service.Helpers;
using Service.Properties;

namespace Shared.Trace
{
    /// <summary>
    /// Records the messages of the open connection to a trace file, one line each, until stopped.
    /// Each line starts with its LogCodes kind: cm for the header, Rx for a received message.
    /// </summary>
    public class TraceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Guards _writer, _connection and _stopped, which the MessageReceived handler,
        /// StartRecordingAsync and StopRecording all touch.
        /// </summary>
        private readonly object _writerLock = new object();
        private string _fileName = string.Empty;
        private bool _recording;
        private string _appName = string.Empty;
        private Vendor? _vendor;
        private string? _protocol;
        private StreamWriter? _writer;
        private RP1210Connection? _connection;
        /// <summary>
        /// Its task is what StartRecordingAsync awaits; only StopRecording completes it.
        /// </summary>
        private TaskCompletionSource<bool>? _stopped;

        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                OnPropertyChanged();
            }
        }

        public bool Recording
        {
            get => _recording;
            private set
            {
                _recording = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set by the owner and read only by ValidateTraceFile; StartRecordingAsync checks
        /// ConnectionMgr.Connection instead.
        /// </summary>
        public bool Connected { get; set; }

        public void SetAppName(string appName)
        {
            _appName = appName;
        }

        public void SetVendor(Vendor vendor)
        {
            _vendor = vendor;
        }

        public void SetProtocol(string? protocol)
        {
            _protocol = protocol;
        }

        /// <summary>
        /// The error text, or empty when the file name is usable and a connection is open.
        /// </summary>
        public string ValidateTraceFile()
        {
            if (!FileHelper.IsFilePathValid(FileName))
            {
                return Resources.TraceFileInvalid;
            }

            // The file name is checked first, so a bad name is reported even when there is no
            // connection.
            return Connected ? string.Empty : Resources.TraceNotConnected;
        }

        /// <summary>
        /// Writes the messages of the open connection to FileName; completes when the recording
        /// is stopped.
        /// </summary>
        public async Task StartRecordingAsync()
        {
            // Already recording, or no RP1210 connection: returns a completed task and touches no
            // file.
            if (Recording || ConnectionMgr.Connection is not RP1210Connection connection)
            {
                return;
            }

            lock (_writerLock)
            {
                // false overwrites an existing file; an exception here is thrown before Recording
                // is set.
                _writer = new StreamWriter(FileName, false);
                _writer.WriteLine($"{LogCodes.cm}\t{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{_appName}\t{_vendor?.Name}\t{_protocol}");
                _connection = connection;
                _stopped = new TaskCompletionSource<bool>();
            }

            Recording = true;
            // Subscribed only after the writer exists, so the handler never runs before the header
            // is written.
            connection.MessageReceived += OnMessageReceived;
            // Returns only when StopRecording completes _stopped.
            await _stopped.Task;
        }

        /// <summary>
        /// Every step checks for null, and TrySetResult does not throw when called again, so
        /// calling this twice or before any start does nothing harmful.
        /// </summary>
        public void StopRecording()
        {
            lock (_writerLock)
            {
                if (_connection != null)
                {
                    // Unsubscribed inside the lock; a handler already waiting on the lock then
                    // finds _writer null.
                    _connection.MessageReceived -= OnMessageReceived;
                    _connection = null;
                }

                _writer?.Dispose();
                _writer = null;
                _stopped?.TrySetResult(true);
            }

            Recording = false;
        }

        private void OnMessageReceived(int messageCount, DataLinkMessage message)
        {
            // For example, a J1939 CANID of 0x18FEF100 gives "18FEF100" and a J1587 MID of 128
            // gives "80"; other message types leave the id empty.
            string id = message switch
            {
                J1939Message j1939 => j1939.CANID.ToString("X8"),
                J1587Message j1587 => j1587.MID.ToString("X2"),
                _ => string.Empty
            };
            // BitConverter gives "01-A2-FF", which becomes "01 A2 FF".
            string data = message.Message == null ? string.Empty : BitConverter.ToString(message.Message).Replace('-', ' ');

            lock (_writerLock)
            {
                _writer?.WriteLine($"{LogCodes.Rx}\t{message.SystemTimeMessageReceived:HH:mm:ss.fff}\t{id}\t{data}");
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
