using System;

using Service.Data;
using System.Diagnostics;

namespace Service.Decoding.J1708
{
	/// <summary>
	/// PID 243 - Component Identification
	/// 
	/// 
	/// Component Identification – Data addressed to a specific destination that
	/// consists of a sequence of ASCII fields identifying specific characteristics of
	/// the device transmitting this PID. Fields within this component identification
	/// may be composed of optional characters: A – Z, a – z, 0 - 9, blank and
	/// period. This null-terminated ASCII string shall contain the make of the
	/// transmitting device followed by an (*). This is then followed (with (* used as
	/// the separator) by the model, and the serial number of the transmitting device.
	/// The format of the component identification is: "MMMMM*MMMMM*MMMMM*"
	/// where M = ASCII character, * = 2AH, with sequenced positions of make,
	/// model, and serial number.
	/// 
	/// Examples: 'CUM_ISM*ISM05E 305 09 285181*010101*HI'
	///		Cummins Engines  ISMO51E 305HP V350 S/N 010101 08:11 hours into the year ' '1999
	/// 
	/// Examples: 'CAT*C10 08*9999999999*HI'
	///		Caterpillar  C10 V350 Diagnostic Code HI
	///	</summary>
	/// 
	internal class PID243Decoder : J1708DecoderBase
	{
		// nasty little exception to the PID 243
		private const byte BENDIX_PID_243_EXTRA = 0x17;

		/// <summary>
		/// Returns the printable ASCII after the length byte and one skipped identifier byte, or
		/// empty if the length runs past the buffer.
		/// </summary>
		private string DecodeData (J1587Message msg, int dataOffset)
		{
			int index = dataOffset;
			int len = msg.Message[index++];
			if(len > msg.Message.Length-index)
			{
				string debug = "Invalid PID 243 message: ";
				foreach (var b in msg.Message)
				{
					debug = string.Format("{0}{1:X2} ", debug, b);
				}
				System.Diagnostics.Trace.WriteLine(debug);
				return string.Empty;
			}
			//Move to the next block with the actual message, strip out the ID Char.
			++index;
			var strDecoded = string.Empty;
			// len counts the skipped identifier byte, so only len - 1 characters are read.
			for (int i = 0; i < (len - 1);  i++)
			{
				if (msg.Message[index+i] > 0x1f && msg.Message[index+i] < 0x7F) // valid ASCII
					strDecoded += Convert.ToChar(msg.Message[index+i]); 
			}
			return strDecoded;
		}

		public override void DecodeMessage (J1587Message msg, int dataOffset, int dataLen, IMessageObject msgObj)
		{
			if (msg == null || msg.Message.Length < dataOffset)
				return;

			if (msg.Message.Length <= (dataOffset + 2)) // just check...want at least two bytes
				return;

			byte mid;
			// When the first byte is 0x17 followed by 0x88, the record is stored under MID 0x88;
			// otherwise it is stored under the byte right after the length.
			if (msg.Message [dataOffset + 1] == BENDIX_PID_243_EXTRA && msg.Message [dataOffset + 2] == 0x88) {
				// Special case for MID 0x88
				mid = msg.Message [dataOffset + 2];
			} else {
				mid = msg.Message [dataOffset + 1];
			}

			ECU ecu = new ECU(mid, MessageType.J1587_MESSAGE, ECUUpdateType.MakeModelSerialNo);


			string rawContent = DecodeData (msg, dataOffset);

			Trace.WriteLine(string.Format("Rx: PID243 from MID {0} Make*Model*SerialNum* = {1}", mid, rawContent));
			var tokens = rawContent.Split('*');
			if (tokens.Length >= 1)
			{
				ecu.Make = tokens[0];
			}
			if (tokens.Length >= 2)
			{
				ecu.Model = tokens[1];
			}
			if (tokens.Length >= 3)
			{
				ecu.SerialNumber = tokens[2];
			}

			// Sanitize the make string such that only those characters as defined above are retained
			if (!string.IsNullOrEmpty(ecu.Make)) {				
				var makeUpdate = String.Empty;									
				// Makes starting with "MACK" keep their digits too; all others keep letters only,
				// so "CUM_ISM" becomes "CUMISM".
				bool mack = ecu.Make.StartsWith ("MACK");
				for (int i = 0; i < ecu.Make.Length; ++i) {
					if (!mack && Char.IsLetter (ecu.Make [i])) {
						makeUpdate = makeUpdate + ecu.Make [i];
					} else if (mack && Char.IsLetterOrDigit (ecu.Make [i])) {
						makeUpdate = makeUpdate + ecu.Make [i];
					}
				}
				ecu.Make = makeUpdate.ToUpper ();
			}

			ConnectionMgr.DataStoreMgr.AddOrUpdateECU (ecu);
		}
	}
}
