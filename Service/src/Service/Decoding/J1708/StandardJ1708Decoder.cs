using System.Collections.Generic;
using System.Diagnostics;

using Service.Data;

namespace Service.Decoding.J1708
{
    /// <summary>
    /// StandardJ1708Decoder - decodes known J1708/1587 messages.
    /// Each PID in the J1587 message can be identified as a certain one of the following types:
    /// 
    ///     • Str – Character string data type (When transmitting string data in a J1587 message,
    ///        the MID shall transmit the length of the string data followed by the character string
    ///        data.)
    ///        
    ///        Examples: PID 045 is a 2-byte ‘Str’ data type, PID 234 is a string with length delimiter.
    ///        
    ///        
    ///     • Nar – Narrative data type (used when the data item cannot be described by the other
    ///        formats). Examples: PID 51 Throttle Position and PID 84 Status.
    ///     • Res – Reserved (shall be used to account for undefined PIDs). Examples: PIDs 145 – 167.
    ///     • Logic – True/false data type. Either a TRUE or a FALSE value.
    ///     • Dec – Decimal data type (single or multi-byte) where each data bit contains the
    ///        fractional value set forth.
    ///     • Fixed point (numeric) - Integer and non-integer numbers using whole number data
    ///        types and numbers separated by decimal point. (Converting to float was causing some errors
    ///        with us not getting some messages displayed correctly. Keep with whole numbers to max
    ///        accuracy.)
    ///     • Status bits - A bit-mapped set of status indications, with the value 1 meaning that this
    ///        status is indicated and a value of 0 indicating the NOT status condition of this status bit.
    ///     
    /// </summary>
    internal class StandardJ1708Decoder
    {
        /// <summary>
        /// Table from PID to its message description; only PIDs 234, 237 and 243 are listed.
        /// </summary>
        Dictionary<int, IMessageObject> _messages;
        List<int> _unknownPIDs = new List<int>();
        private Dictionary<int, J1708DecoderBase> _customDecoders = new Dictionary<int, J1708DecoderBase> ();

        public StandardJ1708Decoder()
        {
            // note: PID192 decoder is in J1708DecoderMgr

            _messages = new Dictionary<int, IMessageObject>
            {
                {243, new Messages_Object("243", "Custom")},
                {234, new Messages_Object("234", "Custom")},
                {237, new Messages_Object("237", "Custom")},
            };
        }

        #region Helper functions

        /// <summary>
        /// Sends one PID element to its custom decoder. Unknown PIDs are logged once each, and
        /// exceptions are logged rather than thrown.
        /// </summary>
        public void DecodeMessage(int nCurrentPID, J1587Message j1587msg, int dataOffset, int dataLen)
        {
            if (j1587msg == null) 
                return;

            try
            {
                // Same MID filter as the manager's, so messages from other MIDs handed here are
                // ignored without any logging.
                if ((j1587msg.MID >= 128) || (j1587msg.MID >= 88 && j1587msg.MID <= 110))
                {
                    bool found = false;
                    if (_messages.ContainsKey(nCurrentPID))
                    {
                        var messageObject = _messages[nCurrentPID];
                        var decoder = FindOrConstructDecoder (messageObject);
                        if (decoder != null)
                        {
                            decoder.DecodeMessage (j1587msg, dataOffset, dataLen, messageObject);
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        if (!_unknownPIDs.Contains (nCurrentPID)) {
                            _unknownPIDs.Add (nCurrentPID);
                            Trace.WriteLine (string.Format ("Unknown PID: {0}", nCurrentPID));
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine (ex);
            }
        }
            
        /// <summary>
        /// Decoders are created lazily and cached per PID. A Custom entry with no case here returns
        /// null and is not cached.
        /// </summary>
        private J1708DecoderBase FindOrConstructDecoder(IMessageObject msgObj)
        {
            J1708DecoderBase msgDecoder = null;
            if (msgObj.Decoder == "Custom") {
                if (_customDecoders.ContainsKey (msgObj.PID_PGN)) {
                    msgDecoder = _customDecoders [msgObj.PID_PGN];
                } else {
                    switch (msgObj.PID_PGN) {
                    case 234:
                        msgDecoder = new PID234Decoder ();
                        break;
                    case 237:
                        msgDecoder = new PID237Decoder ();
                        break;
                    case 243:
                        msgDecoder = new PID243Decoder ();
                        break;
                    }
                    if (msgDecoder != null)
                        _customDecoders.Add (msgObj.PID_PGN, msgDecoder);
                }
            }

            return msgDecoder;
        }

        #endregion Helper functions
    }
}
