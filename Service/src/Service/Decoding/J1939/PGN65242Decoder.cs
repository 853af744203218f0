using Service.Data;
using System.Diagnostics;

namespace Service.Decoding.J1939
{
    /// <summary>
    /// Decodes the software ID into a space-separated version string.
    /// </summary>
    class PGN65242Decoder : DecoderBase
    {
        /// <summary>
        /// The ECU Software ID PGN is a single frame non-ACK request PGN. It is always expected to contain only ASCII  
        /// characters. It is expected to identify one or more software parts for an ECU.  The format of the PGN data is a 
        /// series of software part identifiers each separated by a programmer defined delimiting character as specified in 
        /// the ECU's Installation Guide. The identified software parts generally represent a dataset or a self contained 
        /// software combination or component for the ECU. The length of each identifier and the number of software 
        /// part identifiers are ECU provider defined. Character position 0 through N-1 contains specific characters 
        /// identifying the software part as defined in the installation guide. A non-flashable ECU may respond with all 
        /// '*'.
        /// </summary>
        /// <returns></returns>
        private string DecodeData( J1939Message msg )
        {
            string result = string.Empty;
            // Skips data byte 0, which may be a count of fields. Any non-printable bytes are
            // dropped.
            int noBytes = msg.Message.Length - 1;
            for ( int j = 1; j <= noBytes; j++ )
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
                ECUUpdateType.SoftwareId
            )
            {
                SoftwareVersion = string.Empty
            };

            string rawContent = DecodeData( msg );
            Trace.WriteLine( $"Rx: PGN65242 from SA {msg.SourceAddress} Software Version = {rawContent}" );

            ecu.SoftwareVersion = string.Empty;
            // Fields end with '*', so the result has a trailing space, for example "A*B*" gives "A
            // B  ".
            string[] versions = rawContent.Split( '*' );
            for ( int i = 0; i < versions.Length; i++ )
            {
                // Join the versions with a space in between
                ecu.SoftwareVersion += versions[i] + " ";
            }

            ConnectionMgr.DataStoreMgr.AddOrUpdateECU( ecu );
        }
    }
}
