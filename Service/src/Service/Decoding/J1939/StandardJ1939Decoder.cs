using System.Diagnostics;
using System.Text;
using Service.Data;

namespace Service.Decoding.J1939
{
    /// <summary>
    /// Sends the four identification PGNs to their decoders. All other PGNs are ignored.
    /// </summary>
    internal class StandardJ1939Decoder
    {
        private Dictionary<int, IMessageObject> _messages;
        // Custom decoders are stateless, can be used across
        // decoder managers.  Just stash 'em here and
        // reuse as they are encountered
        private Dictionary<int, DecoderBase> _customDecoders = new Dictionary<int, DecoderBase>();

        public StandardJ1939Decoder()
        {
            _messages = new Dictionary<int, IMessageObject>
            {
                { 0xFEEB, new Messages_Object( "65259", "Custom") }, // MAKE MODEL SERIAL NUMBER
                { 0xFEDA, new Messages_Object( "65242", "Custom") }, // SOFTWARE ID
                { 0xEE00, new Messages_Object( "60928", "AddressClaim") }, // ADDRESS CLAIM
                { 0xFEEC, new Messages_Object( "65260", "Custom" ) } // VIN
            };
        }

        public void DecodeMessage( string connKey, J1939Message j1939msg )
        {
            if ( j1939msg is not J1939Message )
            {
                return;
            }

            try
            {
                IMessageObject msgObj;
                if ( _messages.TryGetValue( ( int )j1939msg.PGN, out msgObj ) )
                {
                    // Prefer to reuse a decoder across a connection, can't reuse across connections
                    DecoderBase decoder = FindOrConstructDecoder( connKey, msgObj, j1939msg );
                    if ( decoder != null )
                    {
                        decoder.DecodeMessage( j1939msg, msgObj );
                    }
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine( ex );
            }
        }

        private DecoderBase FindOrConstructDecoder( string connKey, IMessageObject msgObj, J1939Message j1939msg )
        {
            DecoderBase decoder = null;
            // If the decoder object for this message object exists - meaning we encountered a message and decoder earlier - reuse it
            if ( !_customDecoders.TryGetValue( msgObj.PID_PGN, out decoder ) )
            {
                // Decoder object doesn't exist yet
                switch ( msgObj.PID_PGN )
                {
                    case 0xFEDA:
                        decoder = new PGN65242Decoder();
                        break;
                    case 0xFEEB:
                        decoder = new PGN65259Decoder();
                        break;
                    case 0xEE00:
                        decoder = new AddressClaimDecoder();
                        break;
                    case 0xFEEC:
                        decoder = new PGN65260Decoder();
                        break;
                }

                if ( decoder != null )
                {
                    _customDecoders.Add( msgObj.PID_PGN, decoder );
                }
            }

            return decoder;
        }
    }
}
