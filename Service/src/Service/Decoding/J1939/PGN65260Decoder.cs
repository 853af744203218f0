using Service.Data;
using System.Diagnostics;

namespace Service.Decoding.J1939
{
    /// <summary>
    /// Decodes the VIN, reading up to the first NUL.
    /// </summary>
    class PGN65260Decoder : DecoderBase
    {
        readonly char[] RESERVED_CHARS = { 'I', 'O', 'Q' };

        /// <summary>
        /// VIN: 17-character standardized vehicle identification number.  
        /// May contain upper case characters: A-Z, a-z, 0-9
        ///     Exceptions: The characters: 
        ///     I, O, and Q are not used to avoid confusion with the numerals 1 and 0.
        ///     
        /// May use NA if underlying protocol provides different mechanism for same data 
        /// </summary>
        /// <returns></returns>
        private string DecodeVIN( J1939Message msg )
        {
            string result = string.Empty;

            for ( int j = 0; j < msg.Message.Length; j++ )
            {
                char ascii = (char)msg.Message[j];
                if(ascii == '\0' )
                {
                    // End of string
                    break;
                }

                if ( (ascii >= 'A' && ascii <= 'Z') || (ascii >= 'a' && ascii <= 'z') || char.IsDigit( ascii ) )
                {
                    ascii = char.ToUpperInvariant( ascii );
                    if(RESERVED_CHARS.Contains(ascii) )
                    {
                        if ( ascii == 'I' )
                        {
                            ascii = '1';
                        }
                        else if ( ascii == 'O' || ascii == 'Q' )
                        {
                            ascii = '0';
                        }
                    }

                    result += ascii;
                }
            }

            return result.ToUpperInvariant();
        }

        public override void DecodeMessage( DataLinkMessage omsg, IMessageObject msgObj )
        {
            Trace.WriteLine( "PGN65260Decoder.DecodeMessage BEGIN" );

            J1939Message msg = omsg as J1939Message;
            if ( msg is not J1939Message )
            {
                return;
            }

            string rawContent = DecodeVIN( msg );
            VehicleMakeHelper vehicleMakeHelper = new VehicleMakeHelper();

            ECU ecu = new(
                msg.SourceAddress,
                MessageType.J1939_MESSAGE,
                ECUUpdateType.VIN
           );
            ecu.VIN = rawContent;
            // The make is worked out from the cleaned VIN, and an empty VIN is passed on
            // unchanged.
            ecu.VehicleMake = vehicleMakeHelper.GetVehicleMake( rawContent );

            ConnectionMgr.DataStoreMgr.AddOrUpdateECU( ecu );

            Trace.WriteLine( "PGN65260Decoder.DecodeMessage END" );
        }
    }
}
