using System;
using Service.Data;
using System.Diagnostics;

namespace Service.Decoding.J1708
{
    /// <summary>
    /// PID 237 - VIN
    /// 
    /// 
    /// Vehicle Identification Number (VIN) – Data addressed to "FF" and data
    /// addressed to a specific destination, that consists of the assigned VIN. This data
    /// shall be represented as an ASCII string terminated with a "*" (2AH). The data field
    /// shall consist of 17 characters conforming to SAE J853 – 1993 with no control
    /// characters or other special characters included.
    /// 
    /// Examples: 1FUYDMEB3KH860075*<ETX>
    ///		Transmitted message content is translated as: "1FUYDMEB3KH860075*"
    /// 
    /// Examples: 1FUYDMEB3KH860075*1HSZAABP1FH646805*<ETX>
    ///		Transmitted message content is translated as: "1FUYDMEB3KH860075*1HSZAABP1FH646805*"
    /// </summary>
    internal class PID237Decoder : J1708DecoderBase
    {

        private string DecodeVin(J1587Message msg, int dataOffset)
        {
            string strVin = string.Empty;
            // A length byte below 17 is treated as no VIN, and an empty string is returned.
            if (msg.Message[dataOffset] < 17)
            {
                string debug = "VIN is less than 17: ";
                foreach (var b in msg.Message)
                {
                    debug = string.Format("{0}{1:X2} ", debug, b);
                }
                System.Diagnostics.Trace.WriteLine(debug);
                return string.Empty; // Don't Get Vin
            }

            // Reads the length byte's count of bytes after it, up to the end of the buffer, the
            // first zero byte or the '*' that ends the first VIN.
            for (int i = dataOffset + 1; i < msg.Message.Length && i <= dataOffset + msg.Message[dataOffset]; i++)
            {
                char c = (char)msg.Message[i];

                if (c == 0x00 || c == '*')
                    break;

                // Only letters and digits are kept.
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || Char.IsDigit(c))
                {
                    // Need to interpret all I's as 1's and all O's and Q's as 0's
                    c = Char.ToUpperInvariant(c);
                    if (c == 'I')
                        c = '1';
                    else if (c == 'O' || c == 'Q')
                        c = '0';

                    strVin += c;
                }
            }
            return strVin.ToUpperInvariant();
        }

        public override void DecodeMessage (J1587Message msg, int dataOffset, int dataLen, IMessageObject msgObj)
        {
            if (msg == null || msg.Message.Length < dataOffset)
                return;

            string vin = DecodeVin (msg, dataOffset);
            VehicleMakeHelper helper = new VehicleMakeHelper ();

            ECU ecu = new ECU (msg.MID, MessageType.J1587_MESSAGE, ECUUpdateType.VIN);
            ecu.VIN = vin;
            // The make is looked up even for an empty VIN.
            ecu.VehicleMake = helper.GetVehicleMake (vin);

            ConnectionMgr.DataStoreMgr.AddOrUpdateECU (ecu);
        }
    }
}
