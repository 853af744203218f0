using System;
using System.Collections.Generic;

namespace Pelroria.RP1210.Communication
{
    /// <summary>
    /// A data structure that holds information about an RP1210 protocol.
    /// </summary>
    public class ProtocolInfo
    {
        /// <summary>
        /// The RP1210 protocol string.
        /// </summary>
        public string ProtocolString { get; private set; }
        /// <summary>
        /// The RP1210 protocol description.
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// The RP1210 protocol parameters.
        /// </summary>
        public string Parameters { get; private set; }
        /// <summary>
        /// A list of devices that use this protocol.
        /// </summary>
        public List<Device> Devices { get; private set; }
        /// <summary>
        /// A list of the possible protocol speeds returned from the RP1210_GetHardwareStatus call.
        /// </summary>
        public string[] Speeds { get; private set; }
        /// <summary>
        /// Whether this protocol supports J1939 AutoBaud mode.
        /// </summary>
        public bool SupportsJ1939AutoBaud { get; private set; }

        /// <summary>
        /// Constructs a ProtocolInfo object.
        /// </summary>
        /// <param name="strProtocolString">The RP1210 protocol string.</param>
        /// <param name="strDesc">The RP1210 protocol description.</param>
        /// <param name="strParams">The RP1210 protocol parameters.</param>
        /// <param name="lstDevices">A list of devices that use this protocol.</param>
        /// <param name="strSpeeds">A list of the possible protocol speeds returned from the RP1210_GetHardwareStatus call.</param>
        /// <param name="supportsJ1939AutoBaud">Whether this protocol supports J1939 AutoBaud mode.</param>
        public ProtocolInfo(string strProtocolString, string strDesc, string strParams, List<Device> lstDevices, string[] strSpeeds, bool supportsJ1939AutoBaud)
        {
            // Calling Equals on the string throws NullReferenceException when strProtocolString is
            // null, so only an empty string reaches the ArgumentException.
            if (strProtocolString.Equals(string.Empty))
            {
                throw new ArgumentException("strProtocolString must contain a value.");
            }

            // Devices and Speeds keep the caller's references, so later changes the caller makes
            // to them show up here.
            ProtocolString = strProtocolString;
            Description = strDesc;
            Parameters = strParams;
            Devices = lstDevices;
            Speeds = strSpeeds;
            SupportsJ1939AutoBaud = supportsJ1939AutoBaud;
        }

        /// <summary>
        /// Equality compares only ProtocolString, and it also accepts a plain string, so a
        /// ProtocolInfo can be matched directly against a protocol name.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // If parameter is null return false.
            if (obj == null || GetType() != obj.GetType() && !(obj is string))
            {
                return false;
            }

            if (GetType() == obj.GetType())
            {
                ProtocolInfo p = (ProtocolInfo)obj;
                return ProtocolString == p.ProtocolString;
            }
            else if (obj is string)
            {
                string p = (string)obj;
                return ProtocolString == p;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // The hash follows Equals, so two instances with the same protocol string hash alike.
            return ProtocolString.GetHashCode();
        }
    }
}
