using System;
using System.Diagnostics;
using System.Linq;

using Service.Data;
using Service.Decoding.J1708;

namespace Service.Decoding.J1708
{
	/// <summary>
	/// Decoder manager for the J1708/J1587 link: builds messages from raw adapter buffers,
	/// reassembles multi-packet PID 192 sections and walks each remaining message PID by PID.
	/// </summary>
	public class J1708DecoderMgr : DecoderMgrHeavyDuty
	{
		private int _minMsgLen = 6;
		private PID192Collection _PID192Collection = new PID192Collection();
		private StandardJ1708Decoder _decoderSAE = new StandardJ1708Decoder();


		public J1708DecoderMgr(string connKey)
			: base(new Requests_List(MessageType.J1587_MESSAGE), connKey)
		{
		}

		/// <summary>
		/// This is for messages that we just got that were Rx from a vehicle.
		/// </summary>
		public override DataLinkMessage CreateMsg(byte[] buff, int buffLength, bool echoOn)
		{
			var newMsg = new J1587Message();

			// Byte 4 equal to 0x0a or 0x0b is not decoded as vehicle data; it is replaced by a
			// fixed seven-byte message instead.
			if (buff.Length < _minMsgLen || ((buff[4] != 0x0a) && (buff[4] != 0x0b)))
			{
				// Buffers shorter than _minMsgLen (6 bytes) are logged with their leading
				// four-byte big-endian value and dropped; callers must handle a null return.
				if (buff.Length < _minMsgLen)
				{
					var sb = new System.Text.StringBuilder();
					// The first four bytes are packed big-endian, so bytes 00 00 01 02 give 258.
					uint timeStamp = (uint) buff[0]<<24; 
					timeStamp |= (uint)buff[1]<<16; 
					timeStamp |= (uint)buff[2]<<8; 
					timeStamp |= buff[3]; 
					sb.AppendFormat("J1587/J1708 BAD MESSAGE len={0}  {1}  ", buff.Length, timeStamp);
					foreach (byte b in buff)
					{
						sb.AppendFormat("{0:D2} ",b);
					}
					Trace.WriteLine(sb.ToString());
					return null;
				}
				// The echo flag is passed on as a byte, 1 when echo is on and 0 otherwise.
				newMsg.CreateRxMessage(DateTime.Now, buff, (uint) buffLength, (byte) ((echoOn) ? 1 : 0), 0x00);
			}
			else
			{
				// The first four buffer bytes are kept, then fixed bytes follow; the last byte is
				// 0xfc for 0x0b and becomes 0xfd for 0x0a.
				byte[] newBuff = new byte[] { buff[0], buff[1], buff[2], buff[3], 0x89, 0x31, 0xfc };
				if (buff[4] == 0x0a)
				{
					newBuff[6] = 0xfd;
				}
				newMsg.CreateRxMessage(DateTime.Now, newBuff, (uint) newBuff.Length, (byte) ((echoOn) ? 1 : 0), 0x00);
			}
			
			return newMsg;
		}

		public override bool IsMsgFromVehicle(DataLinkMessage omsg)
		{
			var j1587msg = (omsg as J1587Message);

			if (j1587msg == null) return false;

			// MIDs 0xAC and 0xAF count as not coming from the vehicle; any other MID does.
			return (j1587msg.MID != 0xAC) && (j1587msg.MID != 0xAF);
		}

		public override void DecodeMessage(DataLinkMessage omsg)
		{
			var j1587msg = (omsg as J1587Message);

			if (j1587msg == null) return;

			try
			{

				// MIDs of 128 and above, or from 88 to 110, go through per-PID parsing; other MIDs
				// are handed whole to the standard decoder.
				if ((j1587msg.MID >= 128) || (j1587msg.MID >= 88 && j1587msg.MID <= 110))
				{
					Decode1587Message(j1587msg);
				}
				else
				{
					try
					{ 
						// Exceptions from this path are swallowed on purpose, so one bad message
						// cannot stop decoding.
						_decoderSAE.DecodeMessage(j1587msg.PID, j1587msg, 0, j1587msg.MessageSize);
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex);
			}
		}
        #region J1587 Message Parsing

        /// <summary>
        /// Splits one J1587 message into its PIDs and decodes each one. PID 192 sections are first
        /// collected until the multi-packet message is complete.
        /// </summary>
        private void Decode1587Message(J1587Message j1587msg)
        {
            // actually 192 Multi-Packet PID -- need to start assembling these msgs
            if (j1587msg.PID == 192)
            {
                // Every section ends processing here; a completed message is handed off and
                // parsed there, once.
                if (_PID192Collection.InsertSection(ref j1587msg) == PID192Status.PID192_COMPLETE)
                {
                    // have to create new msg first cause buffer has been reallocated in _PID192Collection -- put it on the queue so
                    // that message gets delivered to Db
                    j1587msg = new J1587Message(j1587msg);
                    // This refills the new message from the completed entry, so the copy
                    // constructor call must come before it.
                    _PID192Collection.GetCompletedMessage(ref j1587msg);
                    HandoffMessageForDecoding(j1587msg);
                }
                return;
            }

            int nOffset = 0;
            int nDataLength = 0;


            // get first PID
            int? nCurrentPID = j1587msg.PID; // start with core PID
            // Extension PIDs carry the real PID after the identifier byte, so one more byte is
            // skipped.
            if (j1587msg.IsExtensionPID)
            {
                nCurrentPID = (int?)j1587msg.PID2SpecValue;
                //Move to the next block with the actual message, strip out the ID Char.
                nOffset++;
            }

            nOffset++;
            //start looking for PIDs after the identifier char and PID

            while (nOffset < j1587msg.MessageSize)
            {
                // protect decoding 1587 PIDs within 1587 msg
                try
                {
                    // Res
                    if ((nCurrentPID < 128) || (nCurrentPID >= 256 && nCurrentPID <= 383))
                    {
                        // PIDs below 128, and 256 to 383, carry one data byte.
                        nDataLength = 1;
                    }
                        // str
                    else if ((nCurrentPID >= 128 && nCurrentPID <= 191) || (nCurrentPID >= 384 && nCurrentPID <= 447))
                    {
                        // PIDs 128 to 191, and 384 to 447, carry two data bytes.
                        nDataLength = 2;
                    }
                    else if (nCurrentPID == 254)
                    {
                        // PID 254 may contain multiple variable-length messages.
                        // There is an ASCII version of PID 254 so 0x00 could be between messages.
                        nDataLength = j1587msg.MessageSize - 1;
                    }
                    else
                    {
                        // Any other PID is length-prefixed; the length byte is counted too, so a
                        // length of 5 takes 6 bytes.
                        nDataLength = j1587msg.Message[nOffset] + 1;
                    }

                    // make sure there are enough bytes for this data element
                    if (j1587msg.Message.Length < nOffset + nDataLength)
                        break;

                    // Decode this element
                    _decoderSAE.DecodeMessage(nCurrentPID.Value, j1587msg, nOffset, nDataLength);
                    // The decoder is called with the offset before this advance, so the offset
                    // points at the element's first byte.
                    nOffset += nDataLength;

                    if (nOffset < j1587msg.MessageSize)
                    {
                        // if more bytes, start processing next PID
                        nCurrentPID = j1587msg.Message[nOffset];
                        // Following PIDs in an extension message are shifted by 256, so a byte of
                        // 10 becomes PID 266.
                        if (j1587msg.IsExtensionPID)
                            nCurrentPID = nCurrentPID + 256;
                        nOffset++;
                    }
                }
                catch (Exception ex)
                {
                    // An element that fails ends this message, so it is not retried for ever.
                    Trace.WriteLine(ex);
                    break;
                }
            }
        }


        #endregion J1587 Message Parsing


    }
}
