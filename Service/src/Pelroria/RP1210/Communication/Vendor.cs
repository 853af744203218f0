/*
 * Loads one vendor's RP1210 description from an INI file under C:\Windows into read-only
 * properties, a device list and a protocol list. The constructor works out the file path and
 * VendorID, checks that the file exists, sets defaults, then runs three readers in a fixed order.
 * The vendor reader fills the contact and option fields from the VendorInformation section. The
 * device reader builds Device objects from the comma-separated Devices key. The protocol reader
 * builds ProtocolInfo objects whose device lists are taken from Devices, so it depends on devices
 * being read first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pelroria.RP1210.Communication;
using Service.Helpers;

namespace Pelroria.RP1210.Communication
{
    public class Vendor
    {
        /// <summary>
        /// Absolute INI path, built once in the constructor and passed to each reader.
        /// </summary>
        private string _iniFileName;

        // Properties for the Vendor class

        public string VendorID { get; private set; }
        public string Name { get; private set; }
        public string Address1 { get; private set; }
        public string Address2 { get; private set; }
        public string City { get; private set; }
        public string State { get; private set; }
        public string Country { get; private set; }
        public string Postal { get; private set; }
        public string Telephone { get; private set; }
        public string Fax { get; private set; }
        /// <summary>
        /// Starts at 1 in the constructor, then is replaced by whatever IniFileHelper returns for
        /// the TimestampWeight key.
        /// </summary>
        public int TimestampWeight { get; private set; }
        public string RP1210 { get; private set; }
        public bool CANAutoBaud { get; private set; }

        // List of devices and protocols

        public List<Device> Devices { get; private set; }
        public List<ProtocolInfo> Protocols { get; private set; }

        public Vendor(string strIniFileName)
        {
            // Whitespace-only names are rejected too; a null argument fails here on Trim with a
            // NullReferenceException rather than the ArgumentException.
            if (strIniFileName.Trim().Equals(""))
            {
                throw new System.ArgumentException("Parameter can not be empty.", "strIniFileName");
            }

            // Get the ID, and make sure the file name is expanded to an absolute path

            if (Path.HasExtension(strIniFileName))
            {
                // Any dotted name counts as having an extension, so "ABC.ini" gives VendorID "ABC"
                // and file "ABC.ini", and no .ini is added.
                VendorID = Path.GetFileNameWithoutExtension(strIniFileName);
                _iniFileName = strIniFileName;
            }
            else
            {
                // Without an extension the whole name is the ID and ".ini" is appended, so "ABC"
                // becomes "ABC.ini".
                VendorID = strIniFileName;
                _iniFileName = strIniFileName + ".ini";
            }
            // Relative names resolve under C:\Windows, so "ABC.ini" becomes "C:\Windows\ABC.ini";
            // an already rooted name comes back from Path.Combine unchanged.
            _iniFileName = Path.Combine(@"C:\Windows", _iniFileName);

            if (!File.Exists(_iniFileName))
            {
                throw new FileNotFoundException(@"The specified file, " + _iniFileName + ", could not be found.");
            }

            // Initialize all of the variables

            Name = string.Empty;
            Address1 = string.Empty;
            Address2 = string.Empty;
            City = string.Empty;
            State = string.Empty;
            Country = string.Empty;
            Postal = string.Empty;
            Telephone = string.Empty;
            Fax = string.Empty;
            // Every one of these defaults is overwritten by GetVendorInformation, which assigns
            // each field unconditionally.
            TimestampWeight = 1;
            RP1210 = string.Empty;
            CANAutoBaud = false;

            Devices = new List<Device>();
            Protocols = new List<ProtocolInfo>();

            // Get the vendor information, device information, and protocol information

            GetVendorInformation(_iniFileName);
            // Order matters: GetProtocolInformation looks up protocol device IDs in Devices, so
            // reading protocols first would leave every protocol with an empty device list.
            GetDeviceInformation(_iniFileName);
            GetProtocolInformation(_iniFileName);
        }

        // Reads the ini for the vendor information

        private void GetVendorInformation(string iFile)
        {
            Name = IniFileHelper.GetSetting(iFile, "VendorInformation", "Name").Trim();
            Address1 = IniFileHelper.GetSetting(iFile, "VendorInformation", "Address1").Trim();
            Address2 = IniFileHelper.GetSetting(iFile, "VendorInformation", "Address2").Trim();
            City = IniFileHelper.GetSetting(iFile, "VendorInformation", "City").Trim();
            State = IniFileHelper.GetSetting(iFile, "VendorInformation", "State").Trim();
            Country = IniFileHelper.GetSetting(iFile, "VendorInformation", "Country").Trim();
            Postal = IniFileHelper.GetSetting(iFile, "VendorInformation", "Postal").Trim();
            Telephone = IniFileHelper.GetSetting(iFile, "VendorInformation", "Telephone").Trim();
            Fax = IniFileHelper.GetSetting(iFile, "VendorInformation", "Fax").Trim();
            TimestampWeight = IniFileHelper.GetSettingInt(iFile, "VendorInformation", "TimestampWeight");
            RP1210 = IniFileHelper.GetSetting(iFile, "VendorInformation", "RP1210").Trim();
            CANAutoBaud = IniFileHelper.GetSettingBool(iFile, "VendorInformation", "CANAutoBaud");
        }

        // Reads the ini for the device information

        private void GetDeviceInformation(string iFile)
        {
            // A comma-separated list of entry keys, each naming a DeviceInformation section.
            string strDevIDs = IniFileHelper.GetSetting(iFile, "VendorInformation", "Devices").Trim();

            // An empty setting splits into one empty entry, which the check below skips, leaving
            // Devices empty.
            var deviceIDs = strDevIDs.Split(",".ToCharArray());

            // Clearing makes a repeated call rebuild the list instead of appending duplicates.
            Devices.Clear();

            foreach (string strDeviceID in deviceIDs)
            {
                if (!strDeviceID.Trim().Equals(string.Empty))
                {
                    // The section name uses the trimmed entry, so "1, 2" looks up
                    // "DeviceInformation2".
                    string strSection = "DeviceInformation" + strDeviceID.Trim();

                    // DeviceID is read from the section itself, so it may differ from the list
                    // entry used to name the section.
                    int deviceID = IniFileHelper.GetSettingInt(iFile, strSection, "DeviceID");
                    var deviceName = IniFileHelper.GetSetting(iFile, strSection, "DeviceName").Trim();
                    var deviceDescription = IniFileHelper.GetSetting(iFile, strSection, "DeviceDescription").Trim();
                    var deviceParams = IniFileHelper.GetSetting(iFile, strSection, "DeviceParams").Trim();
                    // Per-device counts of CAN, J1939 and ISO15765 channels, kept as the helper
                    // returns them.
                    var canChannelCount = IniFileHelper.GetSettingInt(iFile, strSection, "MultiCANChannels");
                    var j1939ChannelCount = IniFileHelper.GetSettingInt(iFile, strSection, "MultiJ1939Channels");
                    var isoChannelCount = IniFileHelper.GetSettingInt(iFile, strSection, "MultiISO15765Channels");

                    // Use DeviceName if it exists, use Description if for some reason the name is blank
                    if (deviceName.Equals(string.Empty))
                    {
                        // A section with only a description still gets a display name; if both are
                        // blank the name stays empty.
                        deviceName = deviceDescription;
                    }

                    Devices.Add(new Device(deviceID, deviceName, deviceDescription, deviceParams, canChannelCount, j1939ChannelCount, isoChannelCount));
                }

                // Runs inside the loop, so the list is re-sorted after each entry with Device's
                // default comparer; protocol lookups below search by DeviceID and do not depend on
                // this order.
                Devices.Sort();
            }
        }

        // Reads the ini for the protocol information

        private void GetProtocolInformation(string iFile)
        {
            // Reset for every protocol below, so one protocol's Auto flag never carries over to
            // the next.
            bool blnSpeedAuto = false;
            string strVecDevices;
            string[] vecDevices;
            string strVecSpeed;
            string[] vecSpeed;

            // Get the list of the protocol names from the file, and split them up

            string strVecProtocols = IniFileHelper.GetSetting(iFile, "VendorInformation", "Protocols").Trim();

            var vecProtocols = strVecProtocols.Split(",".ToCharArray());

            Protocols.Clear();

            // Parse each protocol information

            foreach (string strProtocolName in vecProtocols)
            {
                // Empty entries are skipped, and each trimmed name selects a section, so "J1939"
                // reads "ProtocolInformationJ1939".
                if (!strProtocolName.Trim().Equals(string.Empty))
                {
                    string strSection = "ProtocolInformation" + strProtocolName.Trim();
                    string strProtocolDescription = IniFileHelper.GetSetting(iFile, strSection, "ProtocolDescription").Trim();
                    string strProtocolString = IniFileHelper.GetSetting(iFile, strSection, "ProtocolString").Trim();
                    string strProtocolParams = IniFileHelper.GetSetting(iFile, strSection, "ProtocolParams").Trim();

                    // If the protocol description does not exist, then use the protocol string (name)

                    if (strProtocolDescription.Equals(string.Empty))
                    {
                        // If both the description and the string are blank, the description stays
                        // empty.
                        strProtocolDescription = strProtocolString;
                    }

                    // Now we go through and assign the incoming device lists

                    var protocolDevices = new List<Device>();
                    // This key lists DeviceID values, which are matched against Device.DeviceID
                    // rather than against the entry keys used to name the device sections.
                    strVecDevices = IniFileHelper.GetSetting(iFile, strSection, "Devices").Trim();
                    vecDevices = strVecDevices.Split(",".ToCharArray());

                    foreach (string strDevice in vecDevices)
                    {
                        if (!string.IsNullOrEmpty(strDevice.Trim()))
                        {
                            // Entries that are not integers, such as "A", are skipped without
                            // error.
                            if (int.TryParse(strDevice.Trim(), out var nDev))
                            {
                                // IDs with no loaded device are dropped, so "1,9" with only device
                                // 1 loaded yields a single Device.
                                var nDevice = Devices.FindIndex(d => d.DeviceID == nDev);
                                if (nDevice >= 0)
                                {
                                    protocolDevices.Add(Devices[nDevice]);
                                }
                            }
                        }
                    }

                    // Parse the speed vector (make auto speed false initially, and then use it properly)

                    blnSpeedAuto = false;
                    strVecSpeed = IniFileHelper.GetSetting(iFile, strSection, "ProtocolSpeed").Trim();
                    vecSpeed = strVecSpeed.Split(",".ToCharArray());

                    foreach (string s in vecSpeed)
                    {
                        // The match is trimmed and ignores case, so " AUTO" after a comma is
                        // detected; the raw list, Auto included, is still passed on.
                        if (s.Trim().Equals("Auto", StringComparison.OrdinalIgnoreCase))
                        {
                            blnSpeedAuto = true;
                        }
                    }

                    // vecSpeed is the untrimmed split, so entries keep any spaces around them;
                    // "250, 500" passes "250" and " 500".
                    Protocols.Add(new ProtocolInfo(strProtocolString, strProtocolDescription, strProtocolParams, protocolDevices, vecSpeed, blnSpeedAuto));
                }
            }
        }
    }
}
