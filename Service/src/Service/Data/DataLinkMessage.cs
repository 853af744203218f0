using System;

namespace Service.Data
{
    /// <summary>
    /// Base class for DataLinkMessages.  DataLinkMessage classes represent the data being sent to and received from a datalink connection.
    /// Each datalink driver "Decode" function creates a DataLinkMessage object with each message received and passes 
    /// it to the decoding logic.  The "Send" function converts a DataLinkMessage into
    /// a packed byte array (the vehicle has no idea about the .NET object) and sends it to the driver to be sent
    /// to the vehicle.  
    /// </summary>
    public abstract class DataLinkMessage
    {
        /// <summary>
        /// Size (in bytes) of the message timestamp.
        /// </summary>
        protected const uint TIMESTAMP_SIZE = 4;

        /// <summary>
        /// Protocol of this message.
        /// </summary>
        private MessageType _type;

        /// <summary>
        /// Date & Time when this message was received (maintained on local machine).
        /// </summary>
        private DateTime _sysTimeMsgRecvd;

        /// <summary>
        /// Timestamp from remote device.
        /// </summary>
        private uint _timeStamp;

        /// <summary>
        /// byte echoed by local device rather than being received from remote device (and includes the transmit flag).
        /// </summary>
        private byte _echo;

        /// <summary>
        /// Bytes in this._echo
        /// </summary>
        private byte _echoSize;

        /// <summary>
        /// The (payload) message.
        /// </summary>
        private byte[] _message;

        /// <summary>
        /// Constructor for an empty (new) DataLinkMessage.
        /// </summary>
        /// <param name="msgType">DataLinkMessage protocol.</param>
        protected DataLinkMessage(MessageType msgType)
        {
            _type = msgType;
            // A new message is stamped with local time at construction; CreateRxMessage gets its
            // own sysTime for received data.
            _sysTimeMsgRecvd = DateTime.Now;
            _timeStamp = 0;
            _echo = 0;
            _echoSize = 0;
            // Message stays null until a payload is set, so MessageSize throws until then.
            _message = null;
        }

        /// <summary>
        /// Copy constructor for DataLinkMessage
        /// </summary>
        /// <param name="msg">DataLinkMessage to copy from.</param>
        protected DataLinkMessage(DataLinkMessage msg)
        {
            _type = msg._type;
            _sysTimeMsgRecvd = msg._sysTimeMsgRecvd;
            _timeStamp = msg._timeStamp;
            _echo = msg._echo;
            _echoSize = msg._echoSize;

            // Make a copy of the message.
            if (msg.Message == null)
            {
                _message = null;
            }
            else
            {
                // Makes a deep copy of the payload so the two messages never share one array; a
                // null payload stays null.
                _message = new byte[msg.MessageSize];
                msg.Message.CopyTo(_message, 0);
            }
        }

        /// <summary>
        /// Bytes in the echo.
        /// </summary>
        protected byte EchoSize
        {
            get { return _echoSize; }
        }

        /// <summary>
        /// Date & Time when this message was received (maintained on local machine).
        /// </summary>
        public DateTime SystemTimeMessageReceived
        {
            get { return _sysTimeMsgRecvd; }
            set { _sysTimeMsgRecvd = value; }
        }

        /// <summary>
        /// byte array representing the message/payload received (or to be sent)
        /// </summary>
        public byte[] Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Size (in bytes) of this._message.
        /// </summary>
        public int MessageSize
        {
            // Throws NullReferenceException when no payload has been set.
            get { return _message.Length; }
        }


        /// <summary>
        /// Pack the msgEcho byte retrieved with the buffer retrieved from the driver.
        /// </summary>
        /// <param name="buffer">message data retrieved from the driver.</param>
        protected void packEcho(byte[] buffer)
        {
            // If we have an echo, tack it on at the beginning
            if (_echoSize > 0)
            {
                // The echo byte sits right after the 4-byte timestamp, at index 4; nothing is
                // written when there is no echo, so that slot keeps whatever the buffer already
                // held.
                buffer[TIMESTAMP_SIZE] = _echo;
            }
        }

        /// <summary>
        /// Pack the message timestamp with the buffer retrieved from the driver.
        /// </summary>
        /// <param name="buffer">message data retrieved from the driver.</param>
        protected void packTimeStamp(byte[] buffer)
        {
            // Big-endian layout: timestamp 0x01020304 is written as bytes 01 02 03 04 in
            // buffer[0..3], the reverse of retrieveTimeStamp.
            buffer[0] = (byte)((_timeStamp & 0xff000000) >> 24);
            buffer[1] = (byte)((_timeStamp & 0x00ff0000) >> 16);
            buffer[2] = (byte)((_timeStamp & 0x0000ff00) >> 8);
            buffer[3] = (byte)(_timeStamp & 0x000000ff);
        }

        /// <summary>
        /// Extract the echoed byte and tx flag from the buffer retrieved from the driver.
        /// </summary>
        /// <param name="echo">0x00 - no echo/TxFlag, otherwise message Echo/TxFlag.</param>
        /// <param name="buffer">message data retrieved from the driver.</param>
        protected void retrieveEcho(byte echo, byte[] buffer)
        {
            // Any non-zero flag means the driver put an echo byte at buffer[4]; with no echo the
            // size goes back to 0 so packEcho leaves the buffer alone.
            if (echo > 0)
            {
                _echo = buffer[TIMESTAMP_SIZE];
                _echoSize = 1;
            }
            else
            {
                _echo = 0;
                _echoSize = 0;
            }
        }

        /// <summary>
        /// Extract the 4 byte timestamp from the passed buffer and store it.
        /// </summary>
        /// <param name="buffer">message data retrieved from the driver.</param>
        protected void retrieveTimeStamp(byte[] buffer)
        {
            // Reads the 4-byte timestamp as big-endian; bytes 00 00 01 2C give 300.
            _timeStamp = buffer[3];
            _timeStamp |= (uint)buffer[2] << 8;
            _timeStamp |= (uint)buffer[1] << 16;
            _timeStamp |= (uint)buffer[0] << 24;
        }

        #region Abstract Methods
        /// <summary>
        /// Take the passed sysTime, buffer, size, and extract the required bytes from the buffer to be used in constructing this class.
        /// </summary>
        /// <param name="sysTime">System time when the data was received.</param>
        /// <param name="buffer">Buffer containing the data received.</param>
        /// <param name="size">Size of the message received into the buffer.</param>
        /// <param name="echo">Client echo flag.</param>
        /// <param name="trigger">Start of message or end of message flag and message complete flag.</param>
        public abstract void CreateRxMessage(DateTime sysTime, byte[] buffer, uint size, byte echo, byte trigger);
        #endregion

    }
}
