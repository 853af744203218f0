using Service.Data;

namespace Service.Decoding.J1939
{
    /// <summary>
    /// A received J1939 frame parsed from an RP1210 buffer, with the CAN ID rebuilt.
    /// </summary>
    public class J1939Message : DataLinkMessage
    {
        // CAN-ID bits 28-26: Priority
        // CAN-ID bits 25-24: Reserved (always 0)
        // Extended data page bit: Normally = 0 (media is CAN-bus so can not adjust this bit This is always 0)
        // Data page bit: Normally = 0 but allows access to PGNs not defined in J1939 (Always 0)
        // CAN-ID bits 23-16: PDU Format = second byte
        // CAN-ID bits 15-8: PDU Specific = third byte
        // CAN-ID bit 7-0: Source address = fourth byte

        private enum J1939_00_MsgFormat
        {
            J1939_00_Pgn_Shift = 8,
            J1939_00_Pgn_Mask = 0x3FFFF << J1939_00_Pgn_Shift,
            J1939_00_Pri_Shift = 26,
            J1939_00_Pri_Mask = 0x7 << J1939_00_Pri_Shift,
            J1939_00_PS_MaskPgn = 0xFF,
            J1939_00_SA_Shift = 0,
            J1939_00_SA_Mask = 0xFF << J1939_00_SA_Shift
        }

        private const uint _j1939_21_Pgn_MinimumPDU2 = 0xF000;

        public uint PGN
        {
            get
            {
                return _pgn;
            }
        }

        public byte SourceAddress
        {
            get
            {
                return _srcAddr;
            }
        }

        public uint CANID
        {
            get
            {
                return _canID;
            }
        }

        private uint _pgn;
        private byte _priority;
        private byte _srcAddr;
        private byte _destAddr;
        private uint _canID;

        public J1939Message()
            : base( MessageType.J1939_MESSAGE )
        {
            _pgn = 0;
            _priority = 0;
            _srcAddr = 0;
            _destAddr = 0;
        }

        public override void CreateRxMessage( DateTime sysTime, byte[] buffer, uint size, byte echo, byte trigger )
        {
            retrieveTimeStamp( buffer );
            retrieveEcho( echo, buffer );

            // If Echo is on, then TimeStamp+Echo is 6 bytes: 4 bytes timestamp, first byte of echom, last byte of echo
            // The below is the same with echo on or off since the position of the next byte is different
            uint index = TIMESTAMP_SIZE + EchoSize;
            _pgn = buffer[index++];
            _pgn |= ( ( uint )buffer[index++] << 8 );
            _pgn |= ( ( uint )buffer[index++] << 16 );
            _priority = buffer[index++];
            _srcAddr = buffer[index++];
            _destAddr = buffer[index++];
            _canID = J1939_Id( _priority, _pgn, _destAddr, _srcAddr );

            // Copy the message contents
            Message = new byte[size - index];
            for ( int i = 0; i < ( size - index ); i++ )
            {
                Message[i] = buffer[index + i];
            }
            SystemTimeMessageReceived = sysTime;
        }

        private uint J1939_Id( byte prio, uint pgn, byte da, byte sa )
        {
            // Note passed in pgn is right justified so we can shift it << 8 to cover the Da/PDU2/PDU1 and Sa in the byte Pgn.
            if ( pgn < _j1939_21_Pgn_MinimumPDU2 )
            {
                // PDU1 include da as face value:
                //  0x00EF1000 PDU1 -> General Service Tool Message
                //  0x00EA1000 PDU1 -> Request An ECU's Address Claim
                pgn &= 0xFFFFFF00;       // Zero out the destination address
                pgn |= da;               // Insert the destination address
            }
            return ( uint )(
                      ( ( prio << ( int )J1939_00_MsgFormat.J1939_00_Pri_Shift) & ( int )J1939_00_MsgFormat.J1939_00_Pri_Mask )         // 0x1C000000 Shift priority into bits 28-26
                      | ( pgn << ( int )J1939_00_MsgFormat.J1939_00_Pgn_Shift & ( int )J1939_00_MsgFormat.J1939_00_Pgn_Mask)          // Pgn, for pdu1 the 8 bit DA is inserted, for pdu2 pass thru PS
                      | ( ( sa << ( int )J1939_00_MsgFormat.J1939_00_SA_Shift) & ( int )J1939_00_MsgFormat.J1939_00_SA_Mask)      // J1939 source address of ECU
            );
        }
    }
}
