/*
 * Lists the installed RP1210 driver implementations and builds a ConnectInfo for a chosen
 * protocol. The constructor reads the driver list once. VendorOptions filters and reorders that
 * list on every get and returns a new list each time. PopulateConnectInfo sets up the J1708, PLC
 * or J1939 device on a new ConnectInfo.
 */
using Pelroria.RP1210.Communication;

namespace Service.Helpers
{
    public class ConnectInfoHelper
    {
        public const int DLA_TRADITIONAL_USB_DEVICE_ID = 100;
        public const string DLA_PLUS_PLC_ADAPTER_NAME = "DLA+PLC";
        private List<Vendor> _vendors;

        public ConnectInfoHelper()
        {
            _vendors = RP1210Impl.GetInstalledDriverImplementations();
        }

        public List<Vendor> VendorOptions
        {
            get
            {
                // With no driver list, callers get an empty list rather than null.
                if (_vendors == null)
                {
                    return new List<Vendor>();
                }

                List<Vendor> pelroriaVendors = new List<Vendor>();
                List<Vendor> nonPelroriaVendors = new List<Vendor>();

                foreach (Vendor vendor in _vendors)
                {
                    // A vendor is kept if its RP1210 version string starts with 'C' or a later
                    // character and it supports CAN auto-baud, or if its ID is NORTDA32 whatever
                    // its flags. For example, a vendor whose RP1210 string starts with 'B' is
                    // dropped.
                    if ((!String.IsNullOrEmpty(vendor.RP1210) && vendor.RP1210[0] >= 'C'
                         && vendor.CANAutoBaud)
                        || vendor.VendorID.ToUpper() == "NORTDA32")
                    {
                        if (IsPelroriaAdapter(vendor.VendorID))
                        {
                            pelroriaVendors.Add(vendor);
                        }
                        else
                        {
                            nonPelroriaVendors.Add(vendor);
                        }
                    }
                }

                // The vendors from IsPelroriaAdapter come first, each group keeping the driver list
                // order.
                List<Vendor> ret = new List<Vendor>(pelroriaVendors.Count + nonPelroriaVendors.Count);
                ret.AddRange(pelroriaVendors);
                ret.AddRange(nonPelroriaVendors);

                return ret;
            }
        }

        public static bool IsPelroriaAdapter(string vendor)
        {
            // The ID is upper-cased before comparison, so lower-case IDs such as dla332 also
            // match.
            return vendor.ToUpper() == "NORCAN32" || vendor.ToUpper() == "NORPLC32" || vendor.ToUpper() == "DLAWIR32" ||
                   vendor.ToUpper() == "DLAUSB32" || vendor.ToUpper() == "DLAWIR32" || vendor.ToUpper() == "DLA332" ||
                   vendor.ToUpper() == "NORTDA32";
        }

        /// <summary>
        /// protocolType is compared with ordinal, case-sensitive Equals. Any key other than J1708
        /// or PLC, including all three J1939 channel keys, goes to the J1939 setup. The PLC branch
        /// uses no device information.
        /// </summary>
        public ConnectInfo PopulateConnectInfo(string protocolType, Vendor vendor, Device device)
        {
            ConnectInfo connInfo = new ConnectInfo(vendor.VendorID);
            if (protocolType.Equals(ConnectionKey.J1708))
            {
                connInfo.J1708 = new Service.RP1210Communication.DeviceInfo(vendor.VendorID, ConnectionKey.J1708,
                    (short)device.DeviceID, device.Name);
            }
            else if (protocolType.Equals(ConnectionKey.PLC))
            {
                connInfo.AutoSetupPelroriaPlcDevice();
            }
            else
            {
                connInfo.AutoSetupRp1210c1939Devices(device);
            }

            return connInfo;
        }
    }
}
