/*
 * Handles one J1939 connection's traffic. CreateMsg parses a raw adapter buffer into a
 * J1939Message, and IsMsgFromVehicle drops two source addresses. DecodeMessage hands every other
 * message to a StandardJ1939Decoder, which picks a decoder by PGN. Roll call sends the J1939
 * request list built in the constructor.
 */
using Service.Data;
using System.Diagnostics;

namespace Service.Decoding.J1939
{
    public class J1939DecoderMgr : DecoderMgrHeavyDuty
    {
        private StandardJ1939Decoder _decoderSAE;

        public J1939DecoderMgr( string connKey )
            : base( new Requests_List( MessageType.J1939_MESSAGE ), connKey )
        {
            _decoderSAE = new StandardJ1939Decoder();
        }


        public override DataLinkMessage CreateMsg( byte[] buff, int buffLength, bool echoOn )
        {
            DataLinkMessage msg = new J1939Message();
            // echoOn is passed to the parser as the echo byte 1 or 0, and trigger is always 0.
            msg.CreateRxMessage( DateTime.Now, buff, ( uint )buffLength, ( byte )( echoOn ? 1 : 0 ), 0 );
            return msg;
        }

        public override bool IsMsgFromVehicle( DataLinkMessage omsg )
        {
            if ( omsg is not J1939Message msg )
            {
                return false;
            }

            // 0xF9 is the default of SA.MINE. Senders at 0xF9 or 0xFA are dropped, and so is any
            // message that is not a J1939Message.
            return ( msg.SourceAddress != 0xF9 && msg.SourceAddress != 0xFA );
        }

        public override void DecodeMessage( DataLinkMessage omsg )
        {
            J1939Message msg = omsg as J1939Message;
            if ( msg is not J1939Message )
            {
                return;
            }

            try
            {
                // A sender at 0xFF (SA.INVALID) is ignored. Exceptions from the PGN decoders are
                // logged and not rethrown.
                if ( msg.SourceAddress == Helpers.SA.INVALID )
                {
                    return;
                }

                _decoderSAE.DecodeMessage( ConnKey, msg );
            }
            catch ( Exception ex )
            {
                Trace.WriteLine( ex );
            }
        }
        protected override void DoRollCall( RP1210Connection conn )
        {
            base.DoRollCall( conn );
        }
    }
}
