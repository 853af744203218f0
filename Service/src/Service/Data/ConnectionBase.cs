using System;
using System.Threading;
using Service.Helpers;
using Service.RP1210Communication;

namespace Service.Data
{
	public class OnNoDataEventArgs : EventArgs
	{
		public readonly string ConnKey;
		public OnNoDataEventArgs(string connKey) {
			ConnKey = connKey;
		}
	}
	/// <summary>
	/// Abstract base for classes deriving from ConnectionBase (such as RP1210Connection or PlaybackConnection).
	/// This API is modelled after .NET framework's Stream class (most notably) in so far it deals with
	/// asynchronous Receive() whereas Stream.BeginRead() - EndRead() has been replaced by a single Event,
	/// but ConnectionBase's Open() does its work asynchronously like RP1210Adapter.ClientConnect(), so
	/// *REAL* time-outs are impossible.
	/// </summary>
	public abstract class ConnectionBase : IDisposable
	{
        protected Service.Decoding.DecoderMgrBase _decoder = null;


        protected string _connKey;

		protected string _vendor;
		protected short _device;

		protected ConnectionBase(String connKey, string vendor, short device)
		{
            _connKey = connKey;

			_vendor = vendor;
			_device = device;
		}

        /// Indicates whether there's data in .NET socket, which
        /// belongs to the RP1210 Client.
        /// The first timeoutMs milliseconds it will wait (indefinitely) for read.
        /// All messages are X ms long, so we we are waiting for Y-X ms of "timeout" ...
        /// Given a value of 0 will just check without wait.
		public abstract bool HasData (Int32? timeoutMs = null);

		/// <summary>
		/// Non-blocking open,
		/// NOTE: This will employ an asynchronous operation means that the subsequently
		/// invoked HasData() will return "immediately" (and singal only disconnection,
		/// whereas RP1210Connection in fact uses triple delay -- 30-60-10 seconds!)
		/// </summary>
		public abstract ConnectionErrorDetails Open();

        #region ####### IDisposable #######
        /// <summary>
        /// Any non-zero value works as the flag, since Dispose only tests the old value against 0.
        /// </summary>
        private const int DisposedFlag = 1; // any int != 0
        private int _isDisposed;

        public void Dispose()
        {
            // Only the call that sees 0 runs Dispose(true); later calls do nothing.
            int wasDisposed = Interlocked.CompareExchange(ref _isDisposed, DisposedFlag, 0);
            if (wasDisposed == 0) {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose (bool bDisposeManagedObjectsAlso)
        {
        }

        protected void CheckIfDisposed()
        {
            // The barrier makes this read see the latest flag set by another thread's Dispose.
            Thread.MemoryBarrier(); // the CPU/compiler shuffle argument
            if (_isDisposed == DisposedFlag)
                throw new ObjectDisposedException("This PlaybackConnection instance has been disposed.");
        }
        #endregion ####### IDisposable #######


		/// <summary>
		/// Message path is there - RP1210 or playback file - 
		/// At the base class level, we hook up to Receive...() ==> SendCommand() & Execute()
		/// </summary>
		public Service.Decoding.DecoderMgrBase Decoder {
			get { return _decoder; }
			set { SetDecoder (value); }
		}

		protected virtual void SetDecoder (Service.Decoding.DecoderMgrBase decoder)
		{
			_decoder = decoder;
		}

		/// <summary>
		/// Always builds the queued message before handing the raw buffer to the decoder; CreateMsg
		/// may return null for short buffers.
		/// </summary>
		public virtual DataLinkMessage Decode (byte[] buff, int bufLen, bool echoOn)
		{
			//Have to create a dataLink message to put on the read Queue
			DataLinkMessage newMsg = _decoder.CreateMsg (buff, bufLen, echoOn);
			//Have to send the buff to the vechile message handler to decode the message.
			_decoder.Decode (newMsg, buff, bufLen, echoOn);

			return newMsg;
		}

		public string ConnKey {
			get { return _connKey; }
		}
	}
}
