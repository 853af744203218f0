using Service.Data;
using System.Diagnostics;

namespace Service.Decoding.J1939
{
    /// <summary>
    /// Splits component identification into make, model and serial number, in that order.
    /// </summary>
    class PGN65259Decoder : DecoderBase
    {
        /// <summary>
        ///  The ECU Make Model and Serial Number PGN is a single frame non-ACK request PGN. It is always expected to contain 
        ///  only ASCII characters. The format of the PGN data is a Make field, followed by a delmiting character, followed 
        ///  by a Model field, followed by a delimiting character, followed by a Serial Number field, followed by a delimiting 
        ///  character. The serial number located in this PGN is ECU specific and is defined by the ECU provider. In the 
        ///  event that the ECU is replaced, the serial number is expected to be unique on both the old and new ECU. It is 
        ///  possible that multiple ECUs on a component may have this PGN (different ECU providers) and all of these serial  
        ///  numbers will be checked.
        /// </summary>
        /// <returns></returns>
        private string DecodeData( J1939Message msg )
        {
            string result = string.Empty;
            byte noBytes = ( byte )msg.Message.Length;
            for ( int j = 0; j < noBytes; j++ )
            {
                byte ascii = msg.Message[j];
                if ( ascii > 0x1F && ascii < 0x7F )
                {
                    result += Convert.ToChar( ascii );
                }
            }
            return result;
        }

        public override void DecodeMessage( DataLinkMessage omsg, IMessageObject msgObj )
        {
            J1939Message msg = omsg as J1939Message;
            if ( msg is not J1939Message )
            {
                return;
            }

            ECU ecu = new(
                msg.SourceAddress,
                MessageType.J1939_MESSAGE,
                ECUUpdateType.MakeModelSerialNo
            );

            string rawContent = DecodeData( msg );
            Trace.WriteLine( $"Rx: PGN65259 from SA {msg.SourceAddress} Make*Model*SerialNum* = {rawContent}" );

            // Missing fields are left unset. The make is stored in upper case.
            string[] portions = rawContent.Split( '*' );
            if ( portions.Length >= 1 )
            {
                ecu.Make = portions[0].ToUpper();
            }
            if ( portions.Length >= 2 )
            {
                ecu.Model = portions[1];
            }
            if ( portions.Length >= 3 )
            {
                ecu.SerialNumber = portions[2];
            }

            ConnectionMgr.DataStoreMgr.AddOrUpdateECU( ecu );
        }
    }
}
