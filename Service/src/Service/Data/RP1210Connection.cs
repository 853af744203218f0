using Pelroria.RP1210.Communication;
using Service.Decoding;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;

namespace Service.Data
{
    /// <summary>
    /// This class wraps the low-level functionality of RP1210 so that the Connection, Protocol,
    /// and higher-level classes are insulated from the low-level RP1210 details.
    /// </summary>
    public sealed class RP1210Connection : ConnectionBase, IReceive, IDisposable
    {
        /// <summary>
        /// Normal time to wait after a message is received that contains data we don't care about.
        /// </summary>
        private const int NO_DATA_RX_WAIT_NORMAL_MS = 300;

        /// <summary>
        /// Raised when the RP1210 API sees no data received for a configured amount of time.
        /// </summary>
        public event EventHandler<OnNoDataEventArgs> OnNoData;

        /// <summary>
        /// This is the MessageReceived event delegate/callback/event argument.
        /// </summary>
        /// <param name="messageCount"></param>
        /// <param name="dlMsg"></param>
        public delegate void MessageReceivedEventHandler(int messageCount, DataLinkMessage dlMsg);

        /// <summary>
        /// This is the MessageReceived event object/callback/event argument.
        /// </summary>
        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// The message/packet/frame rx count that is sent with the MessageReceived event.
        /// </summary>
        private int _messageCount;

        /// <summary>
        /// The Pelroria RP1210 API (used with all RP1210 devices on Windows).
        /// </summary>
        private RP1210Impl _rp1210;

        /// <summary>
        /// This is the RP1210 client ID handle.
        /// </summary>
        private short _clientId;

        /// <summary>
        /// True if echo is available.
        /// </summary>
        private bool _echoOn;

        /// <summary>
        /// This thread/task "continuously" polls the RP1210 API for messages.
        /// </summary>
        private Thread _readThread;

        /// <summary>
        /// RP1210 "Device Protocol" is the name (not including options) of the protocol ("J1939, "J1708, etc.").
        /// </summary>
        private string _deviceProtocol;

        /// <summary>
        /// The CAN channel to use when connecting.
        /// </summary>
        private string _canChannel;

        /// <summary>
        /// The CAN baudrate to use when connecting.
        /// </summary>
        private string _baudRate;

        /// <summary>
        /// Amount of time (in seconds) to wait between checks for no data from the vehicle.
        ///   This value is utilized by the HasData function.
        ///   Set to 0 to disable the event.
        /// </summary>
        private volatile int _noDataTimeout = 10;
        public string CanChannel
        {
            get { return _canChannel; }
        }
        /// <summary>
        /// Instance of the RP1210 API class being use by this connection.
        /// </summary>
        public RP1210Impl RP1210
        {
            get { return _rp1210; }
        }

        /// <summary>
        /// Speed of connection.
        /// </summary>
        public string ConnectionSpeed { get; set; }

        /// <summary>
        /// Signaled when it's time for the reader thread to shut down.
        /// </summary>
        private AutoResetEvent _readShutdown = new AutoResetEvent(false);

        /// <summary>
        /// Used when sync'ing access to _lastMsg.
        /// </summary>
        private object _lastMsgSync = new object();

        /// <summary>
        /// This is the last time a message was received.  This is set based on:
        ///    -Last message received by RP1210 API
        ///    -If source address in last message MATCHES that expected (check included in _decoder.IsMsgFromVehicle())
        ///    -Echo is NOT available or current message is NOT an echo.
        /// </summary>
        private DateTime _lastMsg = DateTime.MinValue;


        /// <summary>
        /// This method constructs an RP1210Connection object. The constructor performs the
        /// following steps:
        ///    -Saves off the passed-in arguments in this._device, this._vendor, and this._protocol.
        /// </summary>
        /// <param name="deviceProtocol">RP1210 "device protocol" is anything before the ':' in a connect string.  Examples: J1939, J1708, PLC, ISO157654</param>
        /// <param name="vendor">The RP1210 vendor for this connection.</param>
        /// <param name="device">The RP1210 device for this connection.</param>
        /// <param name="protocol">connection/run option:</param>
        public RP1210Connection(string deviceProtocol, string vendor, short device, string protocol)
            : base(protocol, vendor, device)
        {
            _deviceProtocol = deviceProtocol;
            ConnectionSpeed = "Unknown";
        }

        /// <summary>
        /// This method constructs an RP1210Connection object.  This constructor takes an extra optional parameter
        /// that can be used for CAN type devices.  Speed will be used instead of
        /// SupportedCANSpeeds and CanChannel will be used for multi-channel devices.
        /// </summary>
        /// <param name="deviceProtocol">RP1210 "device protocol" is anything before the ':' in a connect string.  Examples: J1939, J1708, PLC, ISO157654</param>
        /// <param name="baudRate">Specific CAN rate to use for CAN protocol(s)</param>
        /// <param name="canChannel">Specific CAN Channel to use for CAN protocol(s)</param>
        /// <param name="vendor">The RP1210 vendor for this connection.</param>
        /// <param name="device">The RP1210 device for this connection.</param>
        /// <param name="protocol">connection/run option.</param>
        public RP1210Connection(string deviceProtocol, string baudRate, string canChannel, string vendor, short device, string protocol)
            : base(protocol, vendor, device)
        {
            _deviceProtocol = deviceProtocol;
            _baudRate = baudRate;
            _canChannel = canChannel;
            ConnectionSpeed = "Unknown";
        }

        #region Dispose Pattern
        /// <summary>
        /// Dispose of useful resources in the class.
        /// </summary>
        /// <param name="bDisposeManagedObjectsAlso"></param>
        protected override void Dispose(bool bDisposeManagedObjectsAlso)
        {
            // The reader is stopped first, so it never uses the event or the driver after they
            // are released. Disconnect runs before Dispose so the driver client is released.
            if (bDisposeManagedObjectsAlso)
            {
                _readShutdown?.Set();
                _readThread?.Join();
                _readThread = null;
                _readShutdown?.Dispose();
                _readShutdown = null;

                if (_rp1210 != null)
                {
                    _rp1210.Disconnect();

                    _rp1210.Dispose();

                    _rp1210 = null;
                }
            }
            base.Dispose(bDisposeManagedObjectsAlso);
        }
        #endregion

        /// <summary>
        /// This method returns false if no data has been received from the vehicle in the timeoutMs.
        /// </summary>
        /// <param name="timeoutMs">
        /// NULL - uses the no-data timeout of this connection
        /// 0 - BYPASS the check/always returns readSuccess
        /// >0 - Check no-data-timeout.
        /// </param>
        /// <returns>
        /// true = data received from vehicle within timeoutSeconds - OR - no check performed.
        /// false = no data received.
        /// </returns>
        public override bool HasData(int? timeoutMs = null)
        {
            // A null argument falls back to the connection setting in seconds, so 10 becomes 10000
            // ms. An explicit 0 turns the check off.
            int noDataTimeout = timeoutMs ?? (_noDataTimeout * 1000);

            // This setting bypasses the check/always returns readSuccess
            if (noDataTimeout == 0)
            {
                return true;
            }

            lock (_lastMsgSync)
            {
                TimeSpan msSinceLastMsg = DateTime.Now.Subtract(_lastMsg);
                // Before StartReceive, _lastMsg is DateTime.MinValue, so this returns false.
                return (msSinceLastMsg.TotalMilliseconds <= noDataTimeout);
            }
        }

        /// <summary>
        /// Method that opens the RP1210 connection.  Open performs the following steps:
        /// 
        /// (1) Instantiates the RP1210 API for this._vendor.
        /// (2) Sets up a connectString from the device protocol, baudrate and CAN channel.
        /// (3) Calls the RP1210 Connect method to get its client ID (this._clientId).
        /// (4) Determines the connection speed and sets the filters.
        /// </summary>
        /// <returns>null for success, error details for failure.</returns>
        public override ConnectionErrorDetails Open()
        {
            CheckIfDisposed();
            try
            {
                // If the derived protocol class didn't call SetDecoder, then present a helpful error.
                if (_decoder == null)
                {
                    return new ConnectionErrorDetails(ConnectionErrorDetails.RootCause.DecoderNotSet);
                }

                // Echo is reset on every Open; only a successful TurnEchoOn sets it again.
                _echoOn = false;

                // Create a new RP1210 instance.
                _rp1210?.Dispose();
                RP1210Impl rp1210 = new RP1210Impl(_vendor);
                _rp1210 = rp1210;

                string filterString = string.Empty;
                // Not all device/protocols need a baudrate.  If we have no baudrate, don't add the ":speed" portion to the connect string
                if (!string.IsNullOrWhiteSpace(_baudRate))
                {
                    // Add CAN channel (if set).
                    if (!string.IsNullOrWhiteSpace(_canChannel))
                    {
                        // Gives connect strings such as "J1939:Baud=Auto,Channel=1" shapes from
                        // configured text: ":rate,channel", ":rate" only, or nothing at all.
                        filterString = String.Format(":{0},{1}", _baudRate, _canChannel); // Both CAN baudrate and CAN Channel
                    }
                    else
                    {
                        filterString = String.Format(":{0}", _baudRate); // CAN baudrate only
                    }
                }
                // Set the connect string.  _deviceProtocol is just the name of the protocol; e.g. "J1939", "J1708", "PLC", etc., not the protocol options.
                string connectString = _deviceProtocol + filterString;
                Trace.WriteLine("ConnectString = " + connectString);

                //RP1210.ClientID - 16 bit int.
                // After Connect, this is a handle used for all subsequent RP1210 APIs
                // <0x000 = RP1210 error
                // ==0x001 thru 0x07f = aka 0-127, these are valid ClientID's
                // >=0x080 = RP1210 error
                short ret = rp1210.Connect(_device, connectString);
                // Only 0 to 127 are accepted as client IDs. A negative value or 128 and up is an
                // error code from the driver.
                if ((ret < 0) || (ret >= 128))
                {
                    return new ConnectionErrorDetails(ret);
                }

                // Success!
                Trace.WriteLine(String.Format("Connect was successful!  ret = {0}", ret));
                _clientId = ret;

                if (_deviceProtocol == "J1939")
                {
                    // Set source to mine
                    ulong DeviceControl = 0;
                    // These fixed bits make up the address-protection command payload for the
                    // claim. Its byte layout is built just below.
                    DeviceControl |= 0x810000000000;

                    DeviceControl |= 0x05C00000;

                    if (!String.IsNullOrEmpty(CanChannel))
                    {
                        // Converts the channel's last character to a zero-based channel number, so
                        // "...2" gives 1. This assumes the channel text ends in a single digit.
                        DeviceControl |= (byte)(CanChannel[CanChannel.Length - 1] - '1');
                    }

                    // Byte 0 is the address to claim, bytes 1 to 8 hold DeviceControl with the
                    // least significant byte first, and byte 9 is 0.
                    byte[] claimMsg = new byte[10] { (byte)Helpers.SA.MINE, (byte)DeviceControl, (byte)(DeviceControl >> 8), (byte)(DeviceControl >> 16), (byte)(DeviceControl >> 24), (byte)(DeviceControl >> 32),
                                                       (byte)(DeviceControl >> 40), (byte)(DeviceControl >> 48), (byte)(DeviceControl >> 56), 0x00 };

                    Int16 claimRet = _rp1210.SendCommand(RP1210SendCommands.ProtectJ1939Address, ref claimMsg, (Int16)claimMsg.Length);
                    // Check for internal value to be set. This means we were unable to claim an address and potentially set the Internal address, not an error
                    if (claimRet == 1)
                    {
                        Helpers.SA.MINE = 0xFA;
                        Helpers.HD_CAN_SOURCE.MINE = 0xFA;
                        if (claimMsg != null)
                        {
                            claimMsg[0] = (byte)Helpers.SA.MINE;
                            claimRet = _rp1210.SendCommand(RP1210SendCommands.ProtectJ1939Address, ref claimMsg,
                                                       (Int16)claimMsg.Length);
                        }
                        // Check for an actual error
                        if (claimRet != (short)RP1210ErrorCodes.NoErrors)
                        {
                            return new ConnectionErrorDetails(ConnectionErrorDetails.RootCause.Unknown);
                        }
                    }
                }


                // Get the actual connection speed (if supported by the driver).
                string connSpeedStr = String.Empty;

                switch (_deviceProtocol)
                {
                    // Only CAN protocols support setting speed.	
                    case "J1939":

                        // Check to see if we configured for autodetect.
                        if ((_baudRate != null) && _baudRate.ToUpper(CultureInfo.InvariantCulture).Contains("AUTO"))
                        {
                            // Try to get the connection speed (if we connected with autodetect speed).
                            byte[] bytes = new byte[17];
                            ret = rp1210.SendCommand(RP1210SendCommands.GetProtocolConnectionSpeed, ref bytes, (short)bytes.Length);
                            if (ret == (short)RP1210ErrorCodes.NoErrors)
                            {
                                if (bytes != null) connSpeedStr = Encoding.ASCII.GetString(bytes);
                                // The driver returns the speed as NUL-padded ASCII, and the first
                                // non-empty piece is the speed text. An all-NUL reply is treated
                                // as "0", meaning not detected yet.
                                string[] speedParts = connSpeedStr.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                                if (speedParts.Length > 0)
                                {
                                    connSpeedStr = speedParts[0];
                                }
                                else
                                {
                                    connSpeedStr = "0";
                                }

                                Trace.WriteLine(String.Format("{0} ProtocolSpeed returned ret={1}, retSpeed={2}", ConnKey, ret, connSpeedStr));
                                // Try a few more times if it doesn't return an initial value
                                if (connSpeedStr == "0")
                                {
                                    // Autodetect may still be settling, so it retries up to 5 more
                                    // times, a second apart. A driver error, or still "0"
                                    // afterward, fails the Open.
                                    int retryCount = 0;
                                    do
                                    {
                                        Thread.Sleep(1000);
                                        bytes = new byte[17];
                                        ret = rp1210.SendCommand(RP1210SendCommands.GetProtocolConnectionSpeed, ref bytes, (short)bytes.Length);
                                        if (ret != (short)RP1210ErrorCodes.NoErrors)
                                        {
                                            break;
                                        }
                                        if (bytes != null) connSpeedStr = Encoding.ASCII.GetString(bytes);
                                        speedParts = connSpeedStr.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (speedParts.Length > 0)
                                        {
                                            connSpeedStr = speedParts[0];
                                        }
                                        else
                                        {
                                            connSpeedStr = "0";
                                        }

                                        Trace.WriteLine(String.Format("{0} Retry Attempt: ProtocolSpeed returned ret={1}, retSpeed={2}", ConnKey, ret, connSpeedStr));
                                        retryCount++;
                                    } while (connSpeedStr == "0" && retryCount < 5);
                                    if (connSpeedStr == "0")
                                        return new ConnectionErrorDetails(ConnectionErrorDetails.RootCause.Rp1210UnableToDetermineSpeed);
                                }
                            }
                            else
                            {
                                return new ConnectionErrorDetails(ConnectionErrorDetails.RootCause.Rp1210UnableToDetermineSpeed);
                            }
                        }
                        break; // CAN speed already set.
                    case "J1708":
                    case "PLC":
                        // 9600 is set by the protocol (no settings to negotiate).
                        connSpeedStr = "9600";
                        break;
                    default:
                        connSpeedStr = "Unknown";
                        break;
                }

                // Try to parse the speed as a number (we display this to the user in an RP1210-friendly way and as (KB*8).
                // If it doesn't parse to a number, then display the "raw" value.
                ConnectionSpeed = (Double.TryParse(connSpeedStr, out double nSpeed)) ? (nSpeed / 1000.0).ToString() : connSpeedStr;

                // Turn on message receive.
                byte[] emptyBytes = null;
                // Receive is switched on last, so no traffic gets queued before the address claim
                // and speed checks are done. The return value is not checked.
                rp1210.SendCommand(RP1210SendCommands.SetMessageReceive, ref emptyBytes, 0);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // Every exception becomes error details. Open never throws, and it returns null
                // only on success.
                return new ConnectionErrorDetails(ex);
            }

            return null;
        }

        /// <summary>
        /// Turn echo on.
        /// </summary>
        public void TurnEchoOn()
        {
            byte[] sendCommandMsg = { 1 };

            try
            {
                if (_rp1210 != null)
                {
                    short ret = _rp1210.SendCommand(RP1210SendCommands.EchoTransmittedMessages, ref sendCommandMsg, 1);
                    // Echo counts as on only when the driver accepts the command. ReadThread uses
                    // this flag to tell echoes apart from vehicle traffic.
                    _echoOn = (ret == (short)RP1210ErrorCodes.NoErrors);
                }
                else
                {
                    throw new InvalidOperationException("_rp1210 is null.");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Start receiving messages from the connection.
        /// </summary>
        public void StartReceive()
        {
            CheckIfDisposed();
            try
            {
                byte[] bytes = new byte[0];
                if (_rp1210 != null)
                {
                    // Filters are opened before the reader starts so that it sees every message.
                    // The result is only traced.
                    int ret = _rp1210.SendCommand(RP1210SendCommands.SetAllFilterStatesToPass, ref bytes, 0);
                    Trace.WriteLine("SetAllFilterStatesToPass() returned " + ret.ToString());
                }
                else
                {
                    throw new InvalidOperationException("_rp1210 is null.");
                }

                // Only one reader thread runs at a time; calling this again just reapplies the
                // filters.
                if (_readThread == null)
                {
                    lock (_lastMsgSync)
                    {
                        // The no-data clock starts now, so the timeout is measured from
                        // StartReceive rather than from MinValue, which would fire at once.
                        _lastMsg = DateTime.Now;
                    }

                    _readThread = new Thread(ReadThread);
                    _readThread.Name = String.Format("RP1210Connection.ReadThread protocol:{0} clientId:{1}", _connKey, _clientId);
                    _readThread.IsBackground = true;
                    _readThread.Start();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Stop reading messages from the vehicle bus.
        /// </summary>
        public void StopReceive()
        {
            CheckIfDisposed();
            try
            {
                // This signals the reader and waits for it to finish, so when it returns no more
                // MessageReceived events come from that thread.
                if (_readThread != null)
                {
                    if (_readShutdown != null) _readShutdown.Set();
                    _readThread.Join();
                    _readThread = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Send a message to the vehicle.
        /// </summary>
        /// <param name="msg">Packed message bytes (header and data).</param>
        public void Send(byte[] msg)
        {
            try
            {
                // Send the packed message object to the driver.
                StringBuilder sb = new StringBuilder();
                // Every send is traced as hex bytes, e.g. "len=3 01 02 0A". A null msg throws here
                // and is caught below.
                sb.AppendFormat("{0}.Send len={1}  ", this, msg.Length);
                foreach (byte b in msg)
                {
                    sb.AppendFormat("{0:X2} ", b);
                }
                Trace.WriteLine(sb.ToString());

                if (_rp1210 != null)
                {
                    // This send does not block. A non-zero result is only traced, and callers
                    // never see a failure.
                    short ret = _rp1210.SendMessage(msg, (short)msg.Length, TransmitNotifyStatus.NoNotify, BlockStatus.Off);
                    if (ret != 0)
                    {
                        Trace.WriteLine(string.Format("RP1210 adaptor returned send error: {0}", ret));
                    }
                }
                else
                {
                    throw new InvalidOperationException("_rp1210 is null.");
                }
            }
            catch (Exception ex)
            {
                // Catch everything...this is a "safety valve".
                Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Wait for the signal to read or shutdown.
        /// </summary>
        private void ReadThread()
        {
            // This polls with no delay while traffic arrives, waits 1 ms between empty reads, and
            // waits 300 ms once the no-data timeout has passed, so a quiet bus costs little CPU.
            // One buffer is reused for every read. Decode and the echo check at index 4 both read
            // it before the next ReadMessage overwrites it.
            byte[] recvBuffer = new byte[1800];
            int millisecondsTimeout = 0;

            // Loop continuously checking for data and/or the shutdown signal event.
            while (_readShutdown != null && !_readShutdown.WaitOne(millisecondsTimeout, false))
            {
                try
                {
                    short ret;

                    if (_rp1210 != null)
                    {
                        // Read a message from the driver.
                        ret = _rp1210.ReadMessage(ref recvBuffer, (short)recvBuffer.Length, BlockStatus.Off);
                    }
                    else
                    {
                        throw new InvalidOperationException("_rp1210 is null.");
                    }
                    // Did we get a message?
                    if (ret > 0)
                    {
                        // Got a message, turn up the heat until it's quiet out there again.
                        millisecondsTimeout = 0;

                        // Unpack the message.
                        DataLinkMessage dlMsg = Decode(recvBuffer, ret, _echoOn);
                        // The count and the event are raised on the reader thread, so subscribers
                        // must handle thread affinity themselves.
                        _messageCount++;
                        OnMessageReceived(this._messageCount, dlMsg);


                        // Evaluate and save the current time if this is a message received from the vehicle (and not our echo).
                        if ((!_echoOn || (recvBuffer[4] == 0x00)) && _decoder.IsMsgFromVehicle(dlMsg))
                        {
                            lock (_lastMsgSync)
                            {
                                _lastMsg = DateTime.Now;
                            }
                        }
                    }
                    else
                    {
                        // No message and no other error, increase the wait time so we don't burn CPU.
                        if (ret < 0)
                        {
                            Trace.WriteLine(string.Format("RP1210 adaptor returned read error: {0}", ret));
                        }

                        // Evaluate if it's been too long since a message was received (and send an event, if it has).
                        if (-1 * ret != (int)RP1210ErrorCodes.RxQueueFull && _noDataTimeout > 0)
                        {
                            // A full receive queue is not counted as silence. _lastMsg is read
                            // here without the lock; the thread is the only writer after
                            // StartReceive.
                            if (DateTime.Now.Subtract(_lastMsg).TotalSeconds > _noDataTimeout)
                            {
                                // Raise the "time to alert the user that a session is NoData invalidated" event.
                                InternalRaiseOnNoDataEvent();

                                // NO-DATA shutdown
                                // Don't waste CPU cycles listening for bytes that aren't there!
                                millisecondsTimeout = NO_DATA_RX_WAIT_NORMAL_MS;
                                // The event is raised again every 300 ms until data from the
                                // vehicle comes back.
                                continue;
                            }
                        }
                        millisecondsTimeout = 1;
                    }
                }
                catch (Exception ex)
                {
                    // Catch everything...this is a "safety valve".
                    Trace.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Event handler for message received from a connection.  This doesn't do
        /// anything except invoke the MessageReceived event.
        /// </summary>
        /// <param name="messageCount">Rx message/packet/frame count.</param>
        /// <param name="dlMsg">Data link message.</param>
        private void OnMessageReceived(int messageCount, DataLinkMessage dlMsg)
        {
            // Pass the event on to the subscribers.
            MessageReceived?.Invoke(messageCount, dlMsg);
        }

        /// <summary>
        /// Raise the OnNoData event
        /// </summary>
        private void InternalRaiseOnNoDataEvent()
        {
            // Copies the handler to a local first, so a subscriber removed between the check and
            // the call cannot cause a null invocation.
            EventHandler<OnNoDataEventArgs> onNoDataHandler = OnNoData;

            onNoDataHandler?.Invoke(this, new OnNoDataEventArgs(_connKey));
        }

        /// <summary>
        /// Set the decoder for the connection to the specified decoderMgr.
        /// </summary>
        /// <param name="decoder">Decoder manager to use.</param>
        protected override void SetDecoder(DecoderMgrBase decoder)
        {
            base.SetDecoder(decoder);
        }
    }
}
