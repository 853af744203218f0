using Service.Data;
using System.Diagnostics;

namespace Service.Decoding
{
    /// <summary>
    /// Adds roll call: it sends the identification requests in the list and stops on disconnect or
    /// when no data arrives.
    /// </summary>
    public abstract class DecoderMgrHeavyDuty : DecoderMgrBase
    {
        /*
         * *****DO NOT INSTANTIATE OR USE*****  
         * Must have 100% mutually exclusive access when calling methods through multiple threads
         * The only way to ensure this is to create a singleton object; furthermore, this object may used
         * across multiple threads!  I.E. it must be thread-safe.  Decoding of the same 
         * PGN from different 11 bit message sources will attempt to use the same singleton object!
         */

        private const int GET_INFO_NO_DATA_TIMEOUT_MS = 750; // 750ms

        protected Requests_List _requests;

        public DecoderMgrHeavyDuty( Requests_List requests, string connKey )
            : base( connKey )
        {
            _requests = requests;
        }

        /// <summary>
        /// Before each request it checks that the link is still connected and that data arrives
        /// within noDataTimeoutMs. After each send it waits msg.Wait ms, and a disconnect signal
        /// ends the whole loop.
        /// </summary>
        protected void SendRequests( RP1210Connection conn, List<RequestWithWait> msgs, int noDataTimeoutMs = 0 )
        {
            try
            {
                foreach ( RequestWithWait msg in msgs )
                {
                    // Were we already supposed to be done with this ASAP?
                    if ( !ConnectionMgr.Connected )
                    {
                        break;
                    }

                    // Are we being given the hint that we probably are not connected yet?
                    if ( !conn.HasData( noDataTimeoutMs ) )
                    {
                        Trace.WriteLine( $"Exiting SendRequests_{ConnKey} - no data timeout" );
                        break;
                    }

                    // Roll Call
                    conn.Send( msg.Msg );

                    // Give LinIO a chance to react after every request
                    if ( WaitForStopReadInitialData( msg.Wait ) )
                    {
                        Trace.WriteLine(
                            $"Exiting SendRequests_{ConnKey} - stopEvent signaled; we are disconnecting!" );
                        return;
                    }
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine( ex );
            }
        }

        private void SendECURequests( RP1210Connection conn )
        {
            if ( conn is null )
            {
                throw new InvalidOperationException( "RP1210 connection is null." );
            }

            Trace.WriteLine( $"DecoderMgrHeavyDuty_{ConnKey}.SendECURequests starting." );

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Some adapters run into a race condition when responding to roll call polls.
            // Poll a few times (always) rather than wait 
            // 750 ms after first response until GET_INFO_NO_DATA_TIMEOUT_MS expires.
            for ( int i = 0; i < 4; ++i )
            {
                SendRequests( conn, _requests.ECURequests, GET_INFO_NO_DATA_TIMEOUT_MS );
                if ( !ConnectionMgr.Connected ) // Exit prior time limit - like signal flag changed while waiting for synchronous send ;-)
                {
                    break;
                }
            }

            stopwatch.Stop();

            // Seconds holds only the seconds part of the time, so a run of 65 s shows as 5.
            Trace.WriteLine( $"DecoderMgrHeavyDuty_{ConnKey}.SendECURequests took {stopwatch.Elapsed.Seconds} seconds." );
        }

        protected override void DoRollCall( RP1210Connection conn )
        {
            SendECURequests( conn );
        }
    }
}
