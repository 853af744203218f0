using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using Service.Decoding;
using Service.Helpers;
using Service.RP1210Communication;

namespace Service.Data
{
    /// <summary>
    /// Class to contain the details of an error in connecting i.e. the 
    /// reason for a failed connection. There is a helpful constructor
    /// for RP1210 connection errors and another that takes an exception.
    /// 
    /// Finally, if all else fails, we default to the the 'Unknown' reason.
    /// </summary>
    public class ConnectionErrorDetails
    {
        public enum RootCause
        {
            Unknown,
            ExceptionCaught,
            DecoderNotSet,
            ConnectionAlreadyExists,
            ProtocolNotSupported,
            InvalidOperation,
            Rp1210ErrorCode,
            Rp1210UnableToDetermineSpeed
        }

        public readonly RootCause Reason;
        public readonly Exception InnerException;
        public readonly short? Rp1210ErrorNo;

        /// <summary>
        /// Capture an error with a known reason.
        /// </summary>
        /// <param name="reason"></param>
        public ConnectionErrorDetails(RootCause reason)
        {
            Reason = reason;

            InnerException = null;
            Rp1210ErrorNo = null;
        }

        /// <summary>
        /// Capture an RP1210 Error by Number
        /// </summary>
        /// <param name="errorNo"></param>
        internal ConnectionErrorDetails(short errorNo)
        {
            Reason = RootCause.Rp1210ErrorCode;

            InnerException = null;
            Rp1210ErrorNo = errorNo;
        }


        /// <summary>
        /// Create an error from an unexpected exception.
        /// </summary>
        /// <param name="ex"></param>
        internal ConnectionErrorDetails(Exception ex)
        {
            Reason = RootCause.ExceptionCaught;
            InnerException = ex;

            Rp1210ErrorNo = null;
        }
    }

    /// <summary>
    /// Holds the single active connection for the process; opening fails while one already exists.
    /// </summary>
    public static class ConnectionMgr
    {
        /// <summary>
        /// The decoder is the top level class of the Service that formats (decodes) the messages.
        /// </summary>
        private static DecoderMgrBase _decoder;

        /// <summary>
        /// An instantiation of the data store manager
        /// that acts as the high level service to existing concrete implementations
        /// </summary>
        private static IDataStoreMgr _dataStoreMgr;

        /// <summary>
        /// static reference to a connection
        /// doing double-duty as this is possibly a Playback as well
        /// </summary>
        public static ConnectionBase Connection = null;
        private static ConnectionErrorDetails _lastError;

        /// <summary>
        /// This is initialized once and lives throughout the lifetime of the application.
        /// </summary>
        /// <param name="dataStoreMgr"></param>
        /// <param name="decoder"></param>
        public static void Initialize (IDataStoreMgr dataStoreMgr, DecoderMgrBase decoder)
        {
            _decoder = decoder;
            _dataStoreMgr = dataStoreMgr;
        }

        /// <summary>
        /// The empty default handler lets the event be raised without a null check.
        /// </summary>
        public static event EventHandler<OnNoDataEventArgs> OnNoData = delegate { }; // fwiw: default to event wireup to provide delegate to avoid null reference checking.
        private static DateTime _lastOnNoData = DateTime.MinValue;
        private static object _lastOnNoDataSync = new object ();
        private static long _noDataEventRaised = 0;

        public static long OnNoDataRaised {
            get {
                return Interlocked.Read (ref _noDataEventRaised);
            }
        }

        public static bool HasData ()
        {
            if (Connection != null) {
                if (Connection.HasData ())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Set while closing so late no-data callbacks raise nothing and Connected reports false.
        /// </summary>
        private static volatile bool _amClosing = false; // OnNoData may be raised (late) after we started disconnect...

        /// <summary>
        /// Rate limited wrap-up of "raise event if conn.HasData() == false"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void conn_OnNoData(object sender, OnNoDataEventArgs e)
        {
            lock (_lastOnNoDataSync) {
                // No-data events are raised at most once every 10 seconds.
                if (DateTime.Now.Subtract (_lastOnNoData).TotalSeconds < 10)
                    return;
            }

            var conn = sender as ConnectionBase;
            if (conn == null)
                return;

            var connection = Connection;
            if (connection != null) {
                if ((!connection.HasData ()) && (OnNoData != null && !_amClosing)) {
                    lock (_lastOnNoDataSync) {
                        _lastOnNoData = DateTime.Now;
                    }
                    Interlocked.Increment (ref _noDataEventRaised);
                    System.Diagnostics.Trace.WriteLine ("ConnectionMgr.conn_OnNoData" + " Raise ConnectionMgr.OnNoData Event!");

                    OnNoData (sender, e);
                }
            }

        }

        /// <summary>
        /// Close the active connection (if there is one)
        /// </summary>
        public static void CloseConnection ()
        {
            System.Diagnostics.Trace.WriteLine ("ConnectionMgr.CloseAllConnections" + " BEGIN");

            // Set first so background callbacks and the roll call task stop acting on the closing
            // connection.
            _amClosing = true;
            try {
                // Signal disconnect to all workers
                IReceive iReceive = Connection as IReceive;
                if (iReceive != null)
                    iReceive.StopReceive ();

                // Wait for all workers to terminate
                Connection.Decoder.Disconnected ();

            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine (e);
            }

            // don't leave before _readInitialDataTask is done
            // -- we can't get RP1210's Read() call to cancel,
            // so we'll have to let the Task run to conclusion.
            _readInitialDataTask?.Wait ();
            _readInitialDataTask = null;

            // Dispose of all conenctions
            try {
                // Disposes the connection twice; the second call is ignored by the dispose guard.
                // A null Connection throws here and is logged.
                CloseConnection (Connection);
                if (Connection != null) {

                    Connection.Dispose (); // event handler uninstallation also / destructor includes v-calls
                }
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine (e);
            }

            try {
                _decoder.PostDisconnectCleanup ();
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine (e);
            }

            // Cleared last so a new connection can be opened.
            Connection = null;

            System.Diagnostics.Trace.WriteLine ("ConnectionMgr.CloseAllConnections" + " END");
        }


        /// <summary>
        /// Close the active connection (if there is one)
        /// </summary>
        private static void CloseConnection (ConnectionBase conn)
        {
            System.Diagnostics.Trace.WriteLine ("Begin CloseConnection: " + conn.ConnKey);
            conn.Dispose ();
            System.Diagnostics.Trace.WriteLine ("End CloseConnection: " + conn.ConnKey);
        }

        /// <summary>
        /// Try to open a proper connection for this service/application.
        /// </summary>
        /// <param name="info">A grouping of the three connections (J1939, J1708 and ONDEMAND)</param>
        /// <returns>null = OK, otherwise a non null error description</returns>
        public static ConnectionErrorDetails OpenConnection (ConnectInfo info)
        {
            try {
                Trace.WriteLine ("ConnectionMgr.OpenValidConnections");

                // default failure reason
                _lastError = null;

                // Physical Connection
                MakeHeavyDutyConnections (info); // create just the one we need (for heavy duty apps)

            } catch (Exception ex) {
                Trace.WriteLine (ex);
                _lastError = new ConnectionErrorDetails (ex);
            }

            // Connected needs an open connection that is not closing; an error recorded during
            // opening is still returned below.
            if (!Connected) {
                if (_lastError == null)
                    return new ConnectionErrorDetails (ConnectionErrorDetails.RootCause.Unknown);

                return _lastError;
            } else {
                if (_lastError != null)
                    return _lastError;

                // success, unless receiving cannot start
                _lastError = PostConnectionOperations ();
                if (_lastError != null)
                    CloseConnection ();
                return _lastError;
            }
        }

        /// <summary>
        /// Determine if we have a valid connection attached (heavy duty and playback cases, of course)
        /// </summary>
        public static bool Connected {
            get {
                bool fHasValidConnections = false;

                try {
                    if (!_amClosing && Connection != null) // no or forlorn connection
                        fHasValidConnections = true;
                } catch (Exception ex) {
                    Trace.Write (ex);
                }

                return fHasValidConnections;
            }
        }

        /// <summary>
        /// The active connections for the HD app
        /// Driven by BusLogService we only need bring up one connection depending on the threads
        /// </summary>
        /// <param name="info"></param>
        private static void MakeHeavyDutyConnections (ConnectInfo info)
        {
            // Opens only the device that matches the decoder's ConnKey; an unknown key falls back
            // to the PLC device.
            switch (_decoder.ConnKey) {
            case "J1939":
                if ((info.J1939_Chan1 != null) && (info.HasJ1939_Chan1 == true)) {
                    TryOpenConnection (info.J1939_Chan1);
                    return;
                }
                break;
            case "J1939_Chan2":
                if ((info.J1939_Chan2 != null) && (info.HasJ1939_Chan2 == true)) {
                    TryOpenConnection (info.J1939_Chan2);
                    return;
                }
                break;
            case "J1939_Chan3":
                if ((info.J1939_Chan3 != null) && (info.HasJ1939_Chan3 == true)) {
                    TryOpenConnection (info.J1939_Chan3);
                    return;
                }
                break;
            case "J1708":
                if ((info.J1708 != null) && (info.HasJ1708 == true)) {
                    TryOpenConnection (info.J1708);
                    return;
                }
                break;
            default:
                if ((info.PLC != null) && (info.HasPlc == true)) {
                    TryOpenConnection (info.PLC);
                    return;
                }
                break;
            }
        }

        /// <summary>
        /// Try to connect with this .Net Service & RP1210Adapter
        /// pair.  This is defined in the registry by the middleware
        /// manufacturers providing the defined RP1210A DLL to the
        /// application.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private static bool TryOpenConnection (DeviceInfo device)
        {
            ConnectionErrorDetails error = OpenConnection (device);

            if (error != null) {
                Trace.WriteLine (string.Format ("Connection Failed for: {0} -> {1}", _decoder.ConnKey, error));
                _lastError = error;

                // A failure's result is recorded in _lastError, and the return value is not used
                // by the caller.
                if (error.Reason == ConnectionErrorDetails.RootCause.Rp1210ErrorCode)
                    return false;
            }

            return true; // succeeded
        }

        /// <summary>
        /// Open a connection on the 'device' for the ConnKey (e.g. J1939, J1708, Plc)
        /// </summary>
        private static ConnectionErrorDetails OpenConnection (DeviceInfo device)
        {
            try {
                if (Connection != null) {
                    return new ConnectionErrorDetails (ConnectionErrorDetails.RootCause.ConnectionAlreadyExists);
                }


                Trace.WriteLine (string.Format ("OpenConnection({0}, {1}, {2})", _decoder.ConnKey, device.Vendor, device.DeviceId));

                _amClosing = false; // start

                RP1210Connection conn;

                // The constructor with baud rate and channel is used unless a CAN channel is given
                // without a baud rate.
                if (!string.IsNullOrWhiteSpace (device.BaudRate) || string.IsNullOrWhiteSpace (device.CanChannel)) {
                    conn = new RP1210Connection (device.Protocol, device.BaudRate,
                        device.CanChannel, device.Vendor, device.DeviceId, _decoder.ConnKey);
                } else {
                    conn = new RP1210Connection (device.Protocol, device.Vendor, device.DeviceId, _decoder.ConnKey);
                }
                conn.Decoder = _decoder;

                // Connection Validation Phase
                ConnectionErrorDetails error = conn.Open ();
                if (error != null) {
                    // A connection that fails to open is disposed and never published in
                    // Connection.
                    conn.Dispose ();
                    return error;
                }

                // The no-data handler is attached only after a successful open.
                conn.OnNoData += conn_OnNoData;
                Connection = conn; // valid connection
                return null;
            } catch (Exception ex) {
                return new ConnectionErrorDetails (ex);
            }
        }

        private static ConnectionErrorDetails PostConnectionOperations ()
        {
            // set up receiving the message (the packet subscribers will stay around for a while)
            RP1210Connection conn = Connection as RP1210Connection;
            ConnectionErrorDetails error = conn != null ? StartupSingleConnection (conn) : null;
            if (error != null)
                return error;

            
            Trace.WriteLine ("ConnectionMgr : PostConnectionOperations - Connections Created");
            // Roll call runs on its own task because it can block for 20 seconds or more;
            // CloseConnection waits for it.
            _readInitialDataTask = new Task (() => {
                ReadInitialDataTask ();
            });
            _readInitialDataTask.Start ();
            Trace.WriteLine ("ConnectionMgr : PostConnectionOperations - Read Inital Data task Created");
            return null;
        }



        /// <summary>
        /// Roll call with interlocked boolean response TRUE/FALSE and STOP at the first message from the ECM/Engine1
        /// STOP the roll call loop if the program is trying to CLOSE (NOTE: does not close physical connections so
        /// it returns true regardless 'any response' -- could make this work better in the future...)
        /// 
        /// NOTE:  This function will not terminate for 20+ seconds in the event there is
        /// no active ECM or it has some state where it does not respond.
        /// </summary>
        public static void ReadInitialDataTask ()
        {
            try {
                // bail if we are closing
                if (_amClosing == true)
                    return; // true beats "false+has data on a closing connection"

                // start roll call which is asynch (task is waiting for response)
                Trace.WriteLine ("ConnectionMgr : StartupAllConnections - Waiting for roll call");

                if (Connection != null) {
                    Trace.WriteLine (string.Format ("ConnectionMgr : RunRollCall starting {0}", Connection.ConnKey));
                    Connection.Decoder.RunRollCall ();
                    Trace.WriteLine (string.Format ("ConnectionMgr : RunRollCall finished {0}", Connection.ConnKey));
                }
            } catch (Exception ex) {
                Trace.WriteLine ("Problem in StartupAllConnections = " + ex);
            }
        }

        /// <summary>
        /// Start the ball rolling... open and start a receive thread
        /// to process the initial roll-call messages.
        /// </summary>
        /// 
        private static ConnectionErrorDetails StartupSingleConnection (RP1210Connection conn)
        {
            try {
                Trace.WriteLine (string.Format ("ConnectionMgr.OpenConnection( {0} ) -> Start ReadThread", conn.ConnKey));

                // Receiving starts before the roll call task, so its replies are not missed.
                conn.StartReceive (); // will be stopped upon disconnect / unusual device condition (such as BAD REQUEST (16) causing client-server decommit).
            } catch (Exception ex) {
                return new ConnectionErrorDetails (ex);
            }

            return null;
        }

        public static IDataStoreMgr DataStoreMgr {
            get { return _dataStoreMgr; }
        }


        private static Task _readInitialDataTask = null;
    }
}
