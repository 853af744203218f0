using Service.Data;

namespace Service.Decoding.J1708
{
    /// <summary>
    /// A J1587 frame from J1708: MID, then a PID that may not be present.
    /// </summary>
    public class J1587Message : DataLinkMessage
    {
        private byte _MID;
        private byte _PID;
        public byte MID
        {
            get { return _MID; }
            set { _MID = value; }
        }
        public byte PID
        {
            get { return _PID; }
            set { _PID = value; }
        }
        public bool IsExtensionPID
        {
            get
            {
                if ( PID != 0xFF )
                    return false;

                return true;
            }
        }
        public uint? PID2SpecValue
        {
            get
            {
                if ( Message is null )
                {
                    return null;
                }
                // The extension PID code is the second data byte plus 256, for example 0x05 gives
                // 261. It throws if there is only one byte.
                return ( uint )Message[1] + 256;
            }
        }
        public J1587Message()
            : base( MessageType.J1587_MESSAGE )
        {
            _MID = 0;
            _PID = 0;
        }
        public J1587Message( J1587Message msg )
            : base( msg )
        {
            _MID = msg._MID;
            _PID = msg._PID;
        }

        public override void CreateRxMessage( DateTime sysTime, byte[] buffer, uint size, byte echo, byte trigger )
        {
            retrieveTimeStamp( buffer );
            retrieveEcho( echo, buffer );

            // If Echo is on, then TimeStamp+Echo is 6 bytes: 4 bytes timestamp, first byte of echom, last byte of echo
            // The below is the same with echo on or off since the position of the next byte is different
            uint index = TIMESTAMP_SIZE + EchoSize;
            _MID = buffer[index++];
            _PID = buffer[index]; // May or may not be the PID

            // Copy the message contents
            Message = new byte[size - index];
            for ( int i = 0; i < ( size - index ); i++ )
            {
                Message[i] = buffer[index + i];
            }
            SystemTimeMessageReceived = sysTime;
        }
    }
}
