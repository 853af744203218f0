/*
 * Builds the requests a heavy-duty decoder manager sends during roll call. Each RequestWithWait
 * holds raw bytes for the connection's Send and a delay in milliseconds. SendRequests sends them
 * in list order and then waits that long for the stop event after each one, returning early if the
 * event fires.
 */
using Service.Data;

using System.Diagnostics;

namespace Service.Decoding
{
    public class RequestWithWait
    {
        public readonly byte[] Msg;
        public readonly int Wait;

        public RequestWithWait( byte[] msg, int wait )
        {
            Msg = msg;
            Wait = wait;
        }
    }

    public class Requests_List
    {
        private List<RequestWithWait> _ecuRequests = new List<RequestWithWait>();

        public Requests_List( MessageType protocol )
        {
            try
            {
                // Without a stop signal, one pass of these four requests waits 500 + 250 + 500 +
                // 500 = 1750 ms. SendECURequests repeats the pass four times, about 7 s in all
                // plus the no-data checks.
                if ( protocol == MessageType.J1939_MESSAGE )
                {
                    _ecuRequests.AddRange(
                        new List<RequestWithWait>
                        {
                            // Component Identification (Make, Model, Serial Number)
                            new RequestWithWait(new byte[] {0x00, 0xEA, 0x00, 0x06, 0xF9, 0xFF, 0xEB, 0xFE, 0x00}, 500),

                            // Address Claim
                            new RequestWithWait(new byte[] {0x00, 0xEA, 0x00, 0x06, 0xF9, 0xFF, 0x00, 0xEE, 0x00}, 250),

                            // Software Identification
                            new RequestWithWait(new byte[] {0x00, 0xEA, 0x00, 0x06, 0xF9, 0xFF, 0xDA, 0xFE, 0x00}, 500),

                            // Vehicle Identification Number
                            new RequestWithWait(new byte[] {0x00, 0xEA, 0x00, 0x06, 0xF9, 0xFF, 0xEC, 0xFE, 0x00}, 500)
                        }
                    );
                }
                else if ( protocol == MessageType.J1939_MESSAGE_BOTTOM )
                {
                    // These three requests use a shorter byte layout. Any protocol other than
                    // these two leaves the list empty, so SendRequests sends nothing.
                    _ecuRequests.AddRange(
                        new List<RequestWithWait>
                        {
                            // Component Identification
                            new RequestWithWait(new byte[] {0x08, 0xAC, 0x00, 0xF3}, 500),

                            // Software Identification
                            new RequestWithWait(new byte[] {0x08, 0xAC, 0x00, 0xEA}, 500),

                            // Vehicle Identification Number
                            new RequestWithWait(new byte[] {0x08, 0xAC, 0x00, 0xED}, 500)
                        }
                    );
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine( ex );
            }
        }
        /// <summary>
        /// Returns the stored list itself and not a copy, so a change made through it affects every
        /// later roll call.
        /// </summary>
        public List<RequestWithWait> ECURequests { get { return _ecuRequests; } }
    }
}
