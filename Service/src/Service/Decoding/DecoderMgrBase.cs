using System.Threading;
using Service.Data;
using System.Diagnostics;

namespace Service.Decoding
{
    /// <summary>
    /// Base class for each connection's decoder manager. It filters incoming messages and runs the
    /// roll call.
    /// </summary>
    public abstract class DecoderMgrBase
    {
        /*
         * *****DO NOT INSTANTIATE OR USE*****  
         * Must have 100% mutually exclusive access when calling methods through multiple threads
         * The only way to ensure this is to create a singleton object; furthermore, this object may used
         * across multiple threads!  I.E. it must be thread-safe.  Decoding of the same 
         * PGN from different 11 bit message sources will attempt to use the same singleton object!
         */

        private string _connKey = string.Empty;
        /// <summary>
        /// Signalled by Disconnected to end roll call waits early, and reset by
        /// PostDisconnectCleanup so the next connection can wait again.
        /// </summary>
        private ManualResetEvent _stopEvent = new ManualResetEvent( false );

        public abstract DataLinkMessage CreateMsg( byte[] buff, int size, bool echoOn );
        public abstract bool IsMsgFromVehicle( DataLinkMessage msg );
        public abstract void DecodeMessage( DataLinkMessage omsg );
        protected abstract void DoRollCall( RP1210Connection conn );

        internal void RunRollCall()
        {
            DoRollCall( MyConnection );
        }

        protected bool WaitForStopReadInitialData( int timeoutMs )
        {
            // Returns true if a disconnect was signalled within the timeout, and false once the
            // full wait has passed.
            return _stopEvent.WaitOne( timeoutMs, true );
        }

        public string ConnKey
        {
            get { return _connKey; }
        }

        protected DecoderMgrBase( string connKey )
        {
            _connKey = connKey;
        }

        /// <summary>
        /// Empty messages are dropped, and so are messages that IsMsgFromVehicle rejects.
        /// Exceptions are traced and never thrown to the receive caller.
        /// </summary>
        public void Decode( DataLinkMessage msg, byte[] buff, int bufLength, bool echoOn )
        {
            try
            {
                if ( msg is null )
                {
                    Trace.WriteLine( "Null or Zero data length message" );
                    return;
                }
                if ( msg.MessageSize == 0 )
                {
                    Trace.WriteLine( "Zero data length message" );
                    return;
                }

                if ( IsMsgFromVehicle( msg ) )
                {
                    HandoffMessageForDecoding( msg );
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine( ex );
            }
        }
        protected void HandoffMessageForDecoding( DataLinkMessage msg )
        {
            DecodeMessage( msg );
        }

        protected RP1210Connection MyConnection
        {
            get { return ConnectionMgr.Connection as RP1210Connection; }
        }

        public virtual void Disconnected()
        {
            _stopEvent.Set();
        }

        /// <summary>
        /// Must run after Disconnected and before the next roll call, or every wait would return at
        /// once.
        /// </summary>
        public void PostDisconnectCleanup()
        {
            _stopEvent.Reset();
        }
    }
}
