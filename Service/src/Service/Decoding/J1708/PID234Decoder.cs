using System;
using Service.Data;
using System.Diagnostics;

namespace Service.Decoding.J1708
{
    /// <summary>
    /// PID 234 - Software Identification
    /// 
    /// 
    /// Software Identification – Data addressed to "FF" and data addressed to a specific
    /// destination, that consists of one or more records each identifying specific software
    /// or firmware component utilized on the transmitting device. The software
    /// identification shall be represented as an ASCII string terminated with a "*" (2AH).
    /// A list terminated with an additional "*" (2AH) following the last component
    /// identifier to signify the end of the component list may be used.
    /// 
    /// Examples: 06/17/97-PT/FG/98778BB-0E*<ETX>
    ///		Transmitted message content is translated as: "06/17/97-PT/FG/98778BB-0E*"
    /// 
    /// Examples: 06/17/97-PT/FG/98778BB-0E*25/07/02-PT/FT/5248MB*<ETX>
    ///		Transmitted message content is translated as: "06/17/97-PT/FG/98778BB-0E*25/07/02-PT/FT/5248MB*"
    ///	</summary>
    /// 
    internal class PID234Decoder : J1708DecoderBase
    {
        /// <summary>
        /// Reads the length-prefixed data and keeps only printable ASCII from 0x20 to 0x7E; the
        /// count is capped at the bytes actually present.
        /// </summary>
        private string DecodeData(J1587Message msg, int dataOffset)
        {
            string strDecoded = string.Empty;
            int index = dataOffset;
            // first byte is data length
            int len = msg.Message[index++];
            for (int i = 0; i < System.Math.Min(len, msg.Message.Length - index); i++)
            {
                if (msg.Message[index+i] > 0x1f && msg.Message[index+i] < 0x7f) // valid ASCII
                    strDecoded += Convert.ToChar(msg.Message[index+i]);
            }
            return strDecoded;
        }

        public override void DecodeMessage (J1587Message msg, int dataOffset, int dataLen, IMessageObject msgObj)
        {
            // Needs at least three bytes from dataOffset on; otherwise nothing is stored.
            if (msg == null || msg.Message.Length < dataOffset)
                return;

            if (msg.Message.Length <= (dataOffset + 2)) // just check...want at least two bytes
                return;

            ECU ecu = new ECU(msg.MID, MessageType.J1587_MESSAGE, ECUUpdateType.SoftwareId);

            string rawContent = DecodeData(msg, dataOffset);

            Trace.WriteLine(string.Format("Rx: PID234 from MID {0} Software Version = {1}", msg.MID, rawContent));
            ecu.SoftwareVersion = string.Empty;
            // Each '*'-separated record is joined with a trailing space, so "A*B*" becomes "A B  "
            // because of the empty last token.
            string[] tokens = rawContent.Split('*');
            if (tokens.Length >= 1)
            {
                for (int i=0 ; i < tokens.Length ; i++)
                    ecu.SoftwareVersion += tokens [i] + " ";
            }

            ConnectionMgr.DataStoreMgr.AddOrUpdateECU (ecu);
        }

    }
}
