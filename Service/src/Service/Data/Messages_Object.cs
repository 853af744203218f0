using System;

namespace Service.Data
{
    /// <summary>
    /// This class holds the PGN receiver methods from Decoder.Messages.xml file
    /// We create a foreach on all the receivers and create a list of these Message_Objects
    /// </summary>
    public class Messages_Object : IMessageObject
    {
        private int _pidPgn;
        private string _decoder;

        /// <summary>
        /// PID_PGN - PID or PGN depending on protocol
        /// </summary>
        public int PID_PGN
        {
            get { return _pidPgn; }
        }

        /// <summary>
        /// Decoder - Method name of decoder
        /// </summary>
        public string Decoder
        {
            get { return _decoder; }
        }

        /// <summary>
        /// Constructor for Messages_Object.
        /// </summary>
        /// <param name="pidpgn"></param>
        /// <param name="decoder"></param>
        public Messages_Object(string pidpgn, string decoder)
        {
            // A "0x" prefix means hex, so "0xFEEC" gives 65260; anything else is read as decimal.
            // Bad or out-of-range text throws FormatException or OverflowException, and a null
            // pidpgn throws when StartsWith is called on it.
            if (pidpgn.StartsWith("0x"))
            {
                _pidPgn = Convert.ToInt32(pidpgn.Remove(0, 2), 16);
            }
            else
            {
                _pidPgn = Convert.ToInt32(pidpgn);
            }
            _decoder = decoder;
        }
    }
}
